/*
 * Code-behind for the stock-transfer editing window, connecting keyboard shortcuts, lookup dialogs
 * and report output to EstoqueTransferencia_ViewModel. On initialization it creates the view model
 * and subscribes to its before and after command events. The before handler can veto a command or
 * ask for confirmation. The after handler shows errors or warnings, moves focus, rebuilds the lot
 * list or reloads the transfer. Choosing a product, by typed id or through the listing dialog,
 * runs ListarLotes. That fills CmbLote, sets the unit value and then calls TxtQuantidade_LostFocus
 * to round the quantity and refresh the displayed total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using MahApps.Metro.Controls;
using Lorlaren.Business;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using Lorlaren.Tools;
using LorlarenMessageBox;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class EstoqueTransferenciaCadastro_Window : MetroWindow, IPantherWindow
    {
        public EstoqueTransferenciaCadastro_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The command hooks are subscribed before DataContext is assigned. The menu items are
        /// given the same view model explicitly, so their bindings resolve against it and not
        /// against whatever DataContext they would otherwise have.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            EstoqueTransferencia_ViewModel viewModel = new EstoqueTransferencia_ViewModel();
            viewModel.AntesExecutarComando += AntesExecutarComando;
            viewModel.DepoisExecutarComando += DepoisExecutarComando;
            DataContext = viewModel;

            MenuAlterar.DataContext = DataContext;
            MenuConfirmar.DataContext = DataContext;
            MenuCancelar.DataContext = DataContext;
            MenuNotaFiscal.DataContext = DataContext;
        }

        /// <summary>
        /// F5 depends on state: it starts a new transfer when not editing and saves when editing.
        /// F2 (load by id) and F3 (search) work only outside editing, and Escape cancels an edit.
        /// While the view model is busy, no key is intercepted.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            EstoqueTransferencia_ViewModel viewModel = (EstoqueTransferencia_ViewModel)DataContext;

            if (viewModel.IsBusy)
                return;

            // The event is marked handled up front and released at the end, so only keys that
            // matched a shortcut are swallowed.
            e.Handled = true;
            if (viewModel.IsNotEditando && e.Key == Key.F5)
            {
                BtnCadastrar_Click(sender, e);
                return;
            }
            else if (viewModel.IsEditando && e.Key == Key.F5)
            {
                viewModel.SalvarCommand.Execute(null);
                return;
            }
            else if (viewModel.IsNotEditando && e.Key == Key.F2)
            {
                BtnCarregar_Click(sender, e);
                return;
            }
            else if (viewModel.IsNotEditando && e.Key == Key.F3)
            {
                BtnPesquisar_Click(sender, e);
                return;
            }
            else if (viewModel.IsEditando && e.Key == Key.Escape)
            {
                viewModel.CancelarEdicaoCommand.Execute(null);
                return;
            }

            e.Handled = false;
        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        /// <summary>
        /// Runs before a view-model command. Setting ComandoCancelado to true makes
        /// DepoisExecutarComando return without any feedback. Item and transfer commands are vetoed
        /// when nothing is selected, and destructive ones ask for a Yes/No confirmation first.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            EstoqueTransferencia_ViewModel viewModel = (EstoqueTransferencia_ViewModel)sender;
            if (viewModel.ComandoExecutado == viewModel.SalvarItemCommand)
            {
                // Dispatcher.Invoke is synchronous, so the lot text is copied into the item before
                // this handler returns and the save continues.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    viewModel.TransferenciaItemAlterando.Lote = CmbLote.Text;
                }));
                return;
            }
            else if (viewModel.ComandoExecutado == viewModel.AlterarItemCommand)
            {
                if (viewModel.TransferenciaItemSelecionado == null)
                {
                    viewModel.ComandoCancelado = true;
                    return;
                }
            }
            else if (viewModel.ComandoExecutado == viewModel.ExcluirItemCommand)
            {
                if (viewModel.TransferenciaItemSelecionado == null)
                {
                    viewModel.ComandoCancelado = true;
                    return;
                }

                // The command is cancelled only when the user explicitly answers No.
                viewModel.ComandoCancelado = LorlarenBox.Show("Deseja remover o item selecionado?", "Remover item", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;
            }
            else if (viewModel.ComandoExecutado == viewModel.FinalizarCommand)
            {
                if (viewModel.TransferenciaSelecionada == null)
                {
                    viewModel.ComandoCancelado = true;
                    return;
                }

                viewModel.ComandoCancelado = LorlarenBox.Show("Deseja finalizar esta transferencia?", "Finalizar Transferência", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;
            }
            else if (viewModel.ComandoExecutado == viewModel.CancelarCommand)
            {
                if (viewModel.TransferenciaSelecionada == null)
                {
                    viewModel.ComandoCancelado = true;
                    return;
                }

                viewModel.ComandoCancelado = LorlarenBox.Show("Deseja cancelar esta transferencia?", "Cancelar Transferência", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;
            }
        }

        /// <summary>
        /// Checks are ordered: a cancelled command shows nothing, and a failed one shows
        /// RespostaComando and stops. On success, any AvisosComando are shown before the
        /// per-command UI follow-up below.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            EstoqueTransferencia_ViewModel viewModel = (EstoqueTransferencia_ViewModel)sender;
            if (viewModel.ComandoCancelado)
                return;
            else if (!viewModel.Sucesso)
            {
                LorlarenBox.Show(viewModel.RespostaComando, "Ação não executada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (!Funcoes.IsNull(viewModel.AvisosComando))
                LorlarenBox.Show(viewModel.AvisosComando, "Avisos", MessageBoxButton.OK, MessageBoxImage.Exclamation);

            if (viewModel.ComandoExecutado == viewModel.IniciarEdicaoCommand)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    FuncoesDesktop.SetarFoco(CmbDepositoOrigem);
                }));
            }
            else if (viewModel.ComandoExecutado == viewModel.AlterarItemCommand)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    // The lot list is rebuilt for the item's product, and ListarLotes would select
                    // the first lot. The item's own stored lot is then reselected when it has one.
                    ListarLotes(viewModel.TransferenciaItemAlterando.Produto);

                    if (Funcoes.IsNotNull(viewModel.TransferenciaItemAlterando.Lote))
                        CmbLote.SelectedItem = viewModel.TransferenciaItemAlterando.Lote;
                }));
            }
            else if (viewModel.ComandoExecutado == viewModel.SalvarItemCommand)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    // After an item is saved, the item inputs are reset and focus returns to the
                    // product field, ready for the next item.
                    CmbLote.Items.Clear();
                    TxtTotalItem.Value = 0;
                    FuncoesDesktop.SetarFoco(TxtProdutoId);
                }));
            }
            else if (new object[] { viewModel.SalvarCommand, viewModel.FinalizarCommand, viewModel.CancelarCommand }.Contains(viewModel.ComandoExecutado))
            {
                // After saving, finalizing or cancelling, the transfer is reloaded by Id so the
                // window shows its persisted state. TransferenciaSelecionada must be non-null
                // here.
                viewModel.CarregarTransferenciaCommand.Execute(viewModel.TransferenciaSelecionada.Id);
            }
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            EstoqueTransferencia_ViewModel viewModel = (EstoqueTransferencia_ViewModel)DataContext;
            if (viewModel.IsNotEditando || viewModel.IsBusy)
            {
                return;
            }
        }

        #region Paramentros

        /// <summary>
        /// Within the editable fields, F3 opens the lookup for the field that raised the event.
        /// Delete in TxtMotorista clears the Motorista.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            EstoqueTransferencia_ViewModel viewModel = (EstoqueTransferencia_ViewModel)DataContext;
            if (viewModel.IsBusy || viewModel.IsNotEditando)
                return;

            if (e.Key == Key.F3)
            {
                Button_Click(sender, e);
                return;
            }
            else if (e.Key == Key.Delete && sender == TxtMotorista)
                viewModel.TransferenciaSelecionada.Motorista = null;
        }

        /// <summary>
        /// The sender picks which lookup opens, and a text box and its button share the same one.
        /// Listing windows return their selection through Tag, and a null Tag means they closed
        /// without a choice. A closed product lookup clears the item's product, while Motorista and
        /// Destino are left unchanged.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            EstoqueTransferencia_ViewModel viewModel = (EstoqueTransferencia_ViewModel)DataContext;
            if (viewModel.IsBusy || viewModel.IsNotEditando)
                return;

            if (new object[] { TxtMotorista, BtnMotorista }.Contains(sender))
            {
                PessoaListagem_Window window = new PessoaListagem_Window();
                window.ShowDialog();
                if (window.Tag != null)
                {
                    viewModel.TransferenciaSelecionada.Motorista = (Pessoa)window.Tag;
                    return;
                }
            }
            else if (new object[] { TxtDestino, BtnDestino }.Contains(sender))
            {
                DepositoListagem_Window window = new DepositoListagem_Window();
                window.ShowDialog();
                if (window.Tag != null)
                {
                    viewModel.TransferenciaSelecionada.Destino = (Deposito)window.Tag;
                    return;
                }
            }
            else if (new object[] { TxtProdutoId, BtnProduto }.Contains(sender))
            {
                ProdutoListagem_Window window = new ProdutoListagem_Window();
                // The typed text pre-fills the search, and only products flagged as having stock
                // are listed.
                window.TextoPesquisa = TxtProdutoId.Text;
                window.SomenteComEstoque = true;
                window.ShowDialog();
                if (window.Tag != null)
                {
                    Produto produto = (Produto)window.Tag;
                    viewModel.TransferenciaItemAlterando.Produto = produto;
                    ListarLotes(produto);
                    return;
                }
                else
                    viewModel.TransferenciaItemAlterando.Produto = null;
            }
        }

        /// <summary>
        /// The database lookup runs only when Funcoes.OnlyNumber of the text equals the trimmed
        /// text. Otherwise getProduto stays null and the listing dialog opens with the typed text
        /// as its search. When the field is empty, ListarLotes(null) just clears the lot list and
        /// leaves the item's product as it was.
        /// </summary>
        private void TxtProdutoId_LostFocus(object sender, RoutedEventArgs e)
        {
            EstoqueTransferencia_ViewModel viewModel = (EstoqueTransferencia_ViewModel)DataContext;
            if (viewModel.IsBusy || viewModel.IsNotEditando)
                return;

            Produto getProduto = null;
            if (Funcoes.IsNotNull(TxtProdutoId.Text))
            {
                if (Funcoes.OnlyNumber(TxtProdutoId.Text) == TxtProdutoId.Text.Trim())
                {
                    using (Conexao conexao = new Conexao())
                    {
                        getProduto = new ProdutoDal(conexao).Pesquisar(TxtProdutoId.Text);
                    }
                }

                // The id was not numeric or matched no product, so the user chooses one in the
                // dialog. Button_Click itself calls ListarLotes.
                if (getProduto == null)
                {
                    Button_Click(sender, e);
                    return;
                }

                viewModel.TransferenciaItemAlterando.Produto = getProduto;
            }

            ListarLotes(getProduto);
        }

        /// <summary>
        /// Clears CmbLote and, for products with PossuiLote, lists the lots at the transfer's
        /// Origem with a positive Saldo, ordered by lot, selecting the first. For any non-null
        /// product, the unit value is then set to CustoFinal minus ProdutoBll.CalcularCustoSemNota.
        /// The quantity rule and total are reapplied afterwards.
        /// </summary>
        private void ListarLotes(Produto produto)
        {
            EstoqueTransferencia_ViewModel viewModel = (EstoqueTransferencia_ViewModel)DataContext;
            if (viewModel.IsBusy || viewModel.IsNotEditando)
                return;

            CmbLote.Items.Clear();
            if (produto == null)
                return;
            else if (produto.PossuiLote)
            {
                using (Conexao conexao = new Conexao())
                {
                    List<Estoque> listaLotes = new EstoqueDal(conexao).ListarLotes(produto, viewModel.TransferenciaSelecionada.Origem).Where(x => x.Saldo > 0m).OrderBy(x => x.Lote).ToList();
                    foreach (Estoque estoque in listaLotes)
                    {
                        CmbLote.Items.Add(estoque.Lote);
                    }
                }

                if (CmbLote.Items.Count > 0)
                    CmbLote.SelectedIndex = 0;
            }

            viewModel.TransferenciaItemAlterando.ValorUnitario = produto.CustoFinal - ProdutoBll.CalcularCustoSemNota(produto);

            // Reuses the quantity handler so that rounding and TxtTotalItem reflect the newly
            // chosen product.
            TxtQuantidade_LostFocus(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Rounds the quantity up to the next multiple of MultiploVenda. For example, with
        /// MultiploVenda 6 and Quantidade 14: 14 % 6 = 2, then (long)(14 / 6) + 1 = 3, so the
        /// quantity becomes 18. Exact multiples, including 0, are kept.
        /// </summary>
        private void TxtQuantidade_LostFocus(object sender, RoutedEventArgs e)
        {
            EstoqueTransferencia_ViewModel viewModel = (EstoqueTransferencia_ViewModel)DataContext;
            if (viewModel.TransferenciaItemAlterando?.Produto == null || viewModel.TransferenciaItemAlterando?.Produto?.Id == 0)
                return;

            if ((viewModel.TransferenciaItemAlterando.Quantidade % viewModel.TransferenciaItemAlterando.Produto.MultiploVenda) != 0)
            {
                long arredondamento = ((long)(viewModel.TransferenciaItemAlterando.Quantidade / viewModel.TransferenciaItemAlterando.Produto.MultiploVenda) + 1);
                viewModel.TransferenciaItemAlterando.Quantidade = arredondamento * viewModel.TransferenciaItemAlterando.Produto.MultiploVenda;
            }

            // The item total is pushed into the numeric control as a double.
            TxtTotalItem.Value = (double)viewModel.TransferenciaItemAlterando.Total;
        }
        #endregion

        #region Operações
        /// <summary>
        /// The selected transfer, selected item and item being edited are cleared so that
        /// IniciarEdicaoCommand starts from an empty transfer. Focus moves to CmbDepositoOrigem
        /// afterwards in DepoisExecutarComando.
        /// </summary>
        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            EstoqueTransferencia_ViewModel viewModel = (EstoqueTransferencia_ViewModel)DataContext;
            if (viewModel.IsEditando || viewModel.IsBusy)
                return;

            viewModel.TransferenciaSelecionada = null;
            viewModel.TransferenciaItemSelecionado = null;
            viewModel.TransferenciaItemAlterando = null;
            viewModel.IniciarEdicaoCommand.Execute(null);
        }

        private void BtnCarregar_Click(object sender, RoutedEventArgs e)
        {
            EstoqueTransferencia_ViewModel viewModel = DataContext as EstoqueTransferencia_ViewModel;
            if (viewModel.IsBusy || viewModel.IsEditando)
                return;

            // The input box defaults to "0", and any text that StrToLongDef turns into 0 aborts
            // the load below.
            long codigo = LorlarenInputBox.Show("Informe o código/id da transferência", "Carregar Transferência", MessageBoxImage.Information, "0").StrToLongDef(0);
            if (codigo == 0)
                return;
            viewModel.CarregarTransferenciaCommand.Execute(codigo);
        }

        /// <summary>
        /// The listing dialog returns the chosen EstoqueTransferencia through Tag, and it is loaded
        /// by its Id.
        /// </summary>
        private void BtnPesquisar_Click(object sender, RoutedEventArgs e)
        {
            EstoqueTransferencia_ViewModel viewModel = DataContext as EstoqueTransferencia_ViewModel;
            EstoqueTransferenciaListagem_Window window = new EstoqueTransferenciaListagem_Window();
            window.ShowDialog();
            if (window.Tag != null)
                viewModel.CarregarTransferenciaCommand.Execute((window.Tag as EstoqueTransferencia).Id);
        }

        /// <summary>
        /// The transfer is reloaded, and AguardarRespostaCommand runs before the output action is
        /// asked, so the report uses the persisted data. An unsaved transfer (Id 0) cannot be
        /// printed.
        /// </summary>
        private void BtnImprimir_Click(object sender, RoutedEventArgs e)
        {
            EstoqueTransferencia_ViewModel viewModel = DataContext as EstoqueTransferencia_ViewModel;
            if (viewModel.IsBusy)
                return;
            else if (viewModel.TransferenciaSelecionada == null || viewModel.TransferenciaSelecionada.Id == 0)
            {
                LorlarenBox.Show("Nenhuma transferência selecionada para impressão", "Comando não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            viewModel.CarregarTransferenciaCommand.Execute(viewModel.TransferenciaSelecionada.Id);
            viewModel.AguardarRespostaCommand();

            AcaoRelatorio acaoRelatorio = FuncoesDesktop.GetAcaoRelatorio();
            if (acaoRelatorio == AcaoRelatorio.Cancelar)
                return;

            using (EstoqueTransferenciaRpt rpt = new EstoqueTransferenciaRpt())
            {
                if (acaoRelatorio == AcaoRelatorio.ExportarPdf)
                    rpt.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                else if (acaoRelatorio == AcaoRelatorio.EnviarEmail)
                    rpt.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail(String.Format("Transferencia_{0:N0}", viewModel.TransferenciaSelecionada.Id));
                // Only PDF export aborts on an empty path, which happens when no file was chosen
                // in the save dialog.
                if (acaoRelatorio == AcaoRelatorio.ExportarPdf && Funcoes.IsNull(rpt.PathExportar)) return;

                rpt.Acao = acaoRelatorio;
                rpt.Imprimir(viewModel.TransferenciaSelecionada);

                // Preview opens the prepared report in a tab. E-mail opens an e-mail tab with an
                // empty recipient, a subject built from the company's NomeFantasia and the
                // transfer Id, and the exported PDF as the only attachment.
                if (rpt.Acao == AcaoRelatorio.Visualizar)
                    PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), "Transfererência- Impressão", rpt.PathPrepared);
                else if (acaoRelatorio == AcaoRelatorio.EnviarEmail)
                {
                    Email_Window.AtributosEnvioEmail atributosEmail = new Email_Window.AtributosEnvioEmail();
                    atributosEmail.Destinatario = String.Empty;
                    atributosEmail.Assunto = String.Format("[{0}]  N. {1:N0}", Sessao.Current.Acesso.Empresa.NomeFantasia, viewModel.TransferenciaSelecionada.Id);
                    atributosEmail.Anexos = new List<string>() { rpt.PathExportar };

                    PantherTabs.Instancia.AbrirAba(typeof(Email_Window), String.Format("Enviar Email - Transfererência N. {0:N0}", viewModel.TransferenciaSelecionada.Id), atributosEmail);
                }
            }
        }

        private void BtnOutrasOperacaoes_Click(object sender, RoutedEventArgs e)
        {
            // Opening the button's context menu gives access to the menu items that share the view
            // model.
            BtnOutrasOperacaoes.ContextMenu.IsOpen = true;
        }
        #endregion
    }
}
