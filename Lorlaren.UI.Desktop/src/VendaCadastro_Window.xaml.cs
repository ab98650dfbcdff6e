/*
 * Drives a WPF sales and quote entry window by reacting to a Venda_ViewModel that OnInitialized
 * creates and installs as DataContext. Before the view model runs a command, AntesExecutarComando
 * asks for confirmation or input and can veto it through ComandoCancelado. After the command,
 * DepoisExecutarComando refreshes grids, focus and labels, reloads the sale, prints, or opens
 * other tabs. Item entry goes from a product lookup (lost focus or F3) to CarregaItemEdicao, which
 * builds ItemLancando, then to TxtQuantidade_LostFocus for rounding and totals, and finally to
 * BtnSalvarItem_Click, which picks stock and runs SalvarItemCommand. Client and payment pickers
 * feed CarregarCliente and CalcularJurosCondicao, and the latter re-spreads freight and surcharge
 * over the items. The carregandoItem flag stops the product and quantity handlers from re-entering
 * each other, and FechouChildPermissao ends the approval wait loop.
 */
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interaction logic for VendaCadastro_Window.xaml
    /// </summary>
    public partial class VendaCadastro_Window : MahApps.Metro.Controls.MetroWindow, Shared.IPantherWindow
    {
        #region "Propriedades publicas"

        /// <summary>
        /// Set to false before each pending notification is shown. The dispatcher poll in
        /// AoSolicitarPermissaoComando sets it to true once ChildLiberacao is closed, and the wait
        /// loop spins on it.
        /// </summary>
        private bool FechouChildPermissao = false;
        /// <summary>
        /// True while CarregaItemEdicao runs and cleared in its finally block. The product lookup,
        /// product search and quantity focus handlers check it, so the focus moves and the nested
        /// quantity call made during loading do not start another lookup, similarity prompt or
        /// quantity prefill.
        /// </summary>
        private bool carregandoItem;

        #endregion

        #region "Construtor"
        /// <summary>
        /// Only builds the XAML tree. The view model is attached later in OnInitialized, so until
        /// then DataContext is null, and several handlers below test contexto == null to cover that
        /// gap.
        /// </summary>
        public VendaCadastro_Window()
        {
            InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // Each window instance owns its own view model. Every handler in this class casts
            // DataContext back to Venda_ViewModel, so replacing it with another type would break
            // all of them.
            this.DataContext = new Lorlaren.UI.ViewModel.Venda_ViewModel();
            (DataContext as Venda_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (DataContext as Venda_ViewModel).DepoisExecutarComando += DepoisExecutarComando;
            (DataContext as Venda_ViewModel).AoSolicitarPermissaoComando += AoSolicitarPermissaoComando;
            (DataContext as Venda_ViewModel).AoTransformarOrcamentoEmVenda += AoTransformarOrcamentoEmVenda;
            // These menu items get the same view model instance directly so their bindings
            // resolve. Items hosted in a ContextMenu do not inherit the window's DataContext
            // through the visual tree.
            this.MenuImprimirTag.DataContext = this.DataContext;
            this.MenuImprimirVenda.DataContext = this.DataContext;
            this.MenuAlterar.DataContext = this.DataContext;
            this.MenuCancelar.DataContext = this.DataContext;
            this.MenuRetirar.DataContext = this.DataContext;
            this.MenuClonarVenda.DataContext = this.DataContext;
            this.MenuJustificarOrcamento.DataContext = this.DataContext;
            this.MenuAlterarObservacaoEntrega.DataContext = this.DataContext;
            this.MenuResultados.DataContext = this.DataContext;
            this.MenuDevolucao.DataContext = this.DataContext;
            this.MenuAlterarEnderecoVendaFaturada.DataContext = this.DataContext;
            // Closing the billing child reloads the sale; see ChildFatura_IsOpenChanged.
            ChildFatura.IsOpenChanged += ChildFatura_IsOpenChanged;
            FuncoesDesktop.DoEvents();
        }

        private void ChildFatura_IsOpenChanged(object sender, RoutedEventArgs e)
        {
            // Runs only on the transition to closed. A null sale or one with Id 0 makes the lifted
            // comparison false, so an unsaved sale is not reloaded.
            FuncoesDesktop.ExecuteSafe(() =>
            {
                if (!ChildFatura.IsOpen)
                {
                    if ((this.DataContext as Venda_ViewModel).VendaSelecionada?.Id > 0)
                        (this.DataContext as Venda_ViewModel).CarregarVendaCommand.Execute((this.DataContext as Venda_ViewModel).VendaSelecionada.Id);
                }
            });
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled starts as true, and each branch with no mapped key sets it back to false so
            // other keys keep routing to the focused control. F5 means save while editing and new
            // sale otherwise.
            FuncoesDesktop.ExecuteSafe(() =>
            {
                e.Handled = true;
                var contexto = (Venda_ViewModel)this.DataContext;
                if (contexto.EmEdicao)
                {
                    if (e.Key == Key.F5) contexto.SalvarVendaCommand.Execute(null);
                    else if (e.Key == Key.Escape)
                    {
                        // With the discount, billing, approval or pending-invoice overlay open,
                        // Escape is left unhandled so the overlay can close itself instead of
                        // cancelling the whole edit.
                        if (ChildDesconto.IsOpen || ChildFatura.IsOpen || ChildLiberacao.IsOpen || ChildPendenciasCliente.IsOpen)
                            e.Handled = false;
                        else
                            contexto.CancelarEdicaoCommand.Execute(null);
                    }
                    else
                        e.Handled = false;
                }
                else
                {
                    // The F2, F3 and F7 shortcuts reuse the button handlers, which apply their own
                    // guards such as EmEdicao and PermiteFaturar.
                    if (e.Key == Key.F5) contexto.NovaVendaCommand.Execute(null);
                    else if (e.Key == Key.F2) BtnCarregar_Click(sender, e);
                    else if (e.Key == Key.F3) BtnPesquisar_Click(sender, e);
                    else if (e.Key == Key.F7) BtnFaturar_Click(sender, e);
                    else
                        e.Handled = false;
                }
            });
        }

        /// <summary>
        /// Empty: this window takes no action when another tab closes.
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e) { }
        #endregion

        public string AbaUuid { get; set; }
        /// <summary>
        /// BtnAnalise_Click appends the uuid of each analysis tab it opens. This class never
        /// creates the list, so it must be assigned before that button is used.
        /// </summary>
        public List<string> AbasAguardando { get; set; }

        #region "Eventos"

        #region "Comando"

        /// <summary>
        /// Raised by the view model before a command runs. ComandoExecutado identifies the command,
        /// and setting ComandoCancelado to true vetoes it. Commands not matched here are left
        /// untouched.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var contexto = (Venda_ViewModel)sender;
            // Both item change and item removal need a selected row in the item grid.
            if (contexto.ComandoExecutado == contexto.AlterarItemCommand || contexto.ComandoExecutado == contexto.ExcluirItemCommand)
            {
                if (contexto.VendaItemSelecionado == null)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Nenhum item selecionado para alteração", "Alterar Item", MessageBoxButton.OK, MessageBoxImage.Warning);
                    contexto.ComandoCancelado = true;
                }
                else if (contexto.ComandoExecutado == contexto.ExcluirItemCommand)
                {
                    // Removal goes ahead only on Yes. The quantity is shown with four decimals
                    // using "N4", for example 2.5 appears as 2.5000 with the current culture's
                    // separators.
                    contexto.ComandoCancelado = !(LorlarenMessageBox.LorlarenBox.Show("Tem certeza que deseja remover o item selecionado." + Environment.NewLine +
                        "Produto: \"" + contexto.VendaItemSelecionado.Produto.Nome + "\" Quantidade: \"" + contexto.VendaItemSelecionado.Quantidade.ToString("N4") + "\"",
                        "Remover Item", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes);
                }
            }
            else if (contexto.ComandoExecutado == contexto.CancelarVendaCommand)
            {
                // Cancels only on No. The wording is chosen from IsOrcamento, and VendaSelecionada
                // must be non-null here.
                contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show($"Deseja cancelar {(contexto.VendaSelecionada.IsOrcamento ? "o Orçamento" : "a Venda")} nº {contexto.VendaSelecionada.Id}", "Cancelamento", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No;
            }
            else if (contexto.ComandoExecutado == contexto.AlterarObservacaoEntregaCommand)
            {
                // The current ObservacaoRomaneio is offered as the default. The trimmed answer
                // travels to the view model in Tag, and the after-handler only reloads the sale.
                contexto.Tag = LorlarenMessageBox.LorlarenInputBox.Show("Informe a nova obsevação de entrega", "Obsrevação de entrega", MessageBoxImage.Information, contexto.VendaSelecionada.ObservacaoRomaneio).Trim();
                // The command is vetoed when Funcoes.IsNull judges the trimmed text empty.
                contexto.ComandoCancelado = Lorlaren.Tools.Funcoes.IsNull(contexto.Tag.ToString());
            }
            else if (contexto.ComandoExecutado == contexto.JustificarOrcamentoCommand)
            {
                // Only an existing sale that is not yet justified prompts for text. A null sale or
                // an already justified one falls to the warning branch and is cancelled.
                if (contexto.VendaSelecionada?.IsJustificado == false)
                {
                    // The justification is written straight onto the sale object before the
                    // command runs, so the view model reads it from there.
                    contexto.VendaSelecionada.Justificativa = LorlarenMessageBox.LorlarenInputBox.Show("Informe a justificativa", "Justificativa de orçamento", MessageBoxImage.Information).Trim();
                    contexto.ComandoCancelado = Lorlaren.Tools.Funcoes.IsNull(contexto.VendaSelecionada.Justificativa);
                }
                else
                {
                    LorlarenMessageBox.LorlarenBox.Show("Esse orçamento já foi justificado", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                    contexto.ComandoCancelado = true;
                }
            }
            else if (contexto.ComandoExecutado == contexto.DevolverVendaCommand)
            {
                // Asks only for confirmation. The returned Devolucao comes back in Tag, which the
                // after-handler reads.
                contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Deseja gerar uma devolução de todos os itens não devolvidos/cancelados dessa venda?", "Devolução completa", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No;
            }
        }

        /// <summary>
        /// Raised after a command. A vetoed command exits silently, and a failed one shows
        /// RespostaComando and stops; otherwise one branch runs per command. UI work is marshalled
        /// through Dispatcher.Invoke at Background priority, while the CarregarVendaCommand calls
        /// are made outside those blocks.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = (Venda_ViewModel)sender;
            if (contexto.ComandoCancelado)
            {
                return;
            }
            if (!contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (contexto.ComandoExecutado == contexto.NovaVendaCommand)
            {
                // After a new sale: focus goes to the client field, both grids are refreshed and
                // the delivery detail panel is closed.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    FuncoesDesktop.SetarFoco(TxtClienteId);
                    GradeVendedor.Items.Refresh();
                    GradeItens.Items.Refresh();
                    PanelDetalhesEntrega.IsOpen = false;
                }));
            }
            else if (contexto.ComandoExecutado == contexto.SalvarItemCommand || contexto.ComandoExecutado == contexto.ExcluirItemCommand || contexto.ComandoExecutado == contexto.CancelarEdicaoItemCommand)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    // After an item is saved, removed or cancelled, the price labels go back to
                    // zero texts, the promotion and multiple-discount checkboxes are hidden and
                    // focus returns to the product field for the next item.
                    LblValorVista.Text = "À Vista: R$ 0,00";
                    LblValorPromocao.Text = "Valor promocional: R$ 0,00";
                    LblValorCondicao.Text = "Com juros (condição): R$ 0,00";
                    LblValorVista.Visibility = Visibility.Visible;
                    LblValorPromocao.Visibility = Visibility.Collapsed;
                    ChbUsarPromocao.Visibility = Visibility.Collapsed;
                    ChbUsarDescontoMultiplo.Visibility = Visibility.Collapsed;
                    FuncoesDesktop.SetarFoco(TxtProduto);
                    TxtItemTotal.Value = 0;
                    GradeItens.Items.Refresh();
                }));
            }
            else if (contexto.ComandoExecutado == contexto.AlterarItemCommand)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    // When an existing item is being changed, each checkbox is shown only if the
                    // item has a positive promotional or multiple-discount value.
                    ChbUsarPromocao.Visibility = contexto.VendaItemSelecionado.ValorPromocao > decimal.Zero ? Visibility.Visible : Visibility.Collapsed;
                    ChbUsarDescontoMultiplo.Visibility = contexto.VendaItemSelecionado.CadastroMultiploDescontoValorVenda > decimal.Zero ? Visibility.Visible : Visibility.Collapsed;
                    FuncoesDesktop.SetarFoco(TxtItemQuantidade);
                }));
            }
            else if (contexto.ComandoExecutado == contexto.CarregarVendaCommand)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    // The freight and surcharge fields show sums of the per-item values, because
                    // RatearFreteAcrescimo spreads them over the items. For example, items
                    // carrying freight 10 and 5 show 15.
                    TxtAcrescimo.Value = (double)contexto.VendaSelecionada.Itens.Sum(x => x.Acrescimo);
                    TxtFrete.Value = (double)contexto.VendaSelecionada.Itens.Sum(x => x.Frete);
                    // ItemsSource is cleared before the new list is assigned. A null
                    // ClienteEndereco is replaced with an empty PessoaEndereco before the combo is
                    // updated.
                    ComboEndereco.ItemsSource = null;
                    using (var cnx = new Conexao())
                    {
                        // Listed with only the client argument, while CarregarCliente passes a
                        // second argument of true.
                        ComboEndereco.ItemsSource = new PessoaEnderecoDal(cnx).Listar(contexto.VendaSelecionada.Cliente);
                        contexto.VendaSelecionada.ClienteEndereco = contexto.VendaSelecionada.ClienteEndereco ?? new PessoaEndereco();
                        FuncoesDesktop.AtualizarElemento(ComboEndereco);
                    }
                }));
            }
            else if (contexto.ComandoExecutado == contexto.FaturarCommand || contexto.ComandoExecutado == contexto.RetiradaCommand)
            {
                // The sale is reloaded before the pickup check so that IsRetirado and the per-item
                // IsRetirada flags reflect the saved state.
                contexto.CarregarVendaCommand.Execute(contexto.VendaSelecionada.Id);
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    // A pickup receipt is printed only when the sale is marked as retired and at
                    // least one item has IsRetirada.
                    if (contexto.VendaSelecionada.IsRetirado)
                    {
                        if (contexto.VendaSelecionada.Itens.Exists(i => i.IsRetirada))
                        {
                            using (var report = new VendaRpt())
                            {
                                report.Acao = AcaoRelatorio.Imprimir;
                                report.ImprimirRetirada(contexto.VendaSelecionada);
                            }
                        }
                    }
                }));
                // When the view model leaves a Dfe in Tag, a fiscal receipt emission tab opens
                // with it.
                if (contexto.Tag is Lorlaren.Core.Model.Dfe)
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        PantherTabs.Instancia.AbrirAba(typeof(DfeCadastro_Window), "Emissão de Cupom fiscal", contexto.Tag, true);
                    }));
                }
            }
            else if (contexto.ComandoExecutado == contexto.CancelarVendaCommand)
            {
                // Reloading shows the cancelled status.
                contexto.CarregarVendaCommand.Execute(contexto.VendaSelecionada.Id);
            }
            else if (Funcoes.IsIn(contexto.ComandoExecutado, contexto.SalvarVendaCommand, contexto.AlterarEnderecoVendaFaturadaCommand))
            {
                // Dispatcher.Invoke is synchronous, so the modal address dialog closes before the
                // reload below runs.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    new VendaEndereco_Window() { Tag = contexto.VendaSelecionada }.ShowDialog();
                }));
                contexto.CarregarVendaCommand.Execute(contexto.VendaSelecionada.Id);
            }
            else if (contexto.ComandoExecutado == contexto.AlterarObservacaoEntregaCommand)
            {
                // Reloading shows the new delivery observation.
                contexto.CarregarVendaCommand.Execute(contexto.VendaSelecionada.Id);
            }
            else if (contexto.ComandoExecutado == contexto.JustificarOrcamentoCommand)
            {
                // Reloading shows the saved justification.
                contexto.CarregarVendaCommand.Execute(contexto.VendaSelecionada.Id);
            }
            else if (contexto.ComandoExecutado == contexto.DevolverVendaCommand)
            {
                // The Tag cast assumes the view model put a Devolucao there. "D3" pads the company
                // id, so 7 becomes 007, and "N0" adds group separators to the return id.
                var devolucao = (Devolucao)contexto.Tag;
                LorlarenMessageBox.LorlarenBox.Show($"Devolução \"{devolucao.IdEmpresa:D3}/{devolucao.Id:N0}\" gerada com sucesso", "Devolver venda", MessageBoxButton.OK, MessageBoxImage.Information);
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    PantherTabs.Instancia.AbrirAba(typeof(DevolucaoCadastro_Window), null, devolucao, null);
                }));
            }
            else if (contexto.ComandoExecutado == contexto.AlterarVendaCommand)
            {
                // Entering edit mode trims the address combo to entries whose
                // Endereco.MostraNaVenda is true. RemoveAll changes the list in place, and a copy
                // is then bound after ItemsSource is cleared so the combo rebinds. No bound list
                // means nothing changes.
                List<PessoaEndereco> Enderecos = (List<PessoaEndereco>)ComboEndereco.ItemsSource;
                if (Enderecos != null)
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        Enderecos.RemoveAll(x => x.Endereco.MostraNaVenda == false);
                        ComboEndereco.ItemsSource = null;
                        ComboEndereco.ItemsSource = new List<PessoaEndereco>(Enderecos);
                    }));
                }
            }
        }

        /// <summary>
        /// Runs once per pending notification in LorlarenAcessoEventArgs. Each notification is
        /// reloaded, and only one still Aguardando opens the approval child. The calling thread
        /// then stays blocked until that child closes. The wait works only if this handler is
        /// raised off the UI thread, because each poll is marshalled through Dispatcher.Invoke and
        /// only the user closing ChildLiberacao ends it.
        /// </summary>
        private void AoSolicitarPermissaoComando(object sender, EventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                var contexto = (Venda_ViewModel)sender;
                var evento = (LorlarenAcessoEventArgs)e;
                for (int i = 0; i < evento.Notificacoes.Count; i++)
                {
                    // Reset for every notification so that the close of the previous approval
                    // child does not end this wait.
                    FechouChildPermissao = false;
                    var not = evento.Notificacoes[i];
                    //recarregar notificação para pegar o que tem
                    using (var cnx = new Conexao())
                    {
                        // Each notification is read again by Id, so its current status decides
                        // below and not the status it had when the event was built.
                        not = new NotificacaoDal(cnx).Carregar(not.Id);
                    }
                    // Notifications that are no longer Pendente are skipped without showing
                    // anything.
                    if (not.Status == StatusNotificacao.Pendente)
                    {
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                        {
                            // The approval window is hosted as content of ChildLiberacao, which
                            // takes over its DataContext.
                            var child = new NotificacaoSolicitarPermissao_Window(not);
                            ChildLiberacao.Visibility = Visibility.Visible;
                            ChildLiberacao.DataContext = child.DataContext;
                            ChildLiberacao.Content = child;
                            ChildLiberacao.IsOpen = true;
                        }));
                        // After a one-second pause, the loop below polls IsOpen through the
                        // dispatcher with no delay between polls.
                        System.Threading.Thread.Sleep(1000);
                        while (!FechouChildPermissao)
                        {
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                            {
                                if (ChildLiberacao.IsOpen == false)
                                {
                                    FechouChildPermissao = true;
                                }
                            }));
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Acts only when the save command turns a quote into a sale. Each item gets a modal stock
        /// dialog on the UI thread, repeated until the item's deposit is acceptable.
        /// </summary>
        private void AoTransformarOrcamentoEmVenda(object sender, EventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                var contexto = (Venda_ViewModel)sender;
                if (contexto.ComandoExecutado == contexto.SalvarVendaCommand)
                {
                    foreach (var item in contexto.VendaSelecionada.Itens)
                    {
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                        {
                            while (true)
                            {
                                // Paint items look up stock for their BaseTinta, not for the
                                // product itself, which is the same rule BtnSalvarItem_Click
                                // applies.
                                var estoque = new EstoqueProdutoListagem_Window()
                                {
                                    Title = $"{item.Produto.Id} - {item.Produto.Nome}",
                                    Produto = item.IsTinta ? item.BaseTinta : item.Produto,
                                    Venda = contexto.VendaSelecionada,
                                    VendaItem = item
                                };
                                estoque.ShowDialog();
                                //valida se é do mesmo CD/Empresa se nao for CD
                                if (item.Deposito == null) break;

                                Deposito depositoSelecionado;
                                using (var cnx = new Conexao())
                                {
                                    // The deposit is read from the database to get
                                    // IsCentroDistribuicao and IdEmpresa. A distribution center or
                                    // a deposit of the logged-in company ends the loop; any other
                                    // deposit shows the message and reopens the dialog.
                                    depositoSelecionado = new DepositoDal(cnx).Carregar(item.Deposito.Id);
                                }
                                if (depositoSelecionado.IsCentroDistribuicao || depositoSelecionado.IdEmpresa == Sessao.Current.Acesso.Empresa.Id)
                                    break;

                                LorlarenMessageBox.LorlarenBox.Show(@"Selecione um depósito da mesma empresa ou do tipo ""Centro de distribuição"".", "", MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                        }));
                    }
                    // A single refresh runs after all items have been handled.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        //Atualizar para manter o status de libeado
                        GradeItens.Items.Refresh();
                    }));
                }
            });
        }
        #endregion

        #region "Campos"

        private void NumericUpDown_LostFocus(object sender, RoutedEventArgs e)
        {
            // Each time this numeric field loses focus, the freight and surcharge typed in are
            // spread over the items again.
            RatearFreteAcrescimo();
        }

        #endregion

        #region "KEYDOWN"

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            var contexto = (Venda_ViewModel)this.DataContext;
            // Ignored before the view model exists or while it is busy.
            if (contexto == null || contexto.IsBusy)
                return;
            FuncoesDesktop.ExecuteSafe(() =>
            {
                e.Handled = true;
                if (e.Key == Key.F3)
                {
                    // These calls pass this as the sender, so BtnCliente_Click and
                    // BtnProduto_Click do not prefill search text or refocus the field, unlike the
                    // calls made from lost focus.
                    if (sender == TxtClienteId) BtnCliente_Click(this, e);
                    else if (sender == TxtFormaCobranca) BtnFormaCobranca_Click(this, e);
                    else if (sender == TxtCondicaoPagamento) BtnCondicaoPagamento_Click(this, e);
                    else if (sender == TxtProduto) BtnProduto_Click(this, e);
                }
                else
                    e.Handled = false;
            });
        }

        #endregion

        #region "Cabecalho"

        private void BtnCarregar_Click(object sender, RoutedEventArgs e)
        {
            var contexto = (Venda_ViewModel)this.DataContext;
            // Loading is not allowed during an edit.
            if (contexto == null || contexto.EmEdicao)
                return;

            // The input is converted with a default of 0, so empty or non-numeric text, or an
            // explicit 0, loads nothing.
            long venda = Funcoes.StrToLongDef(LorlarenMessageBox.LorlarenInputBox.Show("Informe o número do Orçamento/Venda", "Carregar Orçamento/Venda", MessageBoxImage.Information, "0", false, false), 0);
            if (venda == 0)
                return;
            contexto.CarregarVendaCommand.Execute(venda);
        }

        private void BtnPesquisar_Click(object sender, RoutedEventArgs e)
        {
            var contexto = (Venda_ViewModel)this.DataContext;
            if (contexto == null || contexto.EmEdicao)
                return;
            // The listing dialog returns its single choice through Tag. A result with no Venda, or
            // one with Id 0, is ignored.
            VendaListagem_Window child = new VendaListagem_Window()
            {
                SelecionarVarias = false
            };
            child.ShowDialog();
            var venda = child.Tag as Venda;
            if (venda != null && venda.Id > 0)
            {
                contexto.CarregarVendaCommand.Execute(venda.Id);
            }
        }

        private void BtnImprimir_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Handles both print menu items, told apart by the sender. Printing is blocked while the
        /// view model is busy or editing, and when no sale is loaded.
        /// </summary>
        private void MenuImprimirTag_Click(object sender, RoutedEventArgs e)
        {
            var contexto = this.DataContext as Venda_ViewModel;
            if (contexto.IsBusy || contexto.EmEdicao)
                return;
            if (contexto.VendaSelecionada == null)
            {
                LorlarenMessageBox.LorlarenBox.Show("Nenhuma venda selecionada para impressão", "Comando não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (sender == MenuImprimirTag)
            {
                using (var report = new VendaRpt())
                {
                    report.Acao = AcaoRelatorio.Imprimir;
                    report.ImprimirTag(contexto.VendaSelecionada);
                }
            }
            else if (sender == MenuImprimirVenda)
            {
                // The reduced-name question is asked only for quotes. Sales always pass false for
                // the NomeReduzido parameter.
                bool exibirNomeReduzida = false;
                if (contexto.VendaSelecionada.IsOrcamento)
                    exibirNomeReduzida = LorlarenMessageBox.LorlarenBox.Show("Deseja imprimir o nome reduzido nos produtos?", "Nome Reduzido", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
                // The user chooses the action, such as preview, print, PDF export or e-mail.
                // Nenhuma aborts.
                var acao = FuncoesDesktop.GetAcaoRelatorio();
                if (acao == AcaoRelatorio.Nenhuma)
                    return;
                using (var report = new VendaRpt())
                {
                    // A PDF export gets its path from a save dialog. E-mail gets a generated path
                    // built from the type description, an underscore and the sale Id.
                    if (acao == AcaoRelatorio.ExportarPdf)
                        report.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                    else if (acao == AcaoRelatorio.EnviarEmail)
                        report.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail(contexto.VendaSelecionada.Tipo.GetEnumDescription() + "_" + contexto.VendaSelecionada.Id.ToString());
                    // An empty PDF path, as when the save dialog is cancelled, aborts. The e-mail
                    // path is not checked.
                    if (acao == AcaoRelatorio.ExportarPdf && Funcoes.IsNull(report.PathExportar)) return;
                    report.SetarParametro("NomeReduzido", exibirNomeReduzida);
                    report.Acao = acao;
                    report.Imprimir(contexto.VendaSelecionada);
                    // A preview opens the prepared file in a viewer tab. E-mail opens Email_Window
                    // with the exported file attached and the subject "[NomeFantasia] <type> N.
                    // <Id>".
                    if (report.Acao == AcaoRelatorio.Visualizar)
                    {
                        PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), $"{contexto.VendaSelecionada.Tipo.GetEnumDescription()} - Impressão", report.PathPrepared);
                    }
                    else if (acao == AcaoRelatorio.EnviarEmail)
                    {
                        var anexo = new Email_Window.AtributosEnvioEmail();
                        anexo.Destinatario = contexto.VendaSelecionada.Cliente.Email;
                        anexo.Assunto = "[" + Sessao.Current.Acesso.Empresa.NomeFantasia + "] " + contexto.VendaSelecionada.Tipo.GetEnumDescription() + " N. " + contexto.VendaSelecionada.Id.ToString("N0");
                        anexo.Anexos = new List<string>() { report.PathExportar };
                        PantherTabs.Instancia.AbrirAba(typeof(Email_Window), "Enviar Email - " + contexto.VendaSelecionada.Tipo.GetEnumDescription() + " N. " + contexto.VendaSelecionada.Id.ToString("N0"), anexo);
                    }
                }
            }
        }

        private void BtnOutrasOperacaoes_Click(object sender, RoutedEventArgs e)
        {
            // Opens the menu of the other operations.
            BtnOutrasOperacaoes.ContextMenu.IsOpen = true;
        }
        #endregion

        #region '"Abas"
        /// <summary>
        /// Both sellers and representatives are added through SalvarComissionado. Only the search
        /// filter differs, and removal reads from GradeVendedor or GradeRepresentante.
        /// </summary>
        private void BtnVendedorAdicionar_Click(object sender, RoutedEventArgs e)
        {
            if ((this.DataContext as Venda_ViewModel).EmEdicao == false)
                return;

            var contexto = this.DataContext as Venda_ViewModel;

            var child = new PessoaListagem_Window();
            child._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Vendedor;
            child.SomenteAtivos = true;
            // The picker returns the chosen person in Tag. A null Tag means cancel.
            child.ShowDialog();
            if (child.Tag != null)
            {
                contexto.SalvarComissionado((Pessoa)child.Tag);
            }
        }

        private void BtnVendedorRemover_Click(object sender, RoutedEventArgs e)
        {
            if ((this.DataContext as Venda_ViewModel).EmEdicao == false)
                return;

            var contexto = this.DataContext as Venda_ViewModel;

            // Nothing is removed when no row is selected.
            var com = (VendaComissionado)GradeVendedor.SelectedItem;
            if (com == null)
                return;

            contexto.RemoverComissionado(com.Pessoa);
        }

        /// <summary>
        /// Same flow as the seller button, with the search limited to active representatives.
        /// </summary>
        private void BtnParceiroAdicionar_Click(object sender, RoutedEventArgs e)
        {
            if ((this.DataContext as Venda_ViewModel).EmEdicao == false)
                return;

            var contexto = this.DataContext as Venda_ViewModel;

            var child = new PessoaListagem_Window();
            child._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Representante;
            child.SomenteAtivos = true;
            child.ShowDialog();
            if (child.Tag != null)
            {
                contexto.SalvarComissionado((Pessoa)child.Tag);
            }
        }

        /// <summary>
        /// Removes the representative selected in GradeRepresentante, or nothing without a
        /// selection.
        /// </summary>
        private void BtnParceiroRemover_Click(object sender, RoutedEventArgs e)
        {
            if ((this.DataContext as Venda_ViewModel).EmEdicao == false)
                return;

            var contexto = this.DataContext as Venda_ViewModel;

            var com = (VendaComissionado)GradeRepresentante.SelectedItem;
            if (com == null)
                return;

            contexto.RemoverComissionado(com.Pessoa);
        }

        /// <summary>
        /// An all-digit entry is first tried as a person Id. If that fails, or the text has other
        /// characters, its digits are tried as a CPF (11) or CNPJ (14). For example, 123.456.789-09
        /// becomes 12345678909 and is looked up as a CPF. Nothing found opens the search; empty
        /// text clears the client.
        /// </summary>
        private void TxtClienteId_LostFocus(object sender, RoutedEventArgs e)
        {
            if ((this.DataContext as Venda_ViewModel).EmEdicao == false)
                return;
            Pessoa pessoa = null;
            if (!Funcoes.IsNull(TxtClienteId.Text))
            {
                using (var cnx = new Conexao())
                {
                    if (Funcoes.OnlyNumber(TxtClienteId.Text) == TxtClienteId.Text.Trim())//so temos numeros no campo
                        pessoa = new PessoaDal(cnx).Carregar(Funcoes.StrToLongDef(TxtClienteId.Text, 0));
                    var cpfCnpj = Funcoes.OnlyNumber(TxtClienteId.Text);
                    if (pessoa == null)
                    {
                        if (cpfCnpj.Length == 11 || cpfCnpj.Length == 14)
                        {
                            pessoa = new PessoaDal(cnx).Carregar(cpfCnpj);
                        }
                    }
                }
                if (pessoa == null)
                {
                    // Hands over to the search, prefilled with the typed text because the sender
                    // is TxtClienteId.
                    BtnCliente_Click(sender, e);
                    return;
                }
            }
            CarregarCliente(pessoa);
        }

        /// <summary>
        /// The search is limited to active clients. Its text is prefilled only when the call comes
        /// from the client field.
        /// </summary>
        private void BtnCliente_Click(object sender, RoutedEventArgs e)
        {
            var contexto = (Venda_ViewModel)this.DataContext;
            if (contexto.EmEdicao == false)
                return;

            var child = new PessoaListagem_Window();
            child._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Cliente;
            child.SomenteAtivos = true;
            if (sender == TxtClienteId)
                child.TextoPesquisa = TxtClienteId.Text;
            child.ShowDialog();
            if (child.Tag != null)
            {
                CarregarCliente((Pessoa)child.Tag);
                //fecha a venda se o cliente for preenchido, evitar FN de F3 pegar cliente e outro F3 a alterar a forma
                if (contexto.VendaSelecionada.Cliente != null)
                {
                    // CarregarCliente may reject the person and leave Cliente null, so focus moves
                    // on only when a client was actually set.
                    FuncoesDesktop.SetarFoco(TxtFormaCobranca);
                }
            }
            else if (sender == TxtClienteId)
            {
                // A cancelled search started from the field returns focus to the field.
                FuncoesDesktop.SetarFoco(TxtClienteId);
            }
        }

        /// <summary>
        /// A null person clears the client, the authorized person and the address. An inactive
        /// person is refused. Otherwise the full record is reloaded, validated, and used to choose
        /// a delivery address.
        /// </summary>
        private void CarregarCliente(Pessoa pessoa)
        {
            var contexto = (Venda_ViewModel)this.DataContext;
            if (contexto.EmEdicao == false)
                return;
            if (pessoa == null)
            {//o cara pode ter zerado o cliente
                contexto.VendaSelecionada.Cliente = null;
                contexto.VendaSelecionada.Autorizado = null;
                contexto.VendaSelecionada.ClienteEndereco = null;
                return;
            }
            if (pessoa.Status == StatusPessoa.Inativo || pessoa.Status == StatusPessoa.Inativo)
            {
                LorlarenMessageBox.LorlarenBox.Show("O cliente selecionado não está \"Ativo\". Não é possível prosseguir", "Cliente não está ativo", MessageBoxButton.OK, MessageBoxImage.Warning);
                FuncoesDesktop.SetarFoco(TxtClienteId);
                return;
            }
            using (var cnx = new Conexao())
            {
                // The person is reloaded with CargaBusca.Completa because the picker result may
                // carry only partial data.
                pessoa = new PessoaDal(cnx).Carregar(pessoa.Id, CargaBusca.Completa);
            }

            // The previous client is kept to detect a real change below.
            var clienteAntigo = contexto.VendaSelecionada.Cliente;
            contexto.VendaSelecionada.Cliente = pessoa;
            // Ids of 1 or less skip validation. A validation exception clears the client again
            // and, with the NivPessoaAlterar permission, opens the person record for correction.
            if (pessoa.Id > 1)
            {
                try
                {
                    PessoaBll.Validar(pessoa);
                }
                catch (Exception ex)
                {
                    LorlarenMessageBox.LorlarenBox.Show($"O cliente {pessoa.Id} - {pessoa.RazaoSocial} selecionado possui pendências no cadastro:{Environment.NewLine}{ex.Message}{Environment.NewLine}Corrija para utilizar na venda.", "Cadastro irregular", MessageBoxButton.OK, MessageBoxImage.Warning);
                    contexto.VendaSelecionada.Cliente = null;
                    FuncoesDesktop.SetarFoco(TxtClienteId);
                    if (Lorlaren.Business.Sessao.Current.PermiteAcesso(Lorlaren.Business.NivelAcessoBll.NivPessoaAlterar))
                    {
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                        {
                            PantherTabs.Instancia.AbrirAba(typeof(PessoaCadastro_Window), "Pessoa - Cadastro", pessoa);
                        }));
                    }
                    return;
                }
            }
            FuncoesDesktop.DoEvents();
            // Only a different client resets the authorized person and address and shows pending
            // invoices. Picking the same client again skips this, but the address is still
            // recomputed below.
            if (clienteAntigo?.Id != pessoa.Id)
            {
                contexto.VendaSelecionada.Autorizado = null;
                contexto.VendaSelecionada.ClienteEndereco = null;
                ExibirGradeFatura(pessoa);
            }

            // Address choice: the last sale's address is kept if it is still listed and is of type
            // Entrega. Otherwise the first Entrega address is used, then the last sale's address,
            // then the first in the list. With no last sale, no Entrega address and an empty list,
            // the result is null.
            using (var cnx = new Conexao())
            {
                var enderecos = new PessoaEnderecoDal(cnx).Listar(pessoa, true);
                ComboEndereco.ItemsSource = enderecos;
                var vendaAnterior = new VendaDal(cnx).UltimaCliente(contexto.VendaSelecionada.Cliente);
                var ultimoEnderecoId = vendaAnterior?.ClienteEndereco.Id;
                var ultimoEndereco = ultimoEnderecoId != null ? enderecos.Find(end => end.Id == ultimoEnderecoId) : null;
                contexto.VendaSelecionada.ClienteEndereco = ultimoEndereco;
                if (contexto.VendaSelecionada.ClienteEndereco == null || contexto.VendaSelecionada.ClienteEndereco.Tipo != TipoEndereco.Entrega)
                {
                    var enderecoEntrega = enderecos.Find(x => x.Tipo == TipoEndereco.Entrega);
                    contexto.VendaSelecionada.ClienteEndereco = enderecoEntrega ?? ultimoEndereco ?? enderecos.FirstOrDefault();
                }
                FuncoesDesktop.AtualizarElemento(ComboEndereco);
            }
        }

        private void ExibirGradeFatura(Pessoa pessoa)
        {
            // The configured consumer client does not get the pending-invoice panel. With no
            // consumer configured, the right side is null, so every client gets it.
            if (pessoa.Id != Configuracao.Current.ConfiguracaoVenda.ClienteConsumidor?.Id)
            {
                ChildPendenciasCliente.Content = new FaturaPessoaPendente_Window(pessoa, FaturaTipo.ContasReceber);
                ChildPendenciasCliente.Visibility = Visibility.Visible;
                ChildPendenciasCliente.IsOpen = true;
            }
        }

        private void ChildPendenciasCliente_IsOpenChanged(object sender, RoutedEventArgs e)
        {
            // Closing the pending-invoice panel moves focus to the billing method.
            if (!ChildPendenciasCliente.IsOpen)
                FuncoesDesktop.SetarFoco(TxtFormaCobranca);
        }

        private void BtnFormaCobranca_Click(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                var contexto = this.DataContext as Venda_ViewModel;
                if (contexto.EmEdicao == false)
                    return;

                var child = new FormaCobrancaListagem_Window();
                // The picker is filtered for sales. A chosen method is set on the sale, and the
                // item prices are recalculated.
                child.IsVendaFiltro = true;
                child.ShowDialog();
                if (child.Tag != null)
                {
                    FormaCobranca forma = (FormaCobranca)child.Tag;
                    contexto.VendaSelecionada.FormaCobranca = forma;
                    CalcularJurosCondicao();
                }
            });
        }

        private void BtnCondicaoPagamento_Click(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                var contexto = this.DataContext as Venda_ViewModel;
                if (contexto.EmEdicao == false)
                    return;

                var child = new CondicaoPagamentoListagem_Window();
                // The filter follows IsVenda, so quotes can pick from the unfiltered list.
                child.IsVendaFiltro = contexto.VendaSelecionada.IsVenda;
                child.ShowDialog();
                if (child.Tag != null)
                {
                    CondicaoPagamento condicao = (CondicaoPagamento)child.Tag;
                    var condicaoAntiga = contexto.VendaSelecionada.CondicaoPagamento;
                    //verifica se a condicao é diferente da atual e pergunta o que fazer
                    if (contexto.VendaSelecionada.Itens.Any() && (condicao.Juros != condicaoAntiga?.Juros))
                    {
                        if (LorlarenMessageBox.LorlarenBox.Show("A alteração da condição de pegamento vai recalcular todos os itens (removendo os descontos aplicados). Deseja continuar?", "Recalcular juros da condição de pagamento", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            return;
                    }
                    contexto.VendaSelecionada.CondicaoPagamento = condicao;
                    CalcularJurosCondicao();
                }
            });
        }

        /// <summary>
        /// Recalculates each item with the current condition and its promotion read from the
        /// database over one connection, then spreads freight and surcharge again. Nothing happens
        /// outside edit mode or with no items.
        /// </summary>
        private void CalcularJurosCondicao()
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                var contexto = (this.DataContext as Venda_ViewModel);
                if (contexto.EmEdicao == false)
                    return;
                var itens = contexto.VendaSelecionada.Itens;
                if (itens.Any() == false)
                    return;
                using (var cnx = new Conexao())
                {
                    foreach (var item in itens)
                    {
                        // Each item is reattached to the current sale before the calculation.
                        item.Venda = contexto.VendaSelecionada;
                        var promocao = new PromocaoItemDal(cnx).Carregar(item.Produto);
                        VendaItemBll.CalcularSemCarregar(item, promocao);
                    }
                }
                RatearFreteAcrescimo();
            });
        }

        #endregion

        #region "Detalhe de cada item"

        /// <summary>
        /// Freight and surcharge are read as totals from TxtFrete and TxtAcrescimo, then the view
        /// model spreads them. The grid refresh waits for that to finish.
        /// </summary>
        private void RatearFreteAcrescimo()
        {
            FuncoesDesktop.ExecuteSafe(async () =>
            {
                var contexto = (this.DataContext as Venda_ViewModel);
                if (contexto.EmEdicao == false)
                    return;
                decimal frete = (decimal)TxtFrete.Value.Value;
                decimal acrescimo = (decimal)TxtAcrescimo.Value.Value;
                await contexto.RatearFreteAcrescimo(frete, acrescimo);
                GradeItens.Items.Refresh();
            });
        }

        /// <summary>
        /// The context menu closes as soon as it opens when there is no view model or no edit in
        /// progress.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                var contexto = (Venda_ViewModel)this.DataContext;
                if (contexto == null || contexto.EmEdicao == false)
                {
                    (sender as ContextMenu).IsOpen = false;
                }
            });
        }

        /// <summary>
        /// Skipped while an item is loading, outside edit mode, or while an existing item is being
        /// changed.
        /// </summary>
        private void TxtProduto_LostFocus(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                if (carregandoItem)
                    return;
                var contexto = (Venda_ViewModel)this.DataContext;
                if (contexto == null || contexto.NotEmEdicao || contexto.IsAlterandoItem)
                    return;
                Produto produto = null;
                if (!Funcoes.IsNull(TxtProduto.Text))
                {
                    // Only all-digit text goes to ProdutoDal.Pesquisar. Any other text goes
                    // straight to the search dialog, prefilled.
                    if (Funcoes.OnlyNumber(TxtProduto.Text) == TxtProduto.Text.Trim())
                    {
                        using (var cnx = new Conexao())
                        {
                            produto = new ProdutoDal(cnx).Pesquisar(TxtProduto.Text);
                        }
                        // A paint product found by code is refused, so paint can only come through
                        // the search dialog.
                        if (produto?.IsTinta == true)
                        {
                            LorlarenMessageBox.LorlarenBox.Show("Você não pode lançar um produto do tipo \"Tinta\" pelo código, carregue o produto pela tela de pesquisa usado Ctrl + T", "Produto do tipo tinta carregado pelo código", MessageBoxButton.OK, MessageBoxImage.Warning);
                            produto = null;
                        }
                    }
                    if (produto == null)
                    {
                        BtnProduto_Click(sender, e);
                        return;
                    }
                }
                // Empty product text reaches here with a null product, which clears the item being
                // entered.
                CarregaItemEdicao(produto);
                if (!Funcoes.IsNull(TxtProduto.Text) && produto == null)
                    FuncoesDesktop.SetarFoco(TxtProduto);
            });
        }

        private void TxtQuantidade_LostFocus(object sender, RoutedEventArgs e)
        {
            System.Console.WriteLine((sender as FrameworkElement).Name);
            FuncoesDesktop.ExecuteSafe(() =>
            {
                // The total is cleared first, so every early exit below leaves it at 0.
                TxtItemTotal.Value = 0;
                var contexto = (Venda_ViewModel)this.DataContext;
                if (contexto.EmEdicao == false)
                    return;
                if (contexto.ItemLancando?.Produto == null || contexto.ItemLancando.Produto.Id == 0)
                {
                    return;
                }
                // A zero multiple is refused before the modulo below, because decimal % 0 throws
                // DivideByZeroException.
                if (contexto.ItemLancando.Produto.MultiploVenda == decimal.Zero)
                {
                    LorlarenMessageBox.LorlarenBox.Show("O multiplo de venda do produto deve ser MAIOR que zero, corrija o cadastro para continuar", "Multiplo de venda incorreto", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // Rounds the quantity up to the next multiple. With a multiple of 6 and a quantity
                // of 8, 8 % 6 is 2, so the multiple becomes (long)(8/6)+1 = 2 and the quantity 12.
                // A quantity of 0 or 12 is left as it is.
                if (contexto.ItemLancando.Quantidade % contexto.ItemLancando.Produto.MultiploVenda != decimal.Zero)
                {
                    long multiplo = (long)(contexto.ItemLancando.Quantidade / contexto.ItemLancando.Produto.MultiploVenda) + 1;
                    contexto.ItemLancando.Quantidade = multiplo * contexto.ItemLancando.Produto.MultiploVenda;
                }
                // Here the sender is never one of the checkboxes, so the call only refreshes the
                // price labels and does not reset the unit price.
                if (contexto.ItemLancando.UsarValorMultiploDesconto)
                {
                    this.ChbUsarPromocao_Checked(sender, e);
                }
                TxtItemTotal.Value = (double)contexto.ItemLancando.TotalPuro;

                // The similarity prompt runs only from the quantity field itself, not from the
                // call in CarregaItemEdicao, which passes TxtProduto. It needs the view model idle
                // and no item loading.
                if (contexto.IsNotBusy && sender == TxtItemQuantidade && carregandoItem == false)
                {
                    // Offered when the product belongs to a similarity group and the typed
                    // quantity exceeds its stock balance. The list is limited to active products
                    // that have stock.
                    if (contexto.ItemLancando.Produto.Similaridade?.Id > 0
                        && TxtItemQuantidade?.Value > 0
                        && (decimal)TxtItemQuantidade.Value > contexto.ItemLancando.Produto.EstoqueSaldo)
                    {
                        var childSimilaridade = new ProdutoListagem_Window();
                        childSimilaridade.SimilaridadePesquisa = contexto.ItemLancando.Produto.Similaridade;
                        childSimilaridade.SomenteComEstoque = true;
                        childSimilaridade.OcultarInativos = true;
                        childSimilaridade.ShowDialog();
                        if (childSimilaridade.Tag != null)
                        {
                            CarregaItemEdicao(childSimilaridade.Tag as Produto);
                            // After 350 ms, focus goes back to the quantity field and the window
                            // is activated again, marshalled to the dispatcher from the background
                            // task.
                            Task.Run(async () =>
                            {
                                await Task.Delay(350);
                                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                                {
                                    FuncoesDesktop.SetarFoco(TxtItemQuantidade);
                                    this.Activate();
                                }));
                            });

                        }
                    }
                }
            });
        }

        /// <summary>
        /// Uses the same guards as the product lookup. The search is prefilled only when the call
        /// comes from TxtProduto.
        /// </summary>
        private void BtnProduto_Click(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                if (carregandoItem)
                    return;
                var contexto = (Venda_ViewModel)this.DataContext;
                if (contexto == null || contexto.NotEmEdicao || contexto.IsAlterandoItem)
                    return;
                var child = new ProdutoListagem_Window();
                if (sender == TxtProduto)
                {
                    child.TextoPesquisa = TxtProduto.Text;
                }
                child.OcultarInativos = true;
                child.ShowDialog();
                if (child.Tag != null)
                {
                    CarregaItemEdicao((Produto)child.Tag);
                }
                else
                {
                    // A cancelled search started from the product field returns focus to it.
                    if (sender == TxtProduto)
                    {
                        FuncoesDesktop.SetarFoco(TxtProduto);
                    }
                }
            });
        }

        /// <summary>
        /// The flag is set inside try, so the finally block clears it even on the early returns.
        /// Those returns also skip the final quantity calculation.
        /// </summary>
        private void CarregaItemEdicao(Produto produto)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                try
                {
                    carregandoItem = true;
                    var contexto = (Venda_ViewModel)this.DataContext;
                    if (contexto.EmEdicao == false)
                        return;

                    PromocaoItem promocao = null;
                    if (produto != null)
                    {
                        //Validações antes de carregar
                        if (contexto.VendaSelecionada.CondicaoPagamento == null || contexto.VendaSelecionada.CondicaoPagamento.Id == 0)
                        {
                            LorlarenMessageBox.LorlarenBox.Show("Selecione a condição de pagamento antes de inserir o item", "Venda sem condição de pagamento", MessageBoxButton.OK, MessageBoxImage.Warning);
                            FuncoesDesktop.SetarFoco(TxtProduto);
                            return;
                        }
                        if (produto.Status == StatusProduto.Inativo)
                        {
                            LorlarenMessageBox.LorlarenBox.Show("O produto selecionado está inativo", "Produto inativo", MessageBoxButton.OK, MessageBoxImage.Warning);
                            FuncoesDesktop.SetarFoco(TxtProduto);
                            return;
                        }
                        using (var cnx = new Conexao())
                        {
                            promocao = new PromocaoItemDal(cnx).Carregar(produto);
                            // The new line starts with quantity 0. A paint product gets the base
                            // from its formula, loaded in full, and the unit of measure is read
                            // again by Id.
                            contexto.ItemLancando = new VendaItem()
                            {
                                Venda = contexto.VendaSelecionada,
                                Produto = produto,
                                Quantidade = decimal.Zero,
                                BaseTinta = (produto.IsTinta ? new SherwinWilliamsFormulaDal(cnx).Carregar(produto.SherwinFormula.Id, CargaBusca.Completa).Base : null),
                                UnidadeMedida = new UnidadeMedidaDal(cnx).Carregar(produto.UnidadeMedida.Id)
                            };
                        }
                        VendaItemBll.CalcularSemCarregar(contexto.ItemLancando, promocao);
                        ChbUsarPromocao.Visibility = contexto.ItemLancando?.EmPromocao == true ? Visibility.Visible : Visibility.Collapsed;
                        // While the item is on promotion, the unit price field cannot go below the
                        // promotional value; otherwise its minimum is 0.
                        TxtItemUnitario.Minimum = (double)(contexto.ItemLancando.EmPromocao ? contexto.ItemLancando.ValorPromocao : decimal.Zero);
                        LblValorVista.Text = "À Vista: " + contexto.ItemLancando.CadastroValorVendaPadrao.ToString("N2");
                        LblValorVista.Visibility = contexto.ItemLancando.EmPromocao ? Visibility.Collapsed : Visibility.Visible;
                        if (contexto.ItemLancando.EmPromocao)
                            LblValorPromocao.Text = "Valor promocional: " + contexto.ItemLancando.ValorPromocao.ToString("N2");
                        LblValorPromocao.Visibility = contexto.ItemLancando.EmPromocao ? Visibility.Visible : Visibility.Collapsed;
                        LblValorCondicao.Text = "Com juros (condição): " + contexto.ItemLancando.ValorComJuros.ToString("N2");
                        ChbUsarDescontoMultiplo.Visibility = contexto.ItemLancando.Produto.ContemDescontoMultiplo ? Visibility.Visible : Visibility.Collapsed;
                        LblMultiplo.Visibility = ChbUsarDescontoMultiplo.Visibility;
                        // With a quantity of 10 and a value of 5.5, the label reads "Multiplo
                        // 10.0000 -> 5.50", using the culture's separators.
                        LblMultiplo.Text = "Multiplo " + contexto.ItemLancando.Produto.MultiploDescontoQuantidade.ToString("N4") + " -> " + contexto.ItemLancando.Produto.MultiploDescontoVendaValor.ToString("N2");
                        FuncoesDesktop.SetarFoco(TxtItemQuantidade);
                        FuncoesDesktop.DoEvents();
                    }
                    else
                    {
                        // A null product clears the line being entered and resets the labels.
                        contexto.ItemLancando = null;
                        LblValorVista.Text = "À Vista: R$ 0,00";
                        LblValorVista.Visibility = Visibility.Visible;
                        LblValorPromocao.Text = "Valor promocional: R$ 0,00";
                        LblValorPromocao.Visibility = Visibility.Collapsed;
                        LblValorCondicao.Text = "Com juros (condição): R$ 0,00";
                    }
                    //faz o calcula pelo leostfocus da quantidade
                    TxtQuantidade_LostFocus(TxtProduto, new RoutedEventArgs());
                }
                finally
                {
                    carregandoItem = false;
                }
            });
        }
        #endregion

        #region "Resultado - CRUD e detalhes entrega"
        private void GradeResultado_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var contexto = (Venda_ViewModel)this.DataContext;
            // Ignored without a view model or while busy.
            if (contexto == null || contexto.IsBusy)
                return;
            // Delivery details are shown only outside edit mode, for a saved, billed sale of type
            // Venda with a saved item selected.
            if (contexto.EmEdicao || contexto.VendaSelecionada == null || contexto.VendaSelecionada.Id == 0 || contexto.VendaItemSelecionado == null || contexto.VendaItemSelecionado.Id == 0 || contexto.VendaSelecionada.Tipo != TipoVenda.Venda || contexto.VendaSelecionada.Status != StatusVenda.Faturado)
                return;
            PanelDetalhesEntrega.IsOpen = true;
            // The delivery items are loaded on a worker thread with IsBusy set. Only the grid
            // assignment is marshalled, and any error is logged and shown.
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    contexto.IsBusy = true;
                    using (Lorlaren.Core.Dal.Conexao cnx = new Lorlaren.Core.Dal.Conexao())
                    {
                        var entregas = new Lorlaren.Core.Dal.RomaneioEntregaItemDal(cnx).Listar(null, contexto.VendaItemSelecionado, null, null, CargaBusca.Completa);
                        //carregar os itens senecario em segundo plano
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                        {
                            GradeEntregas.ItemsSource = entregas;
                        }));
                    }
                }
                catch (Exception ee)
                {
                    Funcoes.GravarLog(ee);
                    LorlarenMessageBox.LorlarenBox.Show(ee.Message, "", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                finally
                {
                    contexto.IsBusy = false;
                }
            });
        }

        private void GradeItens_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The panel shows the deliveries of a single item, so changing the selection closes
            // it.
            PanelDetalhesEntrega.IsOpen = false;
        }

        #endregion

        #region "Detalhe do item"

        private void TxtItemUnitario_KeyDown(object sender, KeyEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                var contexto = (this.DataContext as Venda_ViewModel);
                if (contexto == null || contexto.NotEmEdicao)
                    return;
                if (e.Key == Key.F2)
                {
                    if (contexto.ItemLancando?.Produto == null || contexto.ItemLancando.Produto.Id == 0)
                        return;
                    // Spaces are removed before parsing. A result of 0, including unparseable
                    // text, leaves the price unchanged.
                    decimal porcento = Funcoes.StrToDecimalDef(LorlarenMessageBox.LorlarenInputBox.Show("Informe a porcentagem, aonde positivo para juros e negativo para desconto:", "Desconto/Acrescimo em porcentagem", MessageBoxImage.Information, "0,00", false, false).Replace(" ", string.Empty), 0);
                    if (porcento == 0) return;
                    // The percentage applies to ValorComJuros, not to the current unit price. With
                    // 100, an input of -10 gives 90 and an input of 5 gives 105.
                    contexto.ItemLancando.ValorUnitario = contexto.ItemLancando.ValorComJuros * (1 + (porcento / 100));
                }
            });
        }

        private void ChbUsarPromocao_Checked(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                var contexto = (this.DataContext as Venda_ViewModel);
                // Ignored unless editing with a loaded product.
                if (contexto.EmEdicao == false || contexto.ItemLancando == null || contexto.ItemLancando.Produto == null || contexto.ItemLancando.Produto.Id == 0)
                    return;

                LblValorVista.Visibility = contexto.ItemLancando.EmPromocao ? Visibility.Collapsed : Visibility.Visible;
                LblValorPromocao.Visibility = contexto.ItemLancando.EmPromocao ? Visibility.Visible : Visibility.Collapsed;
                LblValorCondicao.Text = string.Format("Com juros (condição): {0:N2}", contexto.ItemLancando.ValorComJuros);

                // Only a click on either checkbox resets the unit price to ValorComJuros and
                // writes it back into TxtItemUnitario.
                if (sender == ChbUsarDescontoMultiplo || sender == ChbUsarPromocao)
                {
                    contexto.ItemLancando.ValorUnitario = contexto.ItemLancando.ValorComJuros;
                    TxtItemUnitario.Value = (double)contexto.ItemLancando.ValorUnitario;
                }
            });
        }

        #endregion

        #endregion

        #region "Botoes"
        private void BtnDesconto_Click(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                var contexto = this.DataContext as Venda_ViewModel;
                if (contexto == null || contexto.NotEmEdicao)
                    return;
                // With no items, the discount panel does not open. Its closing re-spreads freight
                // and surcharge through ChildDesconto_IsOpenChanged.
                if (contexto.VendaSelecionada.Itens.Any() == false)
                    return;
                PanelDesconto.CarregarGrade();
                ChildDesconto.Visibility = Visibility.Visible;
                ChildDesconto.IsOpen = true;
            });
        }

        private void BtnCancelarDesconto_Click(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                var contexto = (this.DataContext as Venda_ViewModel);
                if (contexto == null || contexto.NotEmEdicao)
                    return;
                if (!contexto.VendaSelecionada.Itens.Any())
                    return;
                if (LorlarenMessageBox.LorlarenBox.Show(@"Esta opção vai remover TODOS os descontos aplicados. Valores alterados para cima serão mantidos. Deseja continuar?", "Limpar TODOS os descontos", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    // Only Desconto is zeroed, so unit prices raised above the standard price stay
                    // as they are.
                    contexto.VendaSelecionada.Itens.ForEach(i => i.Desconto = 0);
                    RatearFreteAcrescimo();
                }
            });
        }

        private void ChildDesconto_IsOpenChanged(object sender, RoutedEventArgs e)
        {
            // Runs only on closing, so the per-item freight and surcharge are recomputed after the
            // discounts change.
            if (!ChildDesconto.IsOpen)
                RatearFreteAcrescimo();
        }

        private void BtnFaturar_Click(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                // The button does nothing unless the view model reports PermiteFaturar.
                if ((this.DataContext as Venda_ViewModel).PermiteFaturar == false)
                    return;
                ChildFatura.Visibility = Visibility.Visible;
                var child = new Lorlaren.UI.Desktop.Window.VendaFaturamento_Window();
                // The billing child shares the window's view model, so it works on the same sale.
                // Its closing triggers the reload in ChildFatura_IsOpenChanged.
                ChildFatura.DataContext = this.DataContext;
                ChildFatura.Content = child;
                ChildFatura.IsOpen = true;
            });
        }

        private void MenuResultados_Click(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                if ((this.DataContext as Venda_ViewModel).IsBusy)
                    return;
                // A new results control is created each time and shares the window's view model.
                ChildResultado.Content = new VendaResultado_UserControl();
                ChildResultado.DataContext = this.DataContext;
                ChildResultado.Visibility = Visibility.Visible;
                ChildResultado.IsOpen = true;
            });
        }

        private void BtnSalvarItem_Click(object sender, RoutedEventArgs e)
        {
            var contexto = (Venda_ViewModel)this.DataContext;
            FuncoesDesktop.ExecuteSafe(() =>
            {
                object tag = null;
                // ItemLancando must already exist. A line with no product, or product Id 0, is
                // refused.
                if (contexto.ItemLancando.Produto == null || contexto.ItemLancando.Produto.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um produto para incluir/alterar", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                };
                using (var cnx = new Conexao())
                {
                    // The billing method is read again so that PermiteDescontoVenda reflects the
                    // database.
                    contexto.VendaSelecionada.FormaCobranca = new FormaCobrancaDal(cnx).Carregar(contexto.VendaSelecionada.FormaCobranca.Id);
                }
                // When discounts are not allowed, any unit price below the standard price is
                // refused. With a standard price of 50, 45 is blocked and 55 passes.
                if (contexto.VendaSelecionada.FormaCobranca.PermiteDescontoVenda == false && contexto.ItemLancando.ValorUnitario < contexto.ItemLancando.CadastroValorVendaPadrao)
                {
                    LorlarenMessageBox.LorlarenBox.Show("A forma de cobrança selecionada não permite desconto na venda", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                // A new item inherits the Ambiente of the last item in the sale. A changed item
                // keeps its own.
                if (contexto.IsAlterandoItem == false && contexto.VendaSelecionada.Itens.Any())
                {
                    var ambiente = contexto.VendaSelecionada.Itens.LastOrDefault()?.Ambiente;
                    //se for item novo - pega o ambiente do ultimo
                    contexto.ItemLancando.Ambiente = ambiente;
                }
                contexto.ItemLancando.Venda = contexto.VendaSelecionada;
                var child = new EstoqueProdutoListagem_Window()
                {
                    Title = $"{contexto.ItemLancando.Produto.Id} - {contexto.ItemLancando.Produto.Nome}",
                    Produto = contexto.ItemLancando.IsTinta ? contexto.ItemLancando.BaseTinta : contexto.ItemLancando.Produto,
                    Venda = contexto.VendaSelecionada,
                    VendaItem = contexto.ItemLancando
                };
                child.ShowDialog();
                tag = child.Tag;
                // The stock dialog returns the item in Tag. Closing it without a choice aborts the
                // save.
                if (tag == null) return;
                contexto.ItemLancando = (VendaItem)tag;
                // The returned item replaces ItemLancando before saving. DepoisExecutarComando
                // then resets the entry fields.
                contexto.SalvarItemCommand.Execute(null);
            });
        }

        private void BtnAnalise_Click(object sender, RoutedEventArgs e)
        {
            var contexto = (Venda_ViewModel)this.DataContext;
            if (contexto.VendaSelecionada == null)
            {
                LorlarenMessageBox.LorlarenBox.Show("Nenhuma venda selecionada para análise", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The uuid of the new analysis tab is added to AbasAguardando.
            var uuid = PantherTabs.Instancia.AbrirAba(typeof(VendaAnalise_Window), null, contexto.VendaSelecionada);
            AbasAguardando.Add(uuid);
        }

        private void TxtItemQuantidade_GotFocus(object sender, RoutedEventArgs e)
        {
            var contexto = (Venda_ViewModel)this.DataContext;
            if (contexto.IsNotBusy == false)
                return;
            // Prefills only for a new item while editing. Focus moves made during
            // CarregaItemEdicao, while carregandoItem is set, keep the quantity at 0.
            if (contexto.IsAlterandoItem || contexto.EmEdicao == false || carregandoItem)
                return;
            // The quantity starts at the product's sales multiple, or 0 when no product is loaded.
            TxtItemQuantidade.Value = (double)(contexto.ItemLancando?.Produto?.MultiploVenda ?? 0);
        }
        #endregion
    }
}
