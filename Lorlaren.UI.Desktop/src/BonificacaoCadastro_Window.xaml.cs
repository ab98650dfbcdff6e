/*
 * Drives a desktop window for entering and managing a Bonificacao record and its items on top of a
 * Bonificacao_ViewModel that serves as the DataContext. Each view-model command raises
 * AntesExecutarComando first, where the window can veto it by setting ComandoCancelado (often
 * after a Yes/No prompt), and then DepoisExecutarComando, which reports failures or warnings and
 * moves focus, refreshes lots or reloads the record. Function keys, lost-focus handlers and search
 * dialogs turn typed client and product codes into model objects through direct database lookups.
 * ListarLotes fills the lot combo, sets the unit value and recomputes the item total, and printing
 * reloads the record before building the report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using Lorlaren.Core.Model;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class BonificacaoCadastro_Window : MetroWindow, IPantherWindow
    {
        public BonificacaoCadastro_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both command hooks are attached before InicializarCommand runs, so the initial command
        /// already goes through them. The tab's LastTag is cast to Bonificacao; a null tag passes
        /// through the cast, but a tag of another type throws. The four menu items are given the
        /// same view model explicitly instead of relying on DataContext inheritance.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            var contexto = new Bonificacao_ViewModel();
            contexto.AntesExecutarComando += AntesExecutarComando;
            contexto.DepoisExecutarComando += DepoisExecutarComando;
            base.DataContext = contexto;
            MenuAlterar.DataContext = this.DataContext;
            MenuConfirmar.DataContext = this.DataContext;
            MenuCancelar.DataContext = this.DataContext;
            MenuNotaFiscal.DataContext = this.DataContext;
            contexto.InicializarCommand.Execute((Lorlaren.Core.Model.Bonificacao)PantherTabs.Instancia.LastTag);
        }


        /// <summary>
        /// While the view model is busy, keys are left unhandled and nothing is triggered.
        /// Otherwise the key is marked handled up front and released again at the end if no
        /// shortcut matched, so ordinary typing still reaches the controls. F5 means new when not
        /// editing and save when editing, F2 loads by id, F3 opens the search list and Escape
        /// cancels the edit.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var contexto = (Bonificacao_ViewModel)base.DataContext;

            if (contexto.IsBusy)
                return;

            e.Handled = true;
            if (contexto.IsNotEditando && e.Key == Key.F5)
            {
                BtnCadastrar_Click(sender, e);
                return;
            }
            else if (contexto.IsEditando && e.Key == Key.F5)
            {
                contexto.SalvarCommand.Execute(null);
                return;
            }
            else if (contexto.IsNotEditando && e.Key == Key.F2)
            {
                BtnCarregar_Click(sender, e);
                return;
            }
            else if (contexto.IsNotEditando && e.Key == Key.F3)
            {
                BtnPesquisar_Click(sender, e);
                return;
            }
            else if (contexto.IsEditando && e.Key == Key.Escape)
            {
                contexto.CancelarEdicaoCommand.Execute(null);
                return;
            }

            e.Handled = false;
        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        { }

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }
        /// <summary>
        /// Setting ComandoCancelado to true is how this handler vetoes a command;
        /// DepoisExecutarComando then returns without any message. Item commands need a selected
        /// item, and whole-record commands need a selected record.
        /// </summary>
        private void AntesExecutarComando(Object sender, EventArgs e)
        {
            var contexto = (Bonificacao_ViewModel)sender;
            if (contexto.ComandoExecutado == contexto.SalvarItemCommand)
            {
                // Dispatcher.Invoke runs on the UI thread and blocks until it finishes, so the lot
                // text from CmbLote is stored on the item being edited before the save goes on.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {
                        contexto.BonificacaoItemAlterando.Lote = CmbLote.Text;
                    }));
            }
            else if (contexto.ComandoExecutado == contexto.AlterarItemCommand)
            {
                if (contexto.BonificacaoItemSelecionado == null)
                    contexto.ComandoCancelado = true;
            }
            else if (contexto.ComandoExecutado == contexto.ExcluirItemCommand)
            {
                if (contexto.BonificacaoItemSelecionado == null)
                    contexto.ComandoCancelado = true;
                else
                    contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Deseja remover o item selecionado?", "Remover item", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;
            }
            else if (contexto.ComandoExecutado == contexto.FinalizarCommand)
            {
                if (contexto.BonificacaoSelecionada == null)
                    contexto.ComandoCancelado = true;
                else
                    contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Deseja finalizar esta bonificação?", "Finalizar bonificação", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;
            }
            else if (contexto.ComandoExecutado == contexto.CancelarCommand)
            {
                if (contexto.BonificacaoSelecionada == null)
                    contexto.ComandoCancelado = true;
                else
                    contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar esta bonificação?", "Cancelar bonificação", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;
            }
        }
        /// <summary>
        /// The order matters: a vetoed command stays silent, a failed one shows RespostaComando and
        /// stops, and a successful one first shows any AvisosComando warnings and then does the
        /// follow-up for that command.
        /// </summary>
        private void DepoisExecutarComando(Object sender, EventArgs e)
        {
            var contexto = (Bonificacao_ViewModel)sender;
            if (contexto.ComandoCancelado)
                return;
            if (!contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Ação não executada", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            else
            {
                if (Funcoes.IsNotNull(contexto.AvisosComando))
                    LorlarenMessageBox.LorlarenBox.Show(contexto.AvisosComando, "Avisos", MessageBoxButton.OK, MessageBoxImage.Warning);
                if (contexto.ComandoExecutado == contexto.IniciarEdicaoCommand)
                {
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                        new Action(() =>
                        {
                            FuncoesDesktop.SetarFoco(TxtProdutoId);
                        }));
                }
                else if (contexto.ComandoExecutado == contexto.AlterarItemCommand)
                {
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                        new Action(() =>
                        {
                            // ListarLotes selects the first lot and also resets ValorUnitario to
                            // the product's CustoPrecoCompra, so the item's stored lot is selected
                            // again afterwards to override that default choice.
                            ListarLotes(contexto.BonificacaoItemAlterando.Produto);
                            if (Funcoes.IsNotNull(contexto.BonificacaoItemAlterando.Lote))
                                CmbLote.SelectedItem = contexto.BonificacaoItemAlterando.Lote;
                        }));
                }
                else if (contexto.ComandoExecutado == contexto.SalvarItemCommand)
                {
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                        new Action(() =>
                        {
                            // Clears the lot list and the item total so the next item starts
                            // empty, with the cursor back on the product code.
                            CmbLote.Items.Clear();
                            TxtTotalItem.Value = 0;
                            FuncoesDesktop.SetarFoco(TxtProdutoId);
                        }));
                }
                else if (new object[] { contexto.SalvarCommand, contexto.FinalizarCommand, contexto.CancelarCommand }.Contains(contexto.ComandoExecutado))
                {
                    // After saving, finalizing or cancelling, the record is reloaded by its Id so
                    // the screen shows the stored state.
                    contexto.CarregarCommand.Execute(contexto.BonificacaoSelecionada.Id);
                }
            }
        }
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// While busy or not editing, every key is marked handled, so the box takes no input. While
        /// editing, F3 opens the search dialog that matches this box, because Button_Click decides
        /// by sender.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var contexto = (Bonificacao_ViewModel)base.DataContext;
            e.Handled = true;
            if (contexto.IsBusy || contexto.IsNotEditando)
                return;
            if (e.Key == Key.F3)
            {
                Button_Click(sender, e);
                return;
            }
            e.Handled = false;
        }
        /// <summary>
        /// The sender picks the dialog: the client box or button opens the person list filtered to
        /// clients, and the product box or button opens the product list limited to items with
        /// stock. The typed text seeds the search, and the dialog returns its choice in Tag, where
        /// null means nothing was picked.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var contexto = (Bonificacao_ViewModel)base.DataContext;
            if (contexto.IsBusy || contexto.IsNotEditando)
                return;
            if (new object[] { TxtClienteId, BtnCliente }.Contains(sender))
            {
                var janela = new PessoaListagem_Window();
                janela.TextoPesquisa = TxtClienteId.Text;
                janela._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Cliente;
                janela.ShowDialog();
                if (janela.Tag != null)
                {
                    // If the client dialog is closed without a choice, the current client is kept.
                    contexto.BonificacaoSelecionada.Cliente = (Lorlaren.Core.Model.Pessoa)janela.Tag;
                    return;
                }
            }
            else if (new object[] { TxtProdutoId, BtnProduto }.Contains(sender))
            {
                var janela = new ProdutoListagem_Window();
                janela.TextoPesquisa = TxtProdutoId.Text;
                janela.SomenteComEstoque = true;
                janela.ShowDialog();
                if (janela.Tag != null)
                {
                    var produto = (Lorlaren.Core.Model.Produto)janela.Tag;
                    contexto.BonificacaoItemAlterando.Produto = produto;
                    ListarLotes(produto);
                    return;
                }
                // If the product dialog is closed without a choice, the item's product is cleared.
                contexto.BonificacaoItemAlterando.Produto = null;
            }
        }
        /// <summary>
        /// Only the client box is resolved here, and empty text does nothing. When OnlyNumber of
        /// the text equals the trimmed text, it is first loaded as a person id. If that finds
        /// nothing and the digit string has 11 or 14 characters, it is looked up again by that
        /// string. For example, "123" that matches no id is not retried because it has 3 digits.
        /// Any text that is still unresolved opens the search dialog.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var contexto = (Bonificacao_ViewModel)base.DataContext;
            if (contexto.IsBusy || contexto.IsNotEditando)
                return;

            if (sender == TxtClienteId)
            {
                Lorlaren.Core.Model.Pessoa pessoa = null;
                if (Funcoes.IsNotNull(TxtClienteId.Text))
                {
                    if (Funcoes.OnlyNumber(TxtClienteId.Text) == TxtClienteId.Text.Trim())
                    {
                        using (var conexao = new Conexao())
                        {
                            pessoa = new PessoaDal(conexao).Carregar(Funcoes.StrToLongDef(TxtClienteId.Text, 0), CargaBusca.Simples);
                            var numeros = Funcoes.OnlyNumber(TxtClienteId.Text);
                            if (pessoa == null)
                            {
                                if (numeros.Length == 11 || numeros.Length == 14)
                                {
                                    pessoa = new PessoaDal(conexao).Carregar(numeros, CargaBusca.Simples);
                                }
                            }
                        }
                    }
                    if (pessoa == null)
                    {
                        Button_Click(sender, e);
                        return;
                    }
                    else
                    {
                        contexto.BonificacaoSelecionada.Cliente = pessoa;
                    }
                }
            }
        }
        /// <summary>
        /// An empty box leaves produto null, so ListarLotes clears the lot list. Numeric text is
        /// looked up with Pesquisar. Non-numeric or unknown text opens the dialog, which sets the
        /// product and lists lots by itself, so this method returns early in that case.
        /// </summary>
        private void TxtProdutoId_LostFocus(object sender, RoutedEventArgs e)
        {
            var contexto = (Bonificacao_ViewModel)base.DataContext;
            if (contexto.IsBusy || contexto.IsNotEditando)
                return;
            Produto produto = null;

            if (Funcoes.IsNotNull(TxtProdutoId.Text))
            {
                if (Funcoes.OnlyNumber(TxtProdutoId.Text) == TxtProdutoId.Text.Trim())
                {
                    using (var conexao = new Conexao())
                    {
                        produto = new ProdutoDal(conexao).Pesquisar(TxtProdutoId.Text);
                    }
                }
                if (produto == null)
                {
                    Button_Click(sender, e);
                    return;
                }
                else
                {
                    contexto.BonificacaoItemAlterando.Produto = produto;
                }
            }
            ListarLotes(produto);
        }
        /// <summary>
        /// Skips the work when the item has no product or the product has Id 0. Only a real edit of
        /// the quantity box rounds the value; calls from ListarLotes pass this, so they only
        /// refresh the total.
        /// </summary>
        private void TxtQuantidade_LostFocus(object sender, RoutedEventArgs e)
        {
            var contexto = (Bonificacao_ViewModel)base.DataContext;
            if (contexto.BonificacaoItemAlterando?.Produto == null || contexto.BonificacaoItemAlterando?.Produto?.Id == 0)
                return;
            if (sender == TxtQuantidade && contexto.BonificacaoItemAlterando.Quantidade % contexto.BonificacaoItemAlterando.Produto.MultiploVenda != 0)
            {
                // Rounds up to the next sales multiple. For example, quantity 7 with MultiploVenda
                // 3 gives 7 / 3 = 2.33, truncated to 2, plus 1 is 3, times 3 is 9. A quantity that
                // is already a multiple never reaches this line.
                var multiplos = (long)(contexto.BonificacaoItemAlterando.Quantidade / contexto.BonificacaoItemAlterando.Produto.MultiploVenda) + 1;
                contexto.BonificacaoItemAlterando.Quantidade = multiplos * contexto.BonificacaoItemAlterando.Produto.MultiploVenda;
            }
            TxtTotalItem.Value = (double)contexto.BonificacaoItemAlterando.Total;
        }
        /// <summary>
        /// Always empties the combo before refilling it, and with no product it stops there. Lots
        /// are filled only for products with PossuiLote, taken from the item's current deposit,
        /// kept only when Saldo is above zero and ordered by Lote, with the first one selected.
        /// </summary>
        private void ListarLotes(Produto produto)
        {
            var contexto = (Bonificacao_ViewModel)base.DataContext;
            if (contexto.IsBusy || contexto.IsNotEditando)
                return;
            CmbLote.Items.Clear();
            if (produto == null)
                return;
            if (produto.PossuiLote)
            {
                using (var conexao = new Conexao())
                {
                    foreach (var item in new EstoqueDal(conexao).ListarLotes(produto, contexto.BonificacaoItemAlterando.Deposito).Where(x => x.Saldo > 0).OrderBy(x => x.Lote))
                    {
                        CmbLote.Items.Add(item.Lote);
                    }
                }
                if (CmbLote.Items.Count > 0)
                {
                    CmbLote.SelectedIndex = 0;
                }
            }
            // The unit value is set for every product, lot-controlled or not, and the total is
            // recomputed through the quantity handler.
            contexto.BonificacaoItemAlterando.ValorUnitario = produto.CustoPrecoCompra;
            TxtQuantidade_LostFocus(this, new RoutedEventArgs());
        }
        private void CmbDeposito_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var contexto = (Bonificacao_ViewModel)base.DataContext;
            // The null check covers selection changes raised before OnInitialized assigns the view
            // model.
            if (contexto == null || contexto.IsBusy || contexto.IsNotEditando)
                return;
            if (CmbDeposito.SelectedItem is Deposito deposito)
            {
                contexto.BonificacaoItemAlterando.Deposito = deposito;
            }
            // Lots depend on the deposit, so the list is rebuilt even when the new selection is
            // not a Deposito and the old deposit is kept.
            ListarLotes(contexto.BonificacaoItemAlterando.Produto);
        }
        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            var contexto = (Bonificacao_ViewModel)base.DataContext;

            if (contexto.IsEditando || contexto.IsBusy)
                return;

            // The selected record and the items are cleared before IniciarEdicaoCommand so the new
            // edit starts from empty, and focus then goes to the client code.
            contexto.BonificacaoSelecionada = null;
            contexto.BonificacaoItemSelecionado = null;
            contexto.BonificacaoItemAlterando = null;
            contexto.IniciarEdicaoCommand.Execute(null);
            FuncoesDesktop.SetarFoco(TxtClienteId);
        }
        private void BtnCarregar_Click(object sender, RoutedEventArgs e)
        {
            var contexto = base.DataContext as Bonificacao_ViewModel;
            if (contexto.IsBusy || contexto.IsEditando)
                return;
            // The input box defaults to "0". Text that does not parse as a number also becomes 0
            // through StrToLongDef, and in both cases nothing is loaded.
            var texto = LorlarenMessageBox.LorlarenInputBox.Show("Informe o código/id da bonificação", "Carregar bonificação", MessageBoxImage.Information, "0", false, false);
            var id = Funcoes.StrToLongDef(texto, 0);
            if (id == 0)
                return;
            contexto.CarregarCommand.Execute(id);
        }
        /// <summary>
        /// Has no busy or editing guard of its own; the F3 shortcut reaches it only when not
        /// editing. A non-null Tag is treated as the chosen Bonificacao and loaded by Id.
        /// </summary>
        private void BtnPesquisar_Click(object sender, RoutedEventArgs e)
        {
            var contexto = base.DataContext as Bonificacao_ViewModel;
            var janela = new BonificacaoListagem_Window();
            janela.ShowDialog();
            if (janela.Tag != null)
            {
                contexto.CarregarCommand.Execute((janela.Tag as Lorlaren.Core.Model.Bonificacao).Id);
            }
        }
        private void BtnImprimir_Click(object sender, RoutedEventArgs e)
        {
            var contexto = base.DataContext as Bonificacao_ViewModel;
            if (contexto.IsBusy)
                return;
            if (contexto.BonificacaoSelecionada == null || contexto.BonificacaoSelecionada.Id == 0)
            {
                LorlarenMessageBox.LorlarenBox.Show("Nenhuma bonificação selecionada para impressão", "Comando não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The record is reloaded, and AguardarRespostaCommand is called before the report is
            // built so that the report works on the reloaded record.
            contexto.CarregarCommand.Execute(contexto.BonificacaoSelecionada.Id);
            contexto.AguardarRespostaCommand();
            var acao = FuncoesDesktop.GetAcaoRelatorio();
            if (acao == AcaoRelatorio.Cancelar)
                return;
            using (var rpt = new BonificacaoRpt())
            {
                // A PDF export asks the user for a file path and aborts if none is given. For
                // email, a generated path is used, whose name includes the Id formatted with N0,
                // so it has group separators from the current culture.
                if (acao == AcaoRelatorio.ExportarPdf)
                {
                    rpt.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                    if (Funcoes.IsNull(rpt.PathExportar)) return;
                }
                else if (acao == AcaoRelatorio.EnviarEmail)
                {
                    rpt.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail($"Bonificacao_{contexto.BonificacaoSelecionada.Id:N0}");
                }
                rpt.Acao = acao;
                rpt.Imprimir(contexto.BonificacaoSelecionada);
                // Viewing opens the prepared report in a viewer tab. Email opens a compose tab
                // with no recipient, a subject built from the company's NomeFantasia and the
                // number, and the exported PDF attached.
                if (rpt.Acao == AcaoRelatorio.Visualizar)
                {
                    PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), "Bonificação - Impressão", rpt.PathPrepared);
                }
                else if (acao == AcaoRelatorio.EnviarEmail)
                {
                    var atributos = new Email_Window.AtributosEnvioEmail();
                    atributos.Destinatario = string.Empty;
                    atributos.Assunto = $"[{Sessao.Current.Acesso.Empresa.NomeFantasia}]  N. {contexto.BonificacaoSelecionada.Id:N0}";
                    atributos.Anexos = new List<string> { rpt.PathExportar };
                    PantherTabs.Instancia.AbrirAba(typeof(Email_Window), $"Enviar Email - Bonificação N. {contexto.BonificacaoSelecionada.Id:N0}", atributos);
                }
            }
        }
        private void BtnOutrasOpcoes_Click(object sender, RoutedEventArgs e)
        {
            // The extra options are shown as the button's context menu, opened on a normal click.
            BtnOutrasOpcoes.ContextMenu.IsOpen = true;
        }
    }
}
