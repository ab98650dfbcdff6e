/*
 * Runs the desktop screen for recording a return (devolução) of sold items. A Devolucao_ViewModel
 * holds the state and commands, and this code-behind turns shortcut keys, buttons, text-box focus
 * changes and dialog results into calls on it. The viewmodel's before and after command events are
 * handled here. AntesExecutarComando can veto destructive commands with a Yes/No prompt, and
 * DepoisExecutarComando reports failures and then refreshes the grid, the tab and the focus.
 * Client and product lookups open listing windows that return their selection in Tag, and the
 * sold-items picker gets the current client through PantherTabs.Instancia.LastTag. Printing
 * reloads the full return on a background task before passing it to the report.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.SimpleChildWindow;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using LorlarenMessageBox;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para DevolucaoCadastro_Window.xaml
    /// </summary>
    public partial class DevolucaoCadastro_Window : MetroWindow, IPantherWindow
    {
        /// <summary>
        /// Aba na qual esta tela esta sendo mostrada
        /// </summary>
        public string AbaUuid { get; set; }
        /// <summary>
        /// Uuid da janela na fila de espera da aba
        /// </summary>
        public List<string> AbasAguardando { get; set; }
        /// <summary>
        /// Enquanto estiver selecionado um cliente automatico, não permite o LostFocus do Cliente para não mudar a seleção do usuario
        /// </summary>
        private bool _PermiteLostFocusCliente = true;

        public DevolucaoCadastro_Window()
        {
            // InitializeComponent only builds the XAML tree; the viewmodel is created later, in
            // OnInitialized.
            InitializeComponent();
        }

        // Eventos de form
        #region Formulario

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // The viewmodel is created here rather than in XAML. Both command handlers are
            // attached before the optional load below runs, so that load's result also reaches
            // DepoisExecutarComando.
            DataContext = new Devolucao_ViewModel();
            (DataContext as Devolucao_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (DataContext as Devolucao_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            // Exibindo a aba de itens lançados
            TbPrincipal.SelectedIndex = 1;

            /* Verificando se existe algum parametro para a tela de cadastro de devolução */
            if (PantherTabs.Instancia.LastTag is Devolucao Devolucao)
            {
                var context = DataContext as Devolucao_ViewModel;
                // When the tab was opened with a Devolucao in PantherTabs.Instancia.LastTag, that
                // return is loaded by its Id; otherwise the screen starts empty on the items tab
                // (index 1).
                context.CarregarDevolucaoCommand.Execute(Devolucao.Id);
            }
            // The flag is set to true here as well, so client lookups on focus loss are enabled
            // once the screen is initialized.
            _PermiteLostFocusCliente = true;
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The key is marked handled up front, and every fallback branch sets it back to false.
            // Only the shortcuts listed below are swallowed; every other key still reaches the
            // focused control.
            e.Handled = true;
            var context = (Devolucao_ViewModel)DataContext;
            // The same key means different things by mode. While editing, F5 saves and Escape
            // cancels; otherwise F5 starts a new return, F2 loads one by number, F3 searches and
            // F7 finalizes.
            if (context.Editando)
            {
                if (e.Key == Key.F5)
                {
                    context.SalvarCommand.Execute(null);
                }
                else if (e.Key == Key.Escape)
                {
                    context.CancelarEdicaoCommand.Execute(null);
                }
                else
                {
                    e.Handled = false;
                }
            }
            else
            {
                if (e.Key == Key.F5)
                {
                    context.NovaDevolucaoCommand.Execute(null);
                }
                else if (e.Key == Key.F2)
                {
                    BtnCarregar_Click(sender, e);
                }
                else if (e.Key == Key.F3)
                {
                    BtnPesquisar_Click(sender, e);
                }
                else if (e.Key == Key.F7)
                {
                    context.FinalizarDevolucaoCommand.Execute(null);
                }
                else
                {
                    e.Handled = false;
                }
            }
        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }

        #endregion

        #region Eventos comandos viewmodel

        /// <summary>
        /// Evento executado antes de executar os comandos na classe de viewmodel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            Devolucao_ViewModel context = (Devolucao_ViewModel)sender;
            // Only these four commands prompt. ComandoCancelado becomes true exactly when the user
            // answers No, and this handler leaves it untouched for any other command.
            if (context.ComandoExecutado == context.CancelarEdicaoCommand)
            {
                context.ComandoCancelado = LorlarenBox.Show("Deseja cancelar as ediçoes realizadas?", "Cancelar Edição", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No ? true : false;
            }
            else if (context.ComandoExecutado == context.ExcluirItemCommand)
            {
                context.ComandoCancelado = LorlarenBox.Show("Deseja remover o item selecionado?", "Remover o item", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No ? true : false;
            }
            else if (context.ComandoExecutado == context.CancelarDevolucaoCommand)
            {
                context.ComandoCancelado = LorlarenBox.Show("Deseja cancelar esta devolução (esta operação não pode ser desfeita)?", "Cancelar Devolução", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No ? true : false;
            }
            else if (context.ComandoExecutado == context.FinalizarDevolucaoCommand)
            {
                context.ComandoCancelado = LorlarenBox.Show("Deseja faturar esta devolução? (Este processo não pode ser desfeito)", "Finalizar Devoluçaõ", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No ? true : false;
            }
        }

        /// <summary>
        /// Evento executado depois de executar os comandos na classe de viewmodel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            Devolucao_ViewModel contexto = (Devolucao_ViewModel)sender;

            // A command vetoed in AntesExecutarComando ends here silently. A failed one shows the
            // viewmodel's RespostaComando and stops before any screen update.
            if (contexto.ComandoCancelado)
            {
                return;
            }

            if (!contexto.Sucesso)
            {
                LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            
            if (contexto.ComandoExecutado == contexto.NovaDevolucaoCommand)
            {
                // Screen changes run through the dispatcher at Background priority, below layout
                // and data-binding work. For a new return, focus goes to the client code and the
                // data-entry tab (index 0) is shown.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
                {
                    FuncoesDesktop.SetarFoco(TxtClienteId);
                    TbPrincipal.SelectedIndex = 0;
                }));
            }
            else if (contexto.ComandoExecutado == contexto.AlteraDevolucaoCommand)
            {
                // Editing an existing return gets the same focus and tab as starting a new one.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
                {
                    FuncoesDesktop.SetarFoco(TxtClienteId);
                    TbPrincipal.SelectedIndex = 0;
                }));
            }
            // Ao lançar um item fecha a tela de lançamento e atualiza a grade de itens lançados
            else if (contexto.ComandoExecutado == contexto.LancarItemCommand)
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
                {
                    ChildLancamento.IsOpen = false;
                    // ItemsSource is set to null before Itens is reassigned. This forces the grid
                    // to rebind even when Itens is the same collection instance, because assigning
                    // an equal value to the property raises no change.
                    DtgProdutosLancados.ItemsSource = null;
                    DtgProdutosLancados.ItemsSource = contexto.DevolucaoSelecionada.Itens;
                }));
            }
            // Ao excluir um item atualiza a grade de itens lançados
            else if (contexto.ComandoExecutado == contexto.ExcluirItemCommand)
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
                {
                    DtgProdutosLancados.ItemsSource = null;
                    DtgProdutosLancados.ItemsSource = contexto.DevolucaoSelecionada.Itens;
                }));
            }
            else if (contexto.ComandoExecutado == contexto.SalvarCommand)
            {
                // The success message appears first, and then the items tab (index 1) is selected.
                LorlarenBox.Show("Devolução salva com sucesso", "Devolução", MessageBoxButton.OK, MessageBoxImage.Information);
                
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
                {
                    TbPrincipal.SelectedIndex = 1;
                }));
            }
            else if (contexto.ComandoExecutado == contexto.CarregarDevolucaoCommand)
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
                {
                    DtgProdutosLancados.ItemsSource = null;
                    DtgProdutosLancados.ItemsSource = contexto.DevolucaoSelecionada.Itens;
                    // After a load, the grid is rebound to the loaded return's items and the items
                    // tab is shown.
                    TbPrincipal.SelectedIndex = 1;
                }));
            }
            else if (contexto.ComandoExecutado == contexto.FinalizarDevolucaoCommand)
            {
                // After finalizing, CarregarDevolucaoCommand re-runs with the same Id, so the
                // screen reloads the return in its new state.
                contexto.CarregarDevolucaoCommand.Execute(contexto.DevolucaoSelecionada.Id);
            }
            else if (contexto.ComandoExecutado == contexto.CancelarDevolucaoCommand)
            {
                // Cancelling the return reloads it by Id in the same way as finalizing.
                contexto.CarregarDevolucaoCommand.Execute(contexto.DevolucaoSelecionada.Id);
            }
            else if (contexto.ComandoExecutado == contexto.CancelarEdicaoCommand)
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
                {
                    DtgProdutosLancados.ItemsSource = null;
                    // The null-conditional covers a cancel that leaves no return selected, which
                    // empties the grid. The product code box is cleared as well.
                    DtgProdutosLancados.ItemsSource = contexto.DevolucaoSelecionada?.Itens;
                    TbPrincipal.SelectedIndex = 1;
                    TxtProdutoId.Text = string.Empty;
                }));
            }
        }
        #endregion

        #region TextBox Eventos

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // F3 opens the client or product listing, depending on which box has the key. Both go
            // through BtnCliente_Click, which chooses its branch from the box passed as sender. F4
            // in the product box opens the sold-items picker, and any other key passes on by
            // resetting Handled.
            e.Handled = true;
            if (e.Key == Key.F3)
            {
                if (sender == TxtClienteId)
                {
                    BtnCliente_Click(TxtClienteId, e);
                }
                else if (sender == TxtProdutoId)
                {
                    BtnCliente_Click(TxtProdutoId, e);
                }
            }
            else if (e.Key == Key.F4)
            {
                if (sender == TxtProdutoId)
                {
                    BtnItensVendidos_Click(TxtProdutoId, e);
                }
            }
            else
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// Shared by the client and product boxes, which are told apart by sender. Nothing happens
        /// outside edit mode, or while _PermiteLostFocusCliente is false, which
        /// BtnItensVendidos_Click does while its dialog is open.
        /// </summary>
        private void TxtClienteId_LostFocus(object sender, RoutedEventArgs e)
        {
            var context = (Devolucao_ViewModel)DataContext;

            if (context.NotEditando)
            {
                return;
            }

            if (!_PermiteLostFocusCliente)
            {
                return;
            }

            /*
             Buscar pelo cliente
             */
            if (sender == TxtClienteId)
            {
                Pessoa Cliente = null;

                if (!Funcoes.IsNull(TxtClienteId.Text))
                {
                    using (Conexao cDal = new Conexao())
                    {
                        // The Id lookup runs only for all-digit text, meaning stripping non-digits
                        // changes nothing. For example, '123' loads person 123, while
                        // '123.456.789-09' skips this step.
                        if (Funcoes.OnlyNumber(TxtClienteId.Text, false, false) == TxtClienteId.Text.Trim())
                        {
                            Cliente = new PessoaDal(cDal).Carregar(Funcoes.StrToLongDef(TxtClienteId.Text, 0), CargaBusca.Simples);
                        }

                        // Se nao achou pelo código, tenta buscar pelo CPF / CNPJ
                        var NumeroLimpo = Funcoes.OnlyNumber(TxtClienteId.Text, false, false);
                        if (Cliente == null)
                        {
                            // If no person was found, digit strings of 11 or 14 characters (the
                            // CPF and CNPJ sizes) are searched as a document. '123.456.789-09'
                            // becomes '12345678909' and is looked up that way, so a plain 11-digit
                            // entry is tried first as an Id and then as a document.
                            if (NumeroLimpo.Length == 11 || NumeroLimpo.Length == 14)
                            {
                                Cliente = new PessoaDal(cDal).Carregar(NumeroLimpo, CargaBusca.Simples);
                            }
                        }
                    }

                    if (Cliente != null)
                    {
                        if (!Cliente.IsAtivo)
                        {
                            // An inactive client is rejected with a warning. The return keeps the
                            // client it already had, and the typed text stays in the box.
                            LorlarenBox.Show("O cliente selecionado não está ativo", "Operação não realizada", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                        
                        context.DevolucaoSelecionada.Cliente = Cliente;
                    }
                    else
                    {
                        // An unmatched entry opens the client listing pre-filled with the typed
                        // text, and whatever is chosen there, or nothing, becomes the client.
                        BtnCliente_Click(sender, e);
                    }
                }
                else
                {
                    // Clearing the box removes the client from the return.
                    context.DevolucaoSelecionada.Cliente = null;
                }
            }
            // Buscar Produto
            else if (sender == TxtProdutoId)
            {
                Produto Produto = null;

                if (!Funcoes.IsNull(TxtProdutoId.Text))
                {
                    // Products are searched only for all-digit text, and the connection is opened
                    // only then. Any other text, or a code with no match, falls through to the
                    // product listing.
                    if (Funcoes.OnlyNumber(TxtProdutoId.Text, false, false) == TxtProdutoId.Text.Trim())
                    {
                        using (Conexao pDal = new Conexao())
                        {
                            Produto = new ProdutoDal(pDal).Pesquisar(TxtProdutoId.Text, CargaBusca.Simples);
                        }
                    }

                    if (Produto != null)
                    {
                        context.ProdutoSelecionado = Produto;
                    }
                    else
                    {
                        BtnCliente_Click(TxtProdutoId, e);
                    }
                }
                else
                {
                    // Empty text clears the selected product.
                    context.ProdutoSelecionado = null;
                }
            }
        }
        #endregion

        #region Button eventos
        /// <summary>
        /// Serves both listings, choosing by sender. The client box or button opens the
        /// active-clients listing, and the product box or button opens the product listing, each
        /// pre-filled with the current box text. The chosen record comes back in the dialog's Tag,
        /// and a null Tag clears the current client or product instead of keeping it.
        /// </summary>
        private void BtnCliente_Click(object sender, RoutedEventArgs e)
        {
            var context = (Devolucao_ViewModel)DataContext;

            if (context.NotEditando)
            {
                return;
            }

            if (sender == TxtClienteId || sender == BtnCliente)
            {
                PessoaListagem_Window lst = new PessoaListagem_Window();
                lst.TextoPesquisa = TxtClienteId.Text;
                lst._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Cliente;
                lst.SomenteAtivos = true;
                lst.ShowDialog();

                // Caso selecionou o cliente
                if (lst.Tag != null)
                {
                    var Cliente = lst.Tag as Pessoa;
                    // IsAtivo is checked again even though the listing was asked for active
                    // clients only. An inactive pick leaves the previous client in place.
                    if (!Cliente.IsAtivo)
                    {
                        LorlarenBox.Show("O cliente selecionado não está ativo", "Operação não realizada", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    context.DevolucaoSelecionada.Cliente = Cliente;
                }
                else
                {
                    context.DevolucaoSelecionada.Cliente = null;
                }
            }
            else if (sender == TxtProdutoId || sender == BtnProduto)
            {
                ProdutoListagem_Window lst = new ProdutoListagem_Window();
                lst.TextoPesquisa = TxtProdutoId.Text;
                lst.ShowDialog();

                // Caso selecionou o produto
                if (lst.Tag != null)
                {
                    var Produto = lst.Tag as Produto;
                    context.ProdutoSelecionado = Produto;
                }
                else
                {
                    context.ProdutoSelecionado = null;
                }
            }
        }

        /// <summary>
        /// Abre o lançamento para o produto
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GradeItens_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var context = (Devolucao_ViewModel)DataContext;
            if (context.NotEditando)
            {
                return;
            }

            // Launching a sold item needs edit mode and a selected sold item whose Id is not 0.
            if (context.VendaItemSelecionado == null || context.VendaItemSelecionado.Id == 0)
            {
                LorlarenBox.Show("Selecione um item para continuar", "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            using (Conexao cDal = new Conexao())
            {
                // Both loads share one connection. The item is reloaded in full, then its sale is
                // reloaded in simple form using the company and sale Ids carried by the freshly
                // loaded item, replacing the Venda it arrived with.
                context.VendaItemSelecionado = new VendaItemDal(cDal).Carregar(context.VendaItemSelecionado.Id, CargaBusca.Completa);
                context.VendaItemSelecionado.Venda = new VendaDal(cDal).Carregar(context.VendaItemSelecionado.Venda.IdEmpresa, context.VendaItemSelecionado.Venda.Id, CargaBusca.Simples);
            }

            // Executando o refresh no datasource dos depositos para pegar o mais atualizado possivel
            (this.FindResource("ListaDepositos") as ObjectDataProvider)?.Refresh();

            ChildLancamento.Title = context.VendaItemSelecionado.Produto.Nome;
            // The item being launched is built from the sold item and given a new, empty Deposito,
            // to be chosen in the child window titled with the product name.
            context.ItemLancando = new DevolucaoItem(context.VendaItemSelecionado);
            context.ItemLancando.Deposito = new Core.Model.Deposito();
            ChildLancamento.Visibility = Visibility.Visible;
            ChildLancamento.IsOpen = true;
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var context = (Devolucao_ViewModel)DataContext;
            e.Handled = context.NotEditando;
        }

        /// <summary>
        /// Ao abrir o child window, dá o foco para o cmb de tipo de devolução
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChildLancamento_IsOpenChanged(object sender, RoutedEventArgs e)
        {
            // Focus moves at Background dispatcher priority: to the return-type combo when the
            // window opens, and back to the product code box when it closes.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
            {
                if (ChildLancamento.IsOpen)
                {
                    FuncoesDesktop.SetarFoco(CmbTipoDevolucao);
                }
                else
                {
                    FuncoesDesktop.SetarFoco(TxtProdutoId);
                }
            }));
        }
        #endregion

        #region Botões gerais

        private void BtnCarregar_Click(object sender, RoutedEventArgs e)
        {
            var contexto = DataContext as Devolucao_ViewModel;

            // Ignored while editing, or when no viewmodel is attached.
            if (contexto == null || contexto.Editando)
            {
                return;
            }

            // The input box starts at '0', and the answer is converted with 0 as the default. A
            // result of 0 loads nothing; any other number goes to CarregarDevolucaoCommand, whose
            // outcome is handled in DepoisExecutarComando.
            long iVenda = Funcoes.StrToLongDef(LorlarenInputBox.Show("Informe o número da Devolução", "Carregar Devolução", MessageBoxImage.Information, "0"), 0);
            if (iVenda == 0)
            {
                return;
            }
            
            contexto.CarregarDevolucaoCommand.Execute(iVenda);
        }

        private void BtnPesquisar_Click(object sender, RoutedEventArgs e)
        {
            var contexto = DataContext as Devolucao_ViewModel;

            if (contexto == null || contexto.Editando)
            {
                return;
            }

            DevolucaoListagem_Window vl = new DevolucaoListagem_Window();
            // The listing allows a single selection, and a null Tag means it was closed without
            // choosing a return.
            vl.SelecionarVarias = false;
            vl.ShowDialog();

            if (vl.Tag == null)
            {
                return;
            }

            contexto.CarregarDevolucaoCommand.Execute((vl.Tag as Devolucao).Id);
        }

        /// <summary>
        /// Imprimindo o cupom
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BtnImprimir_Click(object sender, RoutedEventArgs e)
        {
            var contexto = DataContext as Devolucao_ViewModel;
            // Printing is blocked while a background task runs or during editing. It also needs a
            // selected return and an output action other than Nenhuma.
            if (contexto.IsBusy || contexto.Editando)
            {
                return;
            }

            /* Verificando se há alguma devolução selecionada para impressão */
            if (contexto.DevolucaoSelecionada == null)
            {
                LorlarenBox.Show("Nenhuma devolução selecionada para impressão", "Comando não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            AcaoRelatorio acao = FuncoesDesktop.GetAcaoRelatorio();
            if (acao == AcaoRelatorio.Nenhuma)
            {
                return;
            }
            
            // Carregando a devolução na tela, apenas para atualizar todos os campos dela
            try
            {
                // IsBusy is raised inside the task and cleared in finally, so it drops even when
                // the reload throws. The reload replaces DevolucaoSelecionada with one loaded
                // using CargaBusca.Completa.
                await Task.Run(() => {
                    contexto.IsBusy = true;
                    contexto.TextoAguardar = "Aguarde, carregando devolução...";

                    using (Conexao cDal = new Conexao())
                    {
                        contexto.DevolucaoSelecionada = new DevolucaoDal(cDal).Carregar(contexto.DevolucaoSelecionada.IdEmpresa, contexto.DevolucaoSelecionada.Id, CargaBusca.Completa);
                    }
                });
            }
            catch (Exception ex)
            {
                // A failed load is shown as ExecuteSafe shows it, and nothing is printed.
                Funcoes.GravarLog(ex);
                LorlarenBox.Show(ex.Message, "Falha ao executar a operação", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            finally
            {
                contexto.IsBusy = false;
            }

            using (DevolucaoRpt rel = new DevolucaoRpt())
            {
                if (acao == AcaoRelatorio.ExportarPdf)
                {
                    rel.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                    // PDF export needs a target path from the save dialog, and an empty path stops
                    // the print.
                    if (Funcoes.IsNull(rel.PathExportar)) return;
                }
                else if (acao == AcaoRelatorio.EnviarEmail)
                {
                    // E-mail sending writes to a generated PDF path built from 'Devolucao_' plus
                    // the Id, for example Devolucao_42. That file is later attached to the
                    // message.
                    rel.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail($"Devolucao_{contexto.DevolucaoSelecionada.Id}");
                }

                rel.Acao = acao;
                rel.Imprimir(contexto.DevolucaoSelecionada);
                if (rel.Acao == AcaoRelatorio.Visualizar)
                {
                    // Preview opens the prepared report file, rel.PathPrepared, in a new viewer
                    // tab.
                    PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), "Devolução - Impressão", rel.PathPrepared, null);
                }
                else if (acao == AcaoRelatorio.EnviarEmail)
                {
                    Email_Window.AtributosEnvioEmail attr = new Email_Window.AtributosEnvioEmail();
                    attr.Destinatario = contexto.DevolucaoSelecionada.Cliente.Email;
                    // The subject joins the session company's trade name with the Id formatted as
                    // 'N0', which adds the current culture's digit grouping and no decimals. For
                    // example, 12345 becomes 12.345 under Brazilian Portuguese.
                    attr.Assunto = $"[{Business.Sessao.Current.Acesso.Empresa.NomeFantasia}] Devoluçao N. {contexto.DevolucaoSelecionada.Id.ToString("N0")}";
                    attr.Anexos = new List<string>() { rel.PathExportar };

                    PantherTabs.Instancia.AbrirAba(typeof(Email_Window), $"Enviar Email - Devoluçao N. {contexto.DevolucaoSelecionada.Id.ToString("N0")}", attr, null);
                }
            }
        }

        /// <summary>
        /// Abrindo a tela de itens vendidos que estao disponiveis para devolução
        /// Os itens que estiverem na tela, serao adicionados na devolucao lançada
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnItensVendidos_Click(object sender, RoutedEventArgs e)
        {
            var contexto = DataContext as Devolucao_ViewModel;

            if (contexto == null)
            {
                return;
            }

            if (contexto.NotEditando)
            {
                return;
            }

            // A client with an Id above 0 is required. With no client at all, the null-lifted
            // comparison is false and the warning is shown.
            if (!(contexto.DevolucaoSelecionada.Cliente?.Id > 0))
            {
                LorlarenBox.Show("Selecione um cliente para continuar", "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            
            _PermiteLostFocusCliente = false; // nao vamos permitir que mude a seleção de cliente automatica do programa
            VendaItemListagem_Window vil = new VendaItemListagem_Window() { _IsFromDevolucao = true };
            // The client is handed to the sold-items window through PantherTabs.Instancia.LastTag,
            // set before the dialog is shown.
            PantherTabs.Instancia.LastTag = contexto.DevolucaoSelecionada.Cliente;
            vil.ShowDialog();

            /* Disponibilizando os itens vendidos selecionados */
            if (vil.Tag is List<VendaItem> itns)
            {
                // Only a non-empty list replaces VendaItens and clears the selected product. A
                // null Tag or an empty list keeps the previous items.
                if (itns.Count > 0)
                {
                    contexto.VendaItens = itns;
                    contexto.ProdutoSelecionado = null;
                }
            }
            // Once the dialog closes, lookups on client focus loss are enabled again.
            _PermiteLostFocusCliente = true;
        }

        #endregion
    }
}
