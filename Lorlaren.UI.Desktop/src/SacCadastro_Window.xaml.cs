/*
 * Code-behind for a window that registers and handles SAC records around a Sac_ViewModel, which it
 * creates and sets as DataContext when initialized. It subscribes to the view model's before- and
 * after-command events. Before a command, the handler can veto it through ComandoCancelado or copy
 * values that are not bound (lot text, deposit, service form) into the view model. After a
 * command, it reports errors or warnings and refreshes the form. Shortcut keys, buttons and lookup
 * dialogs all route into those commands. Choosing a product refills the lot list and rounds the
 * quantity up to the product's sales multiple. Printing reloads the SAC and hands it to SacRpt for
 * preview, PDF export or email.
 */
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
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para SacCadastro_Window.xaml
    /// </summary>
    public partial class SacCadastro_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        public SacCadastro_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The handlers are attached before InicializarCommand runs, so that first command already
        /// passes through AntesExecutarComando and DepoisExecutarComando. The menu items are given
        /// the same view model explicitly, so their bindings resolve against it.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            Sac_ViewModel sacViewModel = new Sac_ViewModel();
            sacViewModel.AntesExecutarComando += AntesExecutarComando;
            sacViewModel.DepoisExecutarComando += DepoisExecutarComando;
            this.DataContext = sacViewModel;
            sacViewModel.InicializarCommand.Execute(null);

            MenuAlterar.DataContext = DataContext;
            MenuAtender.DataContext = DataContext;
            MenuConcluir.DataContext = DataContext;
            MenuCancelar.DataContext = DataContext;
            MenuExcluir.DataContext = DataContext;
        }

        /// <summary>
        /// Window-level shortcuts. F5 starts a new SAC when not editing and saves when editing. F2
        /// loads a SAC by code, F3 opens the search list, and Escape cancels an edit. While the
        /// view model is busy the key is left unhandled and passes on.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            Sac_ViewModel sacViewModel = (Sac_ViewModel)DataContext;

            if (sacViewModel.IsBusy)
                return;

            // The key is marked handled up front, and only the final else branch gives it back, so
            // any unmatched key or state keeps its normal behaviour.
            e.Handled = true;

            if (sacViewModel.IsNotEditando && e.Key == Key.F5)
            {
                BtnCadastrar_Click(sender, e);
            }
            else if (sacViewModel.IsEditando && e.Key == Key.F5)
            {
                sacViewModel.SalvarCommand.Execute(null);
            }
            else if (sacViewModel.IsNotEditando && e.Key == Key.F2)
            {
                BtnCarregar_Click(sender, e);
            }
            else if (sacViewModel.IsNotEditando && e.Key == Key.F3)
            {
                BtnPesquisar_Click(sender, e);
            }
            else if (sacViewModel.IsEditando && e.Key == Key.Escape)
            {
                sacViewModel.CancelarEdicaoCommand.Execute(null);
            }
            else
            {
                e.Handled = false;
            }
        }

        public void AoFecharUmaAba(object sender, EventArgs e) { }

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        /// <summary>
        /// Runs just before the view model executes a command and branches on ComandoExecutado.
        /// Setting ComandoCancelado to true stops the command, and DepoisExecutarComando then
        /// returns silently. Controls are touched through Application.Current.Dispatcher.Invoke, so
        /// these steps run on the UI thread.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            Sac_ViewModel contexto = (Sac_ViewModel)sender;

            if (contexto.ComandoExecutado == contexto.SalvarCommand)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    // The lot is not taken from a binding; the combo box text is copied into the
                    // SAC right before saving.
                    contexto.SacSelecionado.Lote = CmbLote.Text;
                }));
            }
            else if (contexto.ComandoExecutado == contexto.IniciarEdicaoCommand)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    FuncoesDesktop.SetarFoco(TxtClienteId);
                }));
            }
            else if (contexto.ComandoExecutado == contexto.AtenderCommand)
            {
                // Attending with no SAC selected is vetoed without asking the user.
                if (contexto.SacSelecionado == null)
                {
                    contexto.ComandoCancelado = true;
                    return;
                }
                else
                {
                    // Answering No vetoes the command; Yes leaves ComandoCancelado false.
                    contexto.ComandoCancelado = (LorlarenBox.Show("Deseja atender este SAC?", "Atender SAC", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No);

                    // An exchange (SacTipo.Troca) also needs a deposit. Closing the deposit list
                    // without choosing (Tag null) vetoes the command, and a chosen deposit is
                    // passed to the command through contexto.Tag.
                    if (!contexto.ComandoCancelado && contexto.SacSelecionado.Tipo == SacTipo.Troca)
                    {
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                        {
                            DepositoListagem_Window depositosWindow = new DepositoListagem_Window();
                            depositosWindow.ShowDialog();

                            if (depositosWindow.Tag == null)
                            {
                                contexto.ComandoCancelado = true;
                            }
                            else
                            {
                                contexto.Tag = depositosWindow.Tag;
                            }
                        }));
                    }
                }
            }
            else if (contexto.ComandoExecutado == contexto.ConcluirCommand)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    // The service form chosen in the finalization child window reaches
                    // ConcluirCommand through contexto.Tag.
                    contexto.Tag = CmbFormaAtendimento.SelectedItem;
                }));
            }
            else if (contexto.ComandoExecutado == contexto.CancelarCommand)
            {
                if (contexto.SacSelecionado == null)
                {
                    contexto.ComandoCancelado = true;
                    return;
                }
                else
                {
                    contexto.ComandoCancelado = (LorlarenBox.Show("Deseja cancelar este SAC?", "Cancelar SAC", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No);
                }
            }
            else if (contexto.ComandoExecutado == contexto.ExcluirCommand)
            {
                // Deleting also requires a stored SAC: Id 0 is vetoed the same way as no
                // selection.
                if (contexto.SacSelecionado == null || contexto.SacSelecionado.Id == 0)
                {
                    contexto.ComandoCancelado = true;
                    return;
                }
                else
                {
                    contexto.ComandoCancelado = (LorlarenBox.Show("Deseja excluir este SAC?", "Excluir SAC", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No);
                }
            }
        }

        /// <summary>
        /// Runs after a command. A vetoed command shows nothing. A failure shows RespostaComando.
        /// On success, any AvisosComando text is shown first, and then the form is refreshed
        /// according to which command ran.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            Sac_ViewModel contexto = (Sac_ViewModel)sender;

            if (contexto.ComandoCancelado)
            {
                return;
            }

            if (!contexto.Sucesso)
            {
                LorlarenBox.Show(contexto.RespostaComando, "Ação não executada", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                if (!Funcoes.IsNull(contexto.AvisosComando))
                {
                    LorlarenBox.Show(contexto.AvisosComando, "Avisos", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                if (contexto.ComandoExecutado == contexto.IniciarEdicaoCommand)
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        // Starting an edit empties the lot list; it is filled again once a product
                        // is chosen.
                        CmbLote.Items.Clear();
                    }));
                }
                else if (new object[] { contexto.SalvarCommand, contexto.AtenderCommand, contexto.ConcluirCommand, contexto.CancelarCommand }.Contains(contexto.ComandoExecutado))
                {
                    if (contexto.ComandoExecutado == contexto.ConcluirCommand)
                    {
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                        {
                            // Concluding succeeded, so the finalization child window opened by
                            // MenuConcluir_Click is hidden and closed.
                            ChildFinalizacao.Visibility = Visibility.Collapsed;
                            ChildFinalizacao.IsOpen = false;
                        }));
                    }

                    // Reloading by Id makes the form show the SAC as stored after the change. This
                    // needs SacSelecionado to still be set.
                    contexto.CarregarSacCommand.Execute(contexto.SacSelecionado.Id);
                }
                else if (contexto.ComandoExecutado == contexto.ExcluirCommand)
                {
                    LorlarenBox.Show("SAC excluído com sucesso", "Excluir SAC", MessageBoxButton.OK, MessageBoxImage.Information);
                    // After a delete the form is reset through InicializarCommand, because the
                    // loaded SAC no longer exists.
                    contexto.InicializarCommand.Execute(null);
                }
                else if (contexto.ComandoExecutado == contexto.CarregarSacCommand)
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        // The lot list is rebuilt for the loaded product, and the stored lot is
                        // then written back as the combo text. ListarLotes applies its own busy
                        // and editing guard.
                        ListarLotes(contexto.SacSelecionado.Produto);

                        if (Funcoes.IsNotNull(contexto.SacSelecionado.Lote))
                            CmbLote.Text = contexto.SacSelecionado.Lote;
                    }));
                }
            }
        }

        /// <summary>
        /// Pressing F3 in a lookup text box opens the matching lookup dialog through Button_Click,
        /// with the box as sender.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            _ = (Sac_ViewModel)DataContext;

            e.Handled = true;

            if (e.Key == Key.F3)
            {
                Button_Click(sender, e);
            }
            else
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// Opens the client or product lookup, chosen by comparing the sender with the text box and
        /// button of each pair. It works only while editing and not busy. The dialog is prefilled
        /// with the typed text, and its Tag carries the chosen record.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Sac_ViewModel contexto = (Sac_ViewModel)DataContext;

            if (contexto.IsBusy || contexto.IsNotEditando)
                return;

            if (new object[] { TxtClienteId, BtnCliente }.Contains(sender))
            {
                PessoaListagem_Window pessoaListagem_Window = new PessoaListagem_Window();
                pessoaListagem_Window.TextoPesquisa = TxtClienteId.Text;
                pessoaListagem_Window._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Cliente;
                pessoaListagem_Window.ShowDialog();

                // Closing the client dialog without a choice keeps the current client.
                if (pessoaListagem_Window.Tag != null)
                {
                    contexto.SacSelecionado.Cliente = (Pessoa)pessoaListagem_Window.Tag;
                }
            }
            else if (new object[] { TxtProdutoId, BtnProduto }.Contains(sender))
            {
                ProdutoListagem_Window produtoListagem_Window = new ProdutoListagem_Window();
                produtoListagem_Window.TextoPesquisa = TxtProdutoId.Text;
                produtoListagem_Window.ShowDialog();

                if (produtoListagem_Window.Tag != null)
                {
                    // A chosen product also refills the lot list, which in turn rounds the
                    // quantity.
                    Produto produto = (Produto)produtoListagem_Window.Tag;
                    contexto.SacSelecionado.Produto = produto;
                    ListarLotes(produto);
                }
                else
                {
                    // Unlike the client case, closing the product dialog without a choice clears
                    // the product.
                    contexto.SacSelecionado.Produto = null;
                }
            }
        }

        /// <summary>
        /// Resolves a typed id when a lookup box loses focus. The database is queried only when the
        /// text is digits alone, apart from surrounding spaces. Any other text, or a lookup that
        /// finds nothing, falls back to the lookup dialog.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            Sac_ViewModel contexto = (Sac_ViewModel)DataContext;

            if (contexto.IsBusy || contexto.IsNotEditando)
                return;

            if (sender == TxtProdutoId)
            {
                Produto produto = null;

                // Empty text leaves SacSelecionado.Produto as it is, but ListarLotes(null) below
                // still clears the lot list.
                if (Funcoes.IsNotNull(TxtProdutoId.Text))
                {
                    if (Funcoes.OnlyNumber(TxtProdutoId.Text) == TxtProdutoId.Text.Trim())
                    {
                        using (var conectar = new Conexao())
                        {
                            produto = new ProdutoDal(conectar).Pesquisar(TxtProdutoId.Text);
                        }
                    }

                    if (produto == null)
                    {
                        // The dialog path returns here, because Button_Click refreshes the lots
                        // itself when a product is picked.
                        Button_Click(sender, e);
                        return;
                    }
                    else
                    {
                        contexto.SacSelecionado.Produto = produto;
                    }
                }

                ListarLotes(produto);
            }
            else if (sender == TxtClienteId)
            {
                Pessoa cliente = null;

                if (Funcoes.IsNotNull(TxtClienteId.Text))
                {
                    if (Funcoes.OnlyNumber(TxtClienteId.Text) == TxtClienteId.Text.Trim())
                    {
                        using (var conectar = new Conexao())
                        {
                            PessoaDal dal = new PessoaDal(conectar);

                            // The digits are first tried as a client id. If nothing is found and
                            // there are exactly 11 or 14 digits (CPF or CNPJ length), they are
                            // then tried as a document number. Example: "12345678901" misses as an
                            // id, has 11 digits, and goes to Carregar(string).
                            cliente = dal.Carregar(Funcoes.StrToLongDef(TxtClienteId.Text), default(CargaBusca));

                            string tmpCpfCnpf = Funcoes.OnlyNumber(TxtClienteId.Text);

                            if (cliente == null && (tmpCpfCnpf.Length == 11 || tmpCpfCnpf.Length == 14))
                            {
                                cliente = dal.Carregar(tmpCpfCnpf);
                            }
                        }
                    }

                    if (cliente == null)
                    {
                        Button_Click(sender, e);
                        return;
                    }
                    else
                    {
                        contexto.SacSelecionado.Cliente = cliente;
                    }
                }
            }
        }

        /// <summary>
        /// Refills CmbLote for the given product, but only while editing and not busy. Lot-tracked
        /// products get their distinct lot names from stock in ascending order, and the first one
        /// is selected. A null product only clears the list. Any other product ends by re-running
        /// the quantity rounding.
        /// </summary>
        private void ListarLotes(Produto produto)
        {
            Sac_ViewModel contexto = (Sac_ViewModel)DataContext;

            if (contexto.IsBusy || contexto.IsNotEditando)
                return;

            CmbLote.Items.Clear();

            if (produto == null)
                return;

            if (produto.PossuiLote)
            {
                using (var conectar = new Conexao())
                {
                    foreach (string lote in new EstoqueDal(conectar).ListarLotes(produto, null).Select(l => l.Lote).Distinct().OrderBy(x => x))
                    {
                        CmbLote.Items.Add(lote);
                    }
                }

                if (CmbLote.Items.Count > 0)
                    CmbLote.SelectedIndex = 0;
            }

            // Reuses the quantity handler directly, with this window as sender, so a product
            // change also re-checks the quantity.
            TxtQuantidade_LostFocus(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Rounds the quantity up to the next multiple of Produto.MultiploVenda. Example: multiple
        /// 6 and quantity 10 gives 10 % 6 = 4, so multiplos = (long)(10 / 6) + 1 = 2 and the
        /// quantity becomes 12. A quantity that is already a multiple is left unchanged.
        /// </summary>
        private void TxtQuantidade_LostFocus(object sender, RoutedEventArgs e)
        {
            Sac_ViewModel contexto = (Sac_ViewModel)DataContext;

            // The rounding is skipped when there is no product or the product has Id 0.
            if (contexto.SacSelecionado?.Produto == null || contexto.SacSelecionado?.Produto?.Id == 0)
                return;

            if (contexto.SacSelecionado.Quantidade % contexto.SacSelecionado.Produto.MultiploVenda != 0)
            {
                long multiplos = (long)(contexto.SacSelecionado.Quantidade / contexto.SacSelecionado.Produto.MultiploVenda) + 1;

                contexto.SacSelecionado.Quantidade = contexto.SacSelecionado.Produto.MultiploVenda * multiplos;
            }
        }

        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            Sac_ViewModel contexto = (Sac_ViewModel)DataContext;

            if (contexto.IsEditando || contexto.IsBusy)
                return;

            // The selection is cleared first, so the edit begins without the previously loaded
            // SAC.
            contexto.SacSelecionado = null;
            contexto.IniciarEdicaoCommand.Execute(null);
        }

        private void BtnCarregar_Click(object sender, RoutedEventArgs e)
        {
            Sac_ViewModel contexto = (Sac_ViewModel)DataContext;

            if (contexto.IsBusy || contexto.IsEditando)
                return;

            // The input box is prefilled with "0". Any entry that StrToLongDef turns into 0,
            // including text that is not a number, loads nothing.
            string inputCodigo = LorlarenInputBox.Show("Informe o código/id do SAC", "Carregar SAC", MessageBoxImage.Asterisk, "0");
            long codigo = Funcoes.StrToLongDef(inputCodigo, 0);

            if (codigo == 0)
                return;

            contexto.CarregarSacCommand.Execute(codigo);
        }

        /// <summary>
        /// Opens the SAC list as a dialog and loads the chosen Sac by its Id. Closing the list
        /// without a choice does nothing.
        /// </summary>
        private void BtnPesquisar_Click(object sender, RoutedEventArgs e)
        {
            Sac_ViewModel contexto = DataContext as Sac_ViewModel;

            SacListagem_Window sacListagemWindow = new SacListagem_Window();
            sacListagemWindow.ShowDialog();

            if (sacListagemWindow.Tag != null)
            {
                contexto.CarregarSacCommand.Execute((sacListagemWindow.Tag as Sac).Id);
            }
        }

        /// <summary>
        /// Prints the selected SAC, which must be stored (Id other than 0).
        /// FuncoesDesktop.GetAcaoRelatorio chooses between preview, PDF export and email, and
        /// Nenhuma aborts.
        /// </summary>
        private void BtnImprimir_Click(object sender, RoutedEventArgs e)
        {
            Sac_ViewModel contexto = DataContext as Sac_ViewModel;

            if (contexto.IsBusy)
                return;

            if (contexto.SacSelecionado == null || contexto.SacSelecionado.Id == 0)
            {
                LorlarenBox.Show("Nenhum SAC selecionado para impressão", "Comando não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The SAC is reloaded before printing, and AguardarRespostaCommand is called before
            // the report reads SacSelecionado.
            contexto.CarregarSacCommand.Execute(contexto.SacSelecionado.Id);
            contexto.AguardarRespostaCommand();

            AcaoRelatorio acaoRelatorio = FuncoesDesktop.GetAcaoRelatorio();

            if (acaoRelatorio == AcaoRelatorio.Nenhuma)
                return;

            using (SacRpt report = new SacRpt())
            {
                if (acaoRelatorio == AcaoRelatorio.ExportarPdf)
                {
                    // A PDF export asks for a target file and stops when no path is returned.
                    report.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                    if (Funcoes.IsNull(report.PathExportar)) return;
                }
                else if (acaoRelatorio == AcaoRelatorio.EnviarEmail)
                {
                    // An email gets a generated PDF path named from the Id with N0 grouping, so
                    // the digit separators follow the current culture.
                    report.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail($"SAC_{contexto.SacSelecionado.Id:N0}");
                }

                report.Acao = acaoRelatorio;
                report.Imprimir(contexto.SacSelecionado);

                if (report.Acao == AcaoRelatorio.Visualizar)
                {
                    // A preview opens the prepared report in a new viewer tab.
                    PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), "SAC - Impressão", report.PathPrepared);
                }
                else if (acaoRelatorio == AcaoRelatorio.EnviarEmail)
                {
                    // An email opens an Email_Window tab with the exported PDF attached and an
                    // empty recipient. The subject carries the company's trade name and the SAC
                    // number.
                    Email_Window.AtributosEnvioEmail emailEnvio = new Email_Window.AtributosEnvioEmail();
                    emailEnvio.Destinatario = string.Empty;
                    emailEnvio.Assunto = string.Format("[{0}]  N. {1:N0}", Business.Sessao.Current.Acesso.Empresa.NomeFantasia, contexto.SacSelecionado.Id);
                    emailEnvio.Anexos = new List<string>() { report.PathExportar };

                    PantherTabs.Instancia.AbrirAba(typeof(Email_Window), $"Enviar Email - SAC N. {contexto.SacSelecionado.Id:N0}", emailEnvio);
                }
            }
        }

        private void BtnOutrasOperacaoes_Click(object sender, RoutedEventArgs e)
        {
            // The extra operations live in the button's context menu, which is opened here on a
            // normal click.
            BtnOutrasOperacaoes.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Conclusion is not executed here. After checking PermiteConcluir and asking for
        /// confirmation, this shows the ChildFinalizacao child window, and DepoisExecutarComando
        /// hides it once ConcluirCommand succeeds.
        /// </summary>
        private void MenuConcluir_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext as Sac_ViewModel).PermiteConcluir)
                return;

            if (LorlarenBox.Show("Deseja concluir este SAC?", "Concluir SAC", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                return;

            ChildFinalizacao.Visibility = Visibility.Visible;
            ChildFinalizacao.IsOpen = true;
        }
    }
}
