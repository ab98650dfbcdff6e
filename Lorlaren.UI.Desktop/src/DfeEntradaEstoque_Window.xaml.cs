/*
 * Loads an inbound fiscal document (Dfe) into a DfeTerceiro_ViewModel, lets the user review its
 * items, pick a deposit and lots, and save the stock entry. On initialization the window creates
 * the view model and subscribes to its before-command and after-command events, and each command's
 * outcome is handled there. AntesExecutarComando builds each item's stock records just before a
 * save. DepoisExecutarComando reacts to failures, to documents whose entry was already made, and
 * to a fresh load that switches the screen into edit mode. Keys, buttons and text boxes all funnel
 * into Button_Click, which branches on the sender, while the lot panel and the report printing
 * each have their own helper.
 */
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using LorlarenMessageBox;
using Lorlaren.Reports.ReportClass;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MahApps.Metro.SimpleChildWindow;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Lorlaren.UI.ViewModel;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class DfeEntradaEstoque_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        public DfeEntradaEstoque_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When the shared tab registry's LastTag holds a Dfe, it is copied into the view model's
        /// Tag and CarregarDfeCommand runs at once, so the document appears without the user
        /// choosing it.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            DataContext = new DfeTerceiro_ViewModel();

            (DataContext as DfeTerceiro_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (DataContext as DfeTerceiro_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

            if (PantherTabs.Instancia.LastTag is Dfe)
            {
                (DataContext as DfeTerceiro_ViewModel).Tag = (Dfe)PantherTabs.Instancia.LastTag;
                (DataContext as DfeTerceiro_ViewModel).CarregarDfeCommand.Execute(null);
            }

            // A null DepositoPadrao makes the comparison false, so a default is preselected only
            // when one exists with Id above zero; TxtDeposito.Tag carries the Deposito object read
            // at save time, and Text is only its display name.
            if (Sessao.Current.Acesso.Empresa.DepositoPadrao?.Id > 0)
            {
                TxtDeposito.Tag = Sessao.Current.Acesso.Empresa.DepositoPadrao;
                TxtDeposito.Text = Sessao.Current.Acesso.Empresa.DepositoPadrao.Nome;
            }
        }

        /// <summary>
        /// Método para capturar teclas e executar ações na tela
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var contexto = ((DfeTerceiro_ViewModel)DataContext);

            // While the view model is busy every shortcut is ignored.
            if (contexto.IsBusy) { return; }

            // Shortcuts depend on the mode: outside editing only F3 (search) works, while editing
            // F5 saves and Escape cancels.
            if (contexto.IsNotEditando)
            {
                if (e.Key == Key.F3)
                {
                    Button_Click(BtnPesquisar, e);
                }
            }
            else
            {
                if (e.Key == Key.F5)
                {
                    // F5 runs the save command directly, so the deposit check and stock
                    // preparation in AntesExecutarComando still apply.
                    contexto.SalvarEntradaEstoqueCommand.Execute(null);
                }
                else if (e.Key == Key.Escape)
                {
                    Button_Click(BtnCancelar, e);
                }
            }
        }

        #region [ Interface IPantherWindow ]

        /// <summary>
        /// Guarda o uuid da aba
        /// </summary>
        public string AbaUuid { get; set; }

        /// <summary>
        /// Guarda uuids de abas aguardando retorno será carregadas após essa janela ser fechada
        /// </summary>
        public List<string> AbasAguardando { get; set; }

        /// <summary>
        /// Método chamado quando uma aba do sistema é fechada
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            var contexto = ((DfeTerceiro_ViewModel)DataContext);
        }

        #endregion

        /// <summary>
        /// Método chamado antes de executar cada comando do contexto
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var contexto = (DfeTerceiro_ViewModel)sender;
            // Only the save command needs preparation; other commands pass through untouched.
            if (contexto.ComandoExecutado == contexto.SalvarEntradaEstoqueCommand)
            {
                // TxtDeposito is read through the application dispatcher because it is a UI
                // control; setting ComandoCancelado also makes DepoisExecutarComando return early,
                // so only the deposit warning is shown.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    if (TxtDeposito.Tag == null)
                    {
                        contexto.ComandoCancelado = true;

                        LorlarenBox.Show("Selecione um depósito para continuar", "Depósito", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                }));

                // The deposit is copied out of the control in a separate dispatcher call, so the
                // loop below works on a plain local value.
                Deposito deposito = null;
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    deposito = (Deposito)TxtDeposito.Tag;
                }));

                // Items without lots get their Estoques replaced by one record holding the full
                // converted purchase quantity, for example 12 units become a single record of 12
                // in the chosen deposit with an empty lot; lot-managed items keep the records the
                // user entered.
                foreach (DfeItem i in contexto.DfeSelecionado.Itens)
                {
                    if (!i.Produto.PossuiLote)
                    {
                        i.Estoques = new List<DfeItemEstoque>()
                        {
                            new DfeItemEstoque()
                            {
                                Deposito = deposito,
                                DfeItem = i,
                                Quantidade = i.DadosCompra.QuantidadeConvertida,
                                Lote = string.Empty
                            }
                        };
                    }
                    else
                    {
                        foreach (DfeItemEstoque j in i.Estoques)
                        {
                            // User-entered lot records are linked back to their item and to the
                            // chosen deposit here, and their lot text is trimmed, which requires
                            // Lote not to be null.
                            j.DfeItem = i;
                            j.Deposito = deposito;

                            j.Lote = j.Lote.Trim();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Método chamado depois de executar cada comando do contexto
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = (DfeTerceiro_ViewModel)sender;

            // A cancelled command already showed its own message, so nothing more happens.
            if (contexto.ComandoCancelado) { return; }

            if (!contexto.Sucesso)
            {
                // After a failed save the generated single records of items without lots are
                // removed, so the next save rebuilds them from the current quantities instead of
                // keeping stale ones.
                if (contexto.ComandoExecutado == contexto.SalvarEntradaEstoqueCommand)
                {
                    contexto.DfeSelecionado.Itens.Where(i => !i.Produto.PossuiLote).ToList().ForEach(i =>
                    {
                        i.Estoques = new List<DfeItemEstoque>();
                    });
                }

                LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (contexto.ComandoExecutado == contexto.CarregarDfeCommand)
            {
                // A document whose entry is already done cannot be entered again: the user is
                // warned, offered a printout of its atendimentos, and the tab is closed either
                // way.
                if (contexto.DfeSelecionado.IsEntradaRealizada)
                {
                    LorlarenBox.Show("Já foi dado entrada no documento selecionado", "Entrada já realizada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    if (LorlarenBox.Show("Desejar imprimir os atendimentos dessa entrada?", "Imprimir atendimentos", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                    {
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                        {
                            ImprimirAtendimentos();
                        }));
                    }

                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        PantherTabs.Instancia.FecharAba(AbaUuid);
                    }));
                }
                else
                {
                    // A new entry is attached to the document, each item's conference quantity
                    // starts at its converted purchase quantity, edit mode is switched on and the
                    // first item selected, which stays null when the document has no items.
                    contexto.DfeSelecionado.EntradaEstoque = new DfeEntradaEstoque()
                    {
                        Dfe = contexto.DfeSelecionado
                    };

                    contexto.DfeSelecionado.Itens.ForEach(i =>
                    {
                        i.DadosCompra.QuantidadeConferenciaProxy = i.DadosCompra.QuantidadeConvertida;
                    });

                    contexto.IsEditando = true;
                    contexto.DfeItemSelecionado = contexto.DfeSelecionado.Itens.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Método chamado ao dar duplo clique na grade de produtos
        /// </summary>
        private void DataGrid_MouseDoubleClick(object sender, EventArgs e)
        {
            // The item panel opens only when a row is selected.
            if (((DfeTerceiro_ViewModel)DataContext).DfeItemSelecionado == null) { return; }

            PanelItens.IsOpen = true;
        }

        /// <summary>
        /// Método chamado depois de editar uma celula da grade de lotes
        /// </summary>
        private void GradeLotes_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            var contexto = (DfeTerceiro_ViewModel)DataContext;

            // Lot edits are ignored while busy, outside edit mode or with no row selected.
            if (contexto.IsBusy || contexto.IsNotEditando || GradeLotes.SelectedItem == null) { return; }

            var estoque = (DfeItemEstoque)GradeLotes.SelectedItem;

            // CellEditEnding fires before the edited value is committed, so the check waits 600 ms
            // on a background task; a row whose lot is then still empty is dropped from the item's
            // stock records.
            Task.Run(async () =>
            {
                await Task.Delay(600);
                if (Funcoes.IsNull(estoque.Lote))
                {
                    contexto.DfeItemSelecionado.Estoques.Remove(estoque);
                }

                // The grid is refreshed through the dispatcher because this code runs on a
                // thread-pool thread.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                {
                    GradeLotes.Items.Refresh();
                }));
            });
        }

        #region [ Métodos de eventos para os controles da tela ]

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F3 is marked handled and forwarded with the text box as sender, so only text boxes
            // that Button_Click recognises, such as TxtDeposito, react; any other key is released
            // to normal processing.
            e.Handled = true;

            if (e.Key == Key.F3)
            {
                Button_Click(sender, e);
            }
            else { e.Handled = false; }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var contexto = (DfeTerceiro_ViewModel)DataContext;
            // No button acts while the view model is busy.
            if (contexto.IsBusy) { return; }

            if (sender == BtnCarregar)
            {
                var window = new DfeCarregar_Window();
                // The loading window receives the view model through Tag and hands back its choice
                // in Tag; a null Tag means it was closed without a choice.
                window.Tag = DataContext;

                window.ShowDialog();
                if (window.Tag == null) { return; }

                contexto.Tag = window.Tag;
                contexto.CarregarDfeCommand.Execute(null);
            }
            else if (sender == BtnPesquisar)
            {
                // The registry's LastTag is overwritten with false and LastTag2 set to
                // entrada_pendente before the single-selection listing opens; a chosen document
                // comes back in the window's Tag and is loaded the same way.
                PantherTabs.Instancia.LastTag = false;
                PantherTabs.Instancia.LastTag2 = "entrada_pendente";

                var window = new DfeListagem_Window { SelecionarVarios = false };
                window.ShowDialog();
                if (window.Tag == null) { return; }

                contexto.Tag = window.Tag;
                contexto.CarregarDfeCommand.Execute(null);
            }
            else if (sender == BtnImprimirAtendimentos)
            {
                ImprimirAtendimentos();
            }

            // Everything below changes the document being entered, so it requires edit mode.
            if (contexto.IsNotEditando) { return; }

            if (sender == BtnLoteAdicionar)
            {
                // The lot panel opens only for a selected item whose product uses lots.
                if (contexto.DfeItemSelecionado == null) { return; }
                else if (!contexto.DfeItemSelecionado.Produto.PossuiLote)
                {
                    LorlarenBox.Show("O produto selecionado não usa lote", "Produto sem lote", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                ChildLotes.Visibility = System.Windows.Visibility.Visible;
                ChildLotes.IsOpen = true;

                CarregarLotes();
            }
            else if (sender == BtnConfirmarLotes)
            {
                // Without a quantity nothing is added; the lot comes from the combo text, so a lot
                // typed by hand and absent from the list is accepted, and its deposit is filled in
                // at save time.
                if (!TxtQuantidade.Value.HasValue) { return; }

                var estoqueAdd = new DfeItemEstoque()
                {
                    DfeItem = contexto.DfeItemSelecionado,
                    Lote = CmbLote.Text,
                    Quantidade = Convert.ToDecimal(TxtQuantidade.Value.Value)
                };
                contexto.DfeItemSelecionado.Estoques.Add(estoqueAdd);

                GradeLotes.Items.Refresh();
                ChildLotes.IsOpen = false;
            }
            else if (sender == BtnLoteRemover)
            {
                if (GradeLotes.SelectedItem == null) { return; }

                // Removal needs confirmation; the grid refreshes whatever the answer.
                if (LorlarenBox.Show("Deseja remover o lote selecionado?", "Remover lote", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    contexto.DfeItemSelecionado.Estoques.Remove((DfeItemEstoque)GradeLotes.SelectedItem);
                }

                GradeLotes.Items.Refresh();
            }
            else if (sender == BtnDeposito || sender == TxtDeposito)
            {
                var window = new DepositoListagem_Window();
                window.ShowDialog();

                // A picker closed without a choice leaves the current deposit unchanged.
                if (window.Tag != null)
                {
                    TxtDeposito.Text = (window.Tag as Deposito).Nome;
                    TxtDeposito.Tag = (Deposito)window.Tag;
                }
            }
            else if (sender == BtnCancelar)
            {
                // Cancelling leaves edit mode and drops the loaded document without saving
                // anything.
                contexto.IsEditando = false;
                contexto.DfeSelecionado = null;
            }
        }

        #endregion

        #region [ Métodos exclusivo dessa janela ]

        /// <summary>
        /// Método para carregar os lotes
        /// </summary>
        private void CarregarLotes()
        {
            var contexto = (DfeTerceiro_ViewModel)DataContext;
            if (contexto.IsBusy) { return; }

            CmbLote.Items.Clear();

            using (Conexao c = new Conexao())
            {
                // Lots already known for the product are read through EstoqueDal and offered once
                // each in sorted order, with the first preselected; the connection is disposed
                // right after reading.
                var lotes = new EstoqueDal(c).ListarLotes(contexto.DfeItemSelecionado.Produto, null);

                foreach (var i in lotes.Select(l => l.Lote).Distinct().OrderBy(x => x))
                {
                    CmbLote.Items.Add(i);
                }
            }

            if (CmbLote.Items.Count > 0)
            {
                CmbLote.SelectedIndex = 0;
            }

            // The suggested quantity is what is still unallocated: a converted quantity of 100
            // with lots of 30 and 50 suggests 20, and over-allocation gives a negative value.
            TxtQuantidade.Value = Convert.ToDouble(contexto.DfeItemSelecionado.DadosCompra.QuantidadeConvertida - contexto.DfeItemSelecionado.Estoques.Sum(x => x.Quantidade));
        }

        /// <summary>
        /// Método para imprimir os atendimentos do documento selecionado
        /// </summary>
        private void ImprimirAtendimentos()
        {
            var contexto = (DfeTerceiro_ViewModel)DataContext;

            // Printing needs a saved document (Id other than zero) whose stock entry has been
            // made.
            if (contexto.DfeSelecionado == null || contexto.DfeSelecionado.Id == 0 || !contexto.DfeSelecionado.IsEntradaRealizada)
            {
                LorlarenBox.Show("Selecione um documento com a entrada do estoque confirmada para fazer a impressão", "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The user picks view, PDF export, email or cancel; cancel ends here.
            var acao = FuncoesDesktop.GetAcaoRelatorio();
            if (acao == AcaoRelatorio.Cancelar) { return; }

            DfeRpt report = new DfeRpt();

            if (acao == AcaoRelatorio.ExportarPdf)
            {
                report.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                // A cancelled save dialog leaves no path, and nothing is printed.
                if (Funcoes.IsNull(report.PathExportar)) { return; }
            }
            else if (acao == AcaoRelatorio.EnviarEmail)
            {
                // For email the report is exported to a generated PDF path named after the
                // document number, formatted with N0 grouping.
                report.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail("Atendiemntos nfe no " + contexto.DfeSelecionado.Numero.ToString("N0"));
            }

            report.Acao = acao;
            report.ListagemAtendimento(contexto.DfeSelecionado);

            // Viewing opens a viewer tab with the prepared report, and emailing opens an email tab
            // with the exported PDF attached and a subject carrying the company's trade name.
            if (report.Acao == AcaoRelatorio.Visualizar)
            {
                PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), "Atendiemntos nfe no " + contexto.DfeSelecionado.Numero.ToString("N0") + " - Impressão", report.PathPrepared);
            }
            else if (acao == AcaoRelatorio.EnviarEmail)
            {
                var atributos = new Email_Window.AtributosEnvioEmail
                {
                    Assunto = $"[{Sessao.Current.Acesso.Empresa.NomeFantasia}] Atendiemntos nfe no {contexto.DfeSelecionado.Numero:N0}",
                    Anexos = new List<string> { report.PathExportar }
                };

                PantherTabs.Instancia.AbrirAba(typeof(Email_Window), "Enviar Email - Atendiemntos nfe no " + contexto.DfeSelecionado.Numero.ToString("N0"), atributos);
            }

            // The report is disposed only after the tabs have been given their paths.
            report.Dispose();
            report = null;
        }

        /// <summary>
        /// Método para setar o foco no combo de lote
        /// </summary>
        private void CmbLote_GotFocus(object sender, RoutedEventArgs e)
        {
            // The editable text box inside the combo's template is focused with the caret at the
            // end, so typing extends the lot shown; it is null when the template has no such part,
            // and then nothing happens.
            System.Windows.Controls.TextBox tb = CmbLote.Template.FindName("PART_EditableTextBox", CmbLote) as System.Windows.Controls.TextBox;

            if (tb != null)
            {
                FuncoesDesktop.SetarFoco(tb);
                tb.SelectionStart = tb.Text.Length;
            }
        }

        #endregion
    }
}
