/*
 * Lists cheques in a grid, filters them, and runs actions on them through a Cheque_ViewModel set
 * as DataContext: register, edit, write off, reverse, return, void, transfer and print. With
 * AbaUuid set, the window lives in a tab and shows the management buttons. Without it, the window
 * is a selection dialog whose Selecionar button returns the checked cheques through Tag. Every
 * view-model command raises AntesExecutarComando first, where the window copies the highlighted
 * row and the date range into the view model or asks for confirmation. It then raises
 * DepoisExecutarComando, which shows failures, rebinds the grid after a search, or searches again
 * after commands that change state. Cadastro tabs opened from here are remembered in
 * AbasAguardando, so closing one of them triggers a new search.
 */
using MahApps.Metro.Controls;
using Lorlaren.Business;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interaction logic for ChequeListagem_Window.xaml
    /// </summary>
    public partial class ChequeListagem_Window : MetroWindow, IPantherWindow
    {
        /// <summary>
        /// Id of the row highlighted when a search starts. DepoisExecutarComando uses it to
        /// highlight the same cheque again in the new results. Null or zero keeps the first row.
        /// </summary>
        private long? ChequeId;

        /// <summary>
        /// Only builds the XAML tree. The view model is created later, in OnInitialized, and every
        /// handler below casts DataContext to Cheque_ViewModel, so none of them works before that
        /// runs.
        /// </summary>
        public ChequeListagem_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Read by BtnSelecionar_Click. When true, Tag receives all checked cheques. When false,
        /// exactly one must be checked and Tag receives that single Cheque.
        /// </summary>
        public bool SelecionarVarios { get; set; }

        /// <summary>
        /// One-time setup. It sets which buttons each mode shows, a default period of today to
        /// today, the view model and both command hooks, and the subscription to tab closes. If the
        /// tab host's last tag is a Pessoa, it also pre-filters on that person and searches at
        /// once.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // A null AbaUuid means dialog mode: the editing and action buttons are collapsed and
            // only Selecionar and Sair are shown. Inside a tab it is the reverse, so Selecionar
            // and Sair are hidden.
            this.BtnCadastrar.Visibility = Funcoes.IsNull(this.AbaUuid) ? Visibility.Collapsed : Visibility.Visible;
            this.BtnAlterar.Visibility = Funcoes.IsNull(this.AbaUuid) ? Visibility.Collapsed : Visibility.Visible;
            this.BtnExcluir.Visibility = Funcoes.IsNull(this.AbaUuid) ? Visibility.Collapsed : Visibility.Visible;
            this.BtnBaixar.Visibility = Funcoes.IsNull(this.AbaUuid) ? Visibility.Collapsed : Visibility.Visible;
            this.BtnOutrasOpcoes.Visibility = Funcoes.IsNull(this.AbaUuid) ? Visibility.Collapsed : Visibility.Visible;
            this.BtnTransferirCheque.Visibility = Funcoes.IsNull(this.AbaUuid) ? Visibility.Collapsed : Visibility.Visible;
            this.BtnSelecionar.Visibility = Funcoes.IsNull(this.AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            this.BtnSair.Visibility = Funcoes.IsNull(this.AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            this.PanelMaisFiltros.Visibility = Visibility.Collapsed;

            // Index 0 is the Lançamento period. With both pickers on today, a first search covers
            // only entries launched today.
            this.CmbPeriodo.SelectedIndex = 0;
            this.TxtFiltroDataI.SelectedDate = DateTime.Today;
            this.TxtFiltroDataF.SelectedDate = DateTime.Today;

            this.CmbPeriodo.SetarFoco();

            // Both hooks are attached right after the view model is created, so every command goes
            // through them, including the search started at the end of this method.
            this.DataContext = new Cheque_ViewModel();

            (this.DataContext as Cheque_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (this.DataContext as Cheque_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            // Gives the extra menu items the same view model instance, so their commands and the
            // hooks share one state.
            this.MenuEstornarBaixa.DataContext = this.DataContext;
            this.MenuDevolver.DataContext = this.DataContext;
            this.MenuEstornarDevolucao.DataContext = this.DataContext;
            this.MenuInutilizar.DataContext = this.DataContext;

            // A user who may view cheques but not change them sees the Alterar button as
            // Visualizar with an eye icon. Only the label and icon change here.
            if (!Sessao.Current.PermiteAcesso(NivelAcessoBll.NivChequeAlterar) && Sessao.Current.PermiteAcesso(NivelAcessoBll.NivChequeVisualizar))
            {
                this.BtnAlterar_Icone.Kind = MaterialDesignThemes.Wpf.PackIconKind.Eye;
                this.BtnAlterar_Texto.Text = "Visualizar";
            }

            // Created here and not in the constructor, so it exists before any cadastro tab can be
            // opened from this window.
            this.AbasAguardando = new List<string>();

            // The tab host raises this for every tab that closes. AoFecharUmaAba reacts only to
            // the ones this window opened.
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

            // Opening with a Pessoa as the last tag gives a person-focused view: that person as
            // filter, pending cheques only, period index 5 (no date bounds) and the extra filter
            // panel expanded. The search then runs immediately.
            if (PantherTabs.Instancia.LastTag is Pessoa)
            {
                (this.DataContext as Cheque_ViewModel).FiltroPessoa = PantherTabs.Instancia.LastTag as Pessoa;
                this.ChbSomentePendentes.IsChecked = true;
                this.CmbPeriodo.SelectedIndex = 5;

                // The panel was collapsed at the top of this method, so this toggle expands it.
                this.BtnMaisFiltro_Click(sender, e);

                (this.DataContext as Cheque_ViewModel).PesquisarCommand.Execute(null);
            }
        }

        /// <summary>
        /// Keyboard shortcuts: F5 registers, F6 selects, Esc leaves and F7 writes off. A key acts
        /// only while its button is visible and enabled, so the shortcuts follow the same mode
        /// rules as the buttons. Handled starts true and is reset only when no shortcut matched, so
        /// other keys still reach the focused control.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;

            if (e.Key == Key.F5 && this.BtnCadastrar.IsVisible && this.BtnCadastrar.IsEnabled)
            {
                this.BtnCadastrar_Click(this.BtnCadastrar, e);
            }
            else if (e.Key == Key.F6 && this.BtnSelecionar.IsVisible && this.BtnSelecionar.IsEnabled)
            {
                this.BtnSelecionar_Click(this.BtnSelecionar, e);
            }
            else if (e.Key == Key.Escape && this.BtnSair.IsVisible && this.BtnSair.IsEnabled)
            {
                this.BtnSair_Click(this.BtnSair, e);
            }
            else if (e.Key == Key.F7 && this.BtnBaixar.IsVisible && this.BtnBaixar.IsEnabled)
            {
                // Passes the original sender, unlike the other shortcuts. BtnBaixar_Click never
                // reads its sender.
                this.BtnBaixar_Click(sender, e);
            }
            else
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// Id of the tab hosting this window; null when the window is shown as a dialog. It decides
        /// which buttons are visible and how BtnSair_Click closes the window.
        /// </summary>
        public string AbaUuid { get; set; }
        /// <summary>
        /// Ids of cadastro tabs opened from this window that have not closed yet. Ids are added in
        /// BtnCadastrar_Click and removed in AoFecharUmaAba.
        /// </summary>
        public List<string> AbasAguardando { get; set; }

        /// <summary>
        /// Runs for every tab closed anywhere. Texto carries the id of the closed tab. Only for an
        /// id this window opened does it search again, drop the id and return focus to the period
        /// box. That way a cheque saved in that tab shows up in the list. Other closes are ignored.
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            var s = (e as PantherEventArgs).Texto;

            if (this.AbasAguardando.Contains(s))
            {
                (this.DataContext as Cheque_ViewModel).PesquisarCommand.Execute(null);

                this.AbasAguardando.Remove(s);
                this.CmbPeriodo.SetarFoco();
            }
        }

        /// <summary>
        /// Raised by the view model before each command, and ComandoExecutado tells which command
        /// it is. For the four confirmation branches, a No answer sets ComandoCancelado, and
        /// DepoisExecutarComando then returns without doing anything.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var contexto = (Cheque_ViewModel)sender;

            // Dispatcher.Invoke runs the delegate on the UI thread and waits for it. The grid
            // selection is therefore already copied into the view model when the hook returns,
            // whatever thread raised it.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                new Action(() =>
                {
                    // Before any command other than Baixar runs, the grid's highlighted row
                    // becomes ChequeSelecionado. Those commands therefore see the highlighted row,
                    // not the checked ones.
                    if (this.GradeResultado.SelectedItem != null && contexto.ComandoExecutado != contexto.BaixarCommand)
                    {
                        contexto.ChequeSelecionado = (Cheque)(this.GradeResultado.SelectedItem as ClasseSource).Content;
                    }
                })
            );

            if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                // The highlighted cheque's id is saved to ChequeId and ChequeSelecionado is
                // cleared. The selection can then be restored by id once the results are rebuilt.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(() =>
                    {
                        this.ChequeId = contexto.ChequeSelecionado?.Id;
                        contexto.ChequeSelecionado = null;

                        // Each period index fills only its own pair of bounds and sets every other
                        // pair to null: 0 Lançamento, 1 Data do Cheque, 2 Vencimento, 3 Baixa, 4
                        // Compensado. Index 5 ("Nenhum") leaves all date bounds null. An empty
                        // date picker leaves its bound null.
                        contexto.FiltroLancamentoDataI = this.CmbPeriodo.SelectedIndex != 0 ? (DateTime?)null : this.TxtFiltroDataI.SelectedDate?.Date;
                        // AddHours(23.999) moves the end bound to 23:59:56.4 of the chosen day,
                        // because 0.999 h is 59 min 56.4 s. A record stamped during the afternoon
                        // of that day still falls inside the range.
                        contexto.FiltroLancamentoDataF = this.CmbPeriodo.SelectedIndex != 0 ? (DateTime?)null : this.TxtFiltroDataF.SelectedDate?.Date.AddHours(23.999);

                        contexto.FiltroDataChequeI = this.CmbPeriodo.SelectedIndex != 1 ? (DateTime?)null : this.TxtFiltroDataI.SelectedDate?.Date;
                        contexto.FiltroDataChequeF = this.CmbPeriodo.SelectedIndex != 1 ? (DateTime?)null : this.TxtFiltroDataF.SelectedDate?.Date.AddHours(23.999);

                        contexto.FiltroVencimentoI = this.CmbPeriodo.SelectedIndex != 2 ? (DateTime?)null : this.TxtFiltroDataI.SelectedDate?.Date;
                        contexto.FiltroVencimentoF = this.CmbPeriodo.SelectedIndex != 2 ? (DateTime?)null : this.TxtFiltroDataF.SelectedDate?.Date.AddHours(23.999);

                        contexto.FiltroDataHoraBaixaI = this.CmbPeriodo.SelectedIndex != 3 ? (DateTime?)null : this.TxtFiltroDataI.SelectedDate?.Date;
                        contexto.FiltroDataHoraBaixaF = this.CmbPeriodo.SelectedIndex != 3 ? (DateTime?)null : this.TxtFiltroDataF.SelectedDate?.Date.AddHours(23.999);

                        contexto.FiltroDataHoraCompensadoI = this.CmbPeriodo.SelectedIndex != 4 ? (DateTime?)null : this.TxtFiltroDataI.SelectedDate?.Date;
                        contexto.FiltroDataHoraCompensadoF = this.CmbPeriodo.SelectedIndex != 4 ? (DateTime?)null : this.TxtFiltroDataF.SelectedDate?.Date.AddHours(23.999);
                    })
                );
            }
            else if (contexto.ComandoExecutado == contexto.EstornarBaixaCommand)
            {
                // Actions started from the extra menu ask for confirmation before they run. This
                // one reverses a write-off.
                contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show(@"Deseja estornar a baixa deste cheque?", "Estornar baixa",
                                                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;
            }
            else if (contexto.ComandoExecutado == contexto.DevolverCommand)
            {
                contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show(@"Deseja lançar a devolução deste cheque?", "Lançar devolução",
                                                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;
            }
            else if (contexto.ComandoExecutado == contexto.EstornarDevolucaoCommand)
            {
                contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show(@"Deseja estornar a devolução deste cheque?", "Estornar devolução",
                                                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;
            }
            else if (contexto.ComandoExecutado == contexto.InutilizarChequeCommand)
            {
                contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show(
                    "Deseja inutilizar esse cheque?" + Environment.NewLine +
                    "O sistema vai gerar um novo financeiro e estornar as comissões." + Environment.NewLine +
                    "Essa operação NÃO pode ser desfeita.", "Inutilizar cheque",
                                                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;
            }
        }

        /// <summary>
        /// Raised after each command, and the order of the checks matters. A cancelled command
        /// returns silently, and a failed one shows RespostaComando. Only a successful command
        /// reaches the per-command branches: rebind after a search, search again after a state
        /// change, print the receipt after a transfer, and open the generated movements after a
        /// batch write-off.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = (Cheque_ViewModel)sender;

            if (contexto.ComandoCancelado)
            {
                return;
            }
            else if (!contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(() =>
                    {
                        // idx stays 0 unless a saved ChequeId points elsewhere. For an empty list
                        // the guard below skips the focusing steps.
                        int idx = 0;

                        // The 'only pending' box is applied to the returned list by keeping every
                        // cheque whose status is not Compensado. Cheques is replaced with the
                        // reduced list, so the grid, count and total all match it.
                        if (this.ChbSomentePendentes.IsChecked.Value)
                        {
                            contexto.Cheques = contexto.Cheques.FindAll(ch => ch.Status != StatusCheque.Compensado);
                        }

                        // Each cheque is wrapped in a ClasseSource, whose Checado flag is what the
                        // check boxes, Space toggling and the action buttons read.
                        GradeResultado.ItemsSource = ClasseSource.GetSource(contexto.Cheques);
                        if (contexto.Cheques.Any())
                        {
                            idx = 0;
                        }
                        // If the previously highlighted cheque is still in the results, its
                        // position is used; for example, ChequeId 42 found at position 3 gives idx
                        // 3. If it is gone, FindIndex returns -1, which clears the selection.
                        if (this.ChequeId.HasValue && this.ChequeId.Value > 0)
                        {
                            idx = contexto.Cheques.FindIndex((v) => v.Id == this.ChequeId.Value);
                        }
                        GradeResultado.SelectedIndex = idx;

                        // Guarded because Items[idx] would throw for -1 or for an empty list.
                        // Focusing the grid and setting CurrentCell to column 1 of that row puts
                        // the keyboard cursor on the restored row.
                        if (contexto.Cheques.Count > idx && idx > -1)
                        {
                            GradeResultado.Focus();
                            GradeResultado.CurrentCell = new DataGridCellInfo(GradeResultado.Items[idx], GradeResultado.Columns[1]);
                            GradeResultado.BeginEdit();
                            GradeResultado.CommitEdit();
                        }

                        // Count uses N0 and total uses C2, both formatted with the current
                        // culture. An empty result shows a count of 0 and a zero total.
                        LblQuantidade.Text = "Quantidade: " + contexto.Cheques.Count().ToString("N0");
                        LblValor.Text = "Valor: " + contexto.Cheques.Sum(c => c.Valor).ToString("C2"); ;
                    })
                );
            }
            else if (contexto.ComandoExecutado == contexto.BaixarCommand ||
                    contexto.ComandoExecutado == contexto.EstornarBaixaCommand ||
                    contexto.ComandoExecutado == contexto.DevolverCommand ||
                    contexto.ComandoExecutado == contexto.EstornarDevolucaoCommand ||
                    contexto.ComandoExecutado == contexto.InutilizarChequeCommand)
            {
                // Searches again after each state-changing command. The search passes through both
                // hooks, so the period filters are read again and the highlighted cheque is
                // restored.
                contexto.PesquisarCommand.Execute(null);
            }
            else if (contexto.ComandoExecutado == contexto.TransferirCommand)
            {
                // IsBusy stays true while the receipt loop runs. The receipt prints at least once
                // and prints again each time the user answers anything other than No. The list is
                // then refreshed.
                contexto.IsBusy = true;

                // Read back from the CommandHandler as the cheque list and the destination Conta,
                // matching the two values BtnTransferirCheque_Click passes to its Execute.
                var cheques = (List<Cheque>)(contexto.TransferirCommand as CommandHandler).Parametro1;
                var caixadestino = (Conta)(contexto.TransferirCommand as CommandHandler).Parametro2;

                do
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(() =>
                    {
                        using (var r = new ChequeRpt())
                        {
                            r.ImprimirTransferencia(cheques, caixadestino);
                        }
                    }));
                } while (LorlarenMessageBox.LorlarenBox.Show(@"Deseja reimprimir o recibo?", "Reimprimir",
                                                MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.No);

                contexto.IsBusy = false;
                contexto.PesquisarCommand.Execute(null);
            }
            else if (contexto.ComandoExecutado == contexto.BaixarLoteCommand)
            {
                // The batch write-off leaves its account movements in Tag. When they are present
                // they open in a movement listing tab and the list is searched again. A null Tag
                // skips both, including the refresh.
                var movimentacoes = contexto.Tag as List<ContaMovimentacao>;

                if (movimentacoes != null)
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                               new Action(() =>
                               {
                                   PantherTabs.Instancia.AbrirAba(typeof(ContaMovimentacaoListagem_Window), "Baixa em Lote - Cheques",
                                       movimentacoes);
                               })
                    );

                    contexto.PesquisarCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// Toggles the extra filter panel and flips the chevron and label to match. OnInitialized
        /// also calls it, while the panel is collapsed, to open it.
        /// </summary>
        private void BtnMaisFiltro_Click(object sender, RoutedEventArgs e)
        {
            var state = !PanelMaisFiltros.IsVisible;

            this.PanelMaisFiltros.Visibility = state ? Visibility.Visible : Visibility.Collapsed;
            this.ImgMaisFiltro.Kind = state ? MaterialDesignThemes.Wpf.PackIconKind.ChevronUp : MaterialDesignThemes.Wpf.PackIconKind.ChevronDown;
            this.LblMaisFiltro.Text = state ? "Menos Filtros" : "Mais Filtros";
        }

        /// <summary>
        /// Shared PreviewKeyDown handler; sender tells the controls apart. Delete clears the
        /// status, person or caixa filter. F3 on the person or caixa box opens that picker. Space
        /// on the grid toggles the check of the highlighted row. Any other key or control stays
        /// unhandled.
        /// </summary>
        private void CmbPeriodo_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            if (sender == this.CmbStatus && e.Key == Key.Delete)
            {
                (this.DataContext as Cheque_ViewModel).FiltroStatus = null;
            }
            else if (sender == this.TxtPessoaFiltro && e.Key == Key.Delete)
            {
                (this.DataContext as Cheque_ViewModel).FiltroPessoa = null;
            }
            else if (sender == this.TxtCaixaLocalizacaoFiltro && e.Key == Key.Delete)
            {
                (this.DataContext as Cheque_ViewModel).FiltroCaixaLocalizacao = null;
            }
            else if (sender == this.TxtPessoaFiltro && e.Key == Key.F3)
            {
                // Passes the text box as sender. Button_Click treats either the text box or its
                // button as a request for the same picker.
                this.Button_Click(this.TxtPessoaFiltro, e);
            }
            else if (sender == this.TxtCaixaLocalizacaoFiltro && e.Key == Key.F3)
            {
                this.Button_Click(this.TxtCaixaLocalizacaoFiltro, e);
            }
            else if (sender == this.GradeResultado && e.Key == Key.Space && this.GradeResultado.SelectedItem != null && this.GradeResultado.SelectedItem is ClasseSource)
            {
                (this.GradeResultado.SelectedItem as ClasseSource).Checado = !(this.GradeResultado.SelectedItem as ClasseSource).Checado;
            }
            else
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// Shared click handler for the person picker, the caixa picker and Imprimir, told apart by
        /// sender. Pickers open modally and return their choice in Tag. A null Tag, meaning closed
        /// without a choice, leaves the current filter unchanged.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var contexto = (Cheque_ViewModel)DataContext;

            if (sender == this.TxtPessoaFiltro || sender == this.BtnPessoaFiltro)
            {
                var PessoaListagem = new PessoaListagem_Window()
                {
                    SomenteAtivos = false
                };

                PessoaListagem.ShowDialog();

                if (PessoaListagem.Tag != null)
                {
                    contexto.FiltroPessoa = (Pessoa)PessoaListagem.Tag;
                }
            }
            else if (sender == this.TxtCaixaLocalizacaoFiltro || sender == this.BtnCaixaLocalizacaoFiltro)
            {
                // Only Caixa-type accounts are offered for the location filter.
                var caixaListagem = new ContaListagem_Window() { TipoFiltro = TipoConta.Caixa };

                caixaListagem.ShowDialog();

                if (caixaListagem.Tag != null)
                {
                    contexto.FiltroCaixaLocalizacao = (Conta)caixaListagem.Tag;
                }
            }
            else if (sender == this.BtnImprimir)
            {
                // Prints only checked rows. GetItemsOrdenados takes them in the grid's current
                // display order, so the report keeps the order the user sorted by.
                if (contexto.IsBusy) return;

                var lista = ClasseSource.GetContent<Cheque>(this.GradeResultado.Items.GetItemsOrdenados<ClasseSource>().Where(x => x.Checado));

                using (var r = new Reports.ReportClass.ChequeRpt())
                {
                    var filtros = string.Empty;

                    // The filter text comes from the bounds stored by the last search, not from
                    // the date pickers, so the header describes that search. A bound that the last
                    // search left empty prints as blank.
                    if (this.CmbPeriodo.SelectedIndex == 0)
                    {
                        filtros += string.Format("Lançamento: {0:dd/MM/yyyy} a {1:dd/MM/yyyy} | ",
                            contexto.FiltroLancamentoDataI, contexto.FiltroLancamentoDataF);
                    }
                    if (this.CmbPeriodo.SelectedIndex == 1)
                    {
                        filtros += string.Format("Data do Cheque: {0:dd/MM/yyyy} a {1:dd/MM/yyyy} | ",
                            contexto.FiltroDataChequeI, contexto.FiltroDataChequeF);
                    }
                    if (this.CmbPeriodo.SelectedIndex == 2)
                    {
                        filtros += string.Format("Vencimento: {0:dd/MM/yyyy} a {1:dd/MM/yyyy} | ",
                            contexto.FiltroVencimentoI, contexto.FiltroVencimentoF);
                    }
                    if (this.CmbPeriodo.SelectedIndex == 3)
                    {
                        filtros += string.Format("Baixa: {0:dd/MM/yyyy} a {1:dd/MM/yyyy} | ",
                            contexto.FiltroDataHoraBaixaI, contexto.FiltroDataHoraBaixaF);
                    }
                    if (this.CmbPeriodo.SelectedIndex == 4)
                    {
                        filtros += string.Format("Compensado: {0:dd/MM/yyyy} a {1:dd/MM/yyyy} | ",
                            contexto.FiltroDataHoraCompensadoI, contexto.FiltroDataHoraCompensadoF);
                    }
                    if (this.CmbPeriodo.SelectedIndex == 5)
                    {
                        filtros += "Periodo: Nenhum | ";
                    }

                    // Each active filter appends 'Label: value | '. Trim() below removes only the
                    // trailing space, so a period-less print with no other filter ends as
                    // 'Periodo: Nenhum |'.
                    if (contexto.FiltroStatus != null)
                    {
                        filtros += "Status: " + contexto.FiltroStatus.GetEnumDescription() + " | ";
                    }
                    if (contexto.FiltroCaixaLocalizacao?.Id > 0)
                    {
                        filtros += "Tipo: " + contexto.FiltroCaixaLocalizacao.Nome + " | ";
                    }
                    if (contexto.FiltroPessoa?.Id > 0)
                    {
                        filtros += "Tipo: " + contexto.FiltroPessoa.RazaoSocial + " | ";
                    }
                    if (contexto.FiltroTitularNome.IsNotNull())
                    {
                        filtros += "Titular (Nome): " + contexto.FiltroTitularNome + " | ";
                    }
                    if (contexto.FiltroNumeroCheque.IsNotNull())
                    {
                        filtros += "Cheque Número: " + contexto.FiltroNumeroCheque + " | ";
                    }
                    if (contexto.FiltroTitularCnpj.IsNotNull())
                    {
                        filtros += "Titular (CPF / CNPJ): " + contexto.FiltroTitularCnpj + " | ";
                    }
                    if (contexto.FiltroBanco.IsNotNull())
                    {
                        filtros += "Banco: " + contexto.FiltroBanco + " | ";
                    }
                    if (contexto.FiltroAgencia.IsNotNull())
                    {
                        filtros += "Agência: " + contexto.FiltroAgencia + " | ";
                    }
                    if (contexto.FiltroConta.IsNotNull())
                    {
                        filtros += "Conta: " + contexto.FiltroConta + " | ";
                    }
                    if (contexto.FiltroObservacao.IsNotNull())
                    {
                        filtros += "Observação: " + contexto.FiltroObservacao + " | ";
                    }

                    // Title and filter line are set as report parameters before the output action
                    // is chosen.
                    r.SetarParametro("Titulo", "Listagem de Cheque");
                    r.SetarParametro("Filtros", filtros.Trim());

                    var acao = FuncoesDesktop.GetAcaoRelatorio();

                    // Cancelling the output choice leaves before anything is printed. PDF asks the
                    // user for a file path, and cancelling that dialog leaves too; e-mail gets a
                    // new PDF path that is attached below.
                    if (acao == AcaoRelatorio.Cancelar)
                    {
                        return;
                    }
                    else if (acao == AcaoRelatorio.ExportarPdf)
                    {
                        r.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                        if (Funcoes.IsNull(r.PathExportar)) return;
                    }
                    else if (acao == AcaoRelatorio.EnviarEmail)
                    {
                        r.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail("Cheque");
                    }

                    // The chosen action travels with the report. Visualizar opens the prepared
                    // file in a viewer tab. EnviarEmail opens an e-mail tab with the exported PDF
                    // attached and the company's trade name in the subject.
                    r.Acao = acao;
                    r.ImprimirMovimentacoes(lista);

                    if (r.Acao == AcaoRelatorio.Visualizar)
                    {
                        PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), "Cheque - Relatório", r.PathPrepared);
                    }
                    else if (acao == AcaoRelatorio.EnviarEmail)
                    {
                        var objEmail = new Email_Window.AtributosEnvioEmail();
                        objEmail.Assunto = "[" + Sessao.Current.Acesso.Empresa.NomeFantasia + "] Cheque";
                        objEmail.Anexos = new List<string>() { r.PathExportar };

                        PantherTabs.Instancia.AbrirAba(typeof(Email_Window), "Enviar Email - Cheque", objEmail);
                    }
                }
            }
        }

        /// <summary>
        /// Header check box: copies its state to every row wrapper, so all rows are checked or
        /// unchecked at once. The ?. skips this when no search has bound a list yet.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            (GradeResultado.ItemsSource as List<ClasseSource>)?.ForEach(f =>
            {
                f.Checado = (sender as CheckBox).IsChecked.Value;
            });
        }

        /// <summary>
        /// Handles both new and edit, and the sender decides which. BtnAlterar needs a cheque and
        /// passes it to the cadastro tab. Any other sender opens the tab empty. If no row is
        /// highlighted, ChequeSelecionado keeps whatever value it already had.
        /// </summary>
        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            var contexto = (Cheque_ViewModel)this.DataContext;

            if (this.GradeResultado.SelectedItem != null)
            {
                contexto.ChequeSelecionado = (Cheque)(this.GradeResultado.SelectedItem as ClasseSource).Content;
            }

            if (sender == BtnAlterar && contexto.ChequeSelecionado == null)
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // The new tab's id is stored so that its close, seen in AoFecharUmaAba, refreshes this
            // list.
            var abaUuid = PantherTabs.Instancia.AbrirAba(typeof(ChequeCadastro_Window), null, sender == BtnAlterar ? contexto.ChequeSelecionado : null);
            this.AbasAguardando.Add(abaUuid);
        }

        /// <summary>
        /// Writes off the checked cheques. IsBusy guards against re-entry, and the finally block
        /// clears it on every exit path, including early returns. One checked cheque goes through a
        /// movement dialog and then BaixarCommand. Several go through an account choice and then
        /// BaixarLoteCommand.
        /// </summary>
        private void BtnBaixar_Click(object sender, RoutedEventArgs e)
        {
            var contexto = (Cheque_ViewModel)this.DataContext;

            if (contexto.IsBusy) return;

            try
            {
                contexto.IsBusy = true;

                // The permission check happens after IsBusy is set, so a refusal still passes
                // through the finally that clears it.
                if (!Sessao.Current.PermiteAcesso(NivelAcessoBll.NivChequeBaixar))
                {
                    LorlarenMessageBox.LorlarenBox.Show("O usuário logado não tem permisssão para executar esta ação", "Operação não permitida",
                                            MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                #region

                // The Where is deferred, so it is evaluated again by Any, Count and First below.
                // All of them see the same Checado flags while this method runs.
                var lista = (this.GradeResultado.ItemsSource as List<ClasseSource> ?? new List<ClasseSource>()).Where(x => x.Checado);

                if (!lista.Any())
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione ao menos um registro para baixar", "Operação não realizada",
                                            MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                if (lista.Count() == 1)
                {
                    if (LorlarenMessageBox.LorlarenBox.Show(@"Deseja baixar o cheque selecionado?", "Baixar cheque",
                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        return;
                    }

                    contexto.ChequeSelecionado = (Cheque)lista.First().Content;

                    // Only Aberto or Devolvido cheques can be written off. The cheque is then
                    // reloaded from the database with CargaBusca.Completa, and that reloaded copy
                    // fills the movement fields.
                    if (contexto.ChequeSelecionado == null || (contexto.ChequeSelecionado.Status != StatusCheque.Aberto && contexto.ChequeSelecionado.Status != StatusCheque.Devolvido))
                    {
                        LorlarenMessageBox.LorlarenBox.Show("O status do cheque selecionado não permite a baixa", "Não é possível baixar",
                                                MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }

                    using (var c = new Conexao())
                    {
                        contexto.ChequeSelecionado = new ChequeDal(c).Carregar(contexto.ChequeSelecionado.Id, CargaBusca.Completa);
                    }

                    var movimentacao = new ContaMovimentacao()
                    {
                        IdEmpresa = contexto.ChequeSelecionado.IdEmpresa,
                        IsFiscal = contexto.ChequeSelecionado.IsFiscal,
                        PlanoConta = contexto.ChequeSelecionado.PlanoConta,
                        Valor = contexto.ChequeSelecionado.Valor,
                        Documento = "Cheque " + contexto.ChequeSelecionado.Numero,
                        IsConciliado = false,
                        Observacao = string.Format("Baixa do cheque {0} do titular {1}. Id {2}", contexto.ChequeSelecionado.Numero, contexto.ChequeSelecionado.TitularNome, contexto.ChequeSelecionado.Id)
                    };

                    // The prepared movement reaches the dialog through the shared LastTag. The
                    // dialog is set not to save it and not to allow a value change. Closing the
                    // dialog with a null Tag aborts the write-off.
                    PantherTabs.Instancia.LastTag = movimentacao;

                    var window = new ContaMovimentacaoCadastro_Window()
                    {
                        GravarMovimentacao = false,
                        BloquearAlterarValor = true
                    };

                    window.ShowDialog();

                    if (window.Tag == null) return;

                    contexto.IsBusy = false;

                    // The movement is the command parameter. AntesExecutarComando does not
                    // overwrite ChequeSelecionado for BaixarCommand, so the cheque reloaded above
                    // is the one written off, whatever row is highlighted.
                    contexto.BaixarCommand.Execute(movimentacao);
                }
                else
                {
                    contexto.IsBusy = false;
                    var listaCheque = ClasseSource.GetContent<Cheque>(lista).ToList();

                    // Every checked cheque must be Aberto or Devolvido. One other status blocks
                    // the whole batch.
                    if (listaCheque.Where(c => c.Status != StatusCheque.Aberto && c.Status != StatusCheque.Devolvido).Count() > 0)
                    {
                        LorlarenMessageBox.LorlarenBox.Show("Selecione apenas cheques Abertos ou Devolvidos", "Não é possível baixar",
                                                MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    else
                    {
                        // Any account type may be picked here. The user must still be allowed to
                        // register movements in it, or the batch stops before BaixarLoteCommand
                        // runs.
                        var caixa = new ContaListagem_Window();
                        caixa.ShowDialog();

                        if (caixa.Tag == null) return;

                        contexto.ContaBaixaLote = (Conta)caixa.Tag;

                        if (!ContaPermissaoBll.PermiteCadastrar(contexto.ContaBaixaLote, Sessao.Current.Acesso.Usuario))
                        {
                            LorlarenMessageBox.LorlarenBox.Show(string.Format("O seu usuário não tem permissão para cadastrar movimentações na conta/caixa {0}", contexto.ContaBaixaLote.Id),
                                "Permissão negada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return;
                        }

                        contexto.BaixarLoteCommand.Execute(listaCheque);
                    }
                }
                #endregion
            }
            finally
            {
                contexto.IsBusy = false;
            }
        }

        /// <summary>
        /// Returns the dialog result: checked cheques go into Tag and the window closes. Zero
        /// checked is refused. With SelecionarVarios false, more than one is refused and Tag holds
        /// a single Cheque; otherwise it holds the whole checked collection.
        /// </summary>
        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            if ((this.DataContext as Cheque_ViewModel).IsBusy) return;

            var lista = ClasseSource.GetContent<Cheque>((this.GradeResultado.ItemsSource as List<ClasseSource> ?? new List<ClasseSource>()).Where(x => x.Checado));

            if (!lista.Any())
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione ao menos um registro para continuar", "Nenhum registro selecionada",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (this.SelecionarVarios)
            {
                this.Tag = lista;
            }
            else
            {
                if (lista.Count() > 1)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione apenas um registro para continuar", "Nenhum registro selecionada",
                        MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                this.Tag = lista.FirstOrDefault();
            }

            this.Close();
        }

        private void BtnOutrasOpcoes_Click(object sender, RoutedEventArgs e)
        {
            // Opens the button's context menu on a normal click instead of only on right click.
            this.BtnOutrasOpcoes.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Transfers the checked cheques to another caixa. All of them must share the first
        /// cheque's current caixa, compared by Id. An active caixa is then chosen as the
        /// destination. TransferirCommand receives the list and that caixa, and
        /// DepoisExecutarComando prints the receipt afterwards.
        /// </summary>
        private void BtnTransferirCheque_Click(object sender, RoutedEventArgs e)
        {
            var contexto = (Cheque_ViewModel)this.DataContext;

            if (contexto.IsBusy) return;

            var lista = ClasseSource.GetContent<Cheque>((this.GradeResultado.ItemsSource as List<ClasseSource> ?? new List<ClasseSource>()).Where(x => x.Checado));

            #region
            if (!lista.Any())
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione ao menos um registro para continuar", "Nenhum registro selecionada",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            var caixaOrigem = lista.FirstOrDefault().CaixaLocalizacao;

            if (lista.Where(c => c.CaixaLocalizacao.Id != caixaOrigem.Id).Any())
            {
                LorlarenMessageBox.LorlarenBox.Show("A origem dos cheques devem ser de apenas um caixa", "Processo não executado",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            var caixa = new ContaListagem_Window()
            {
                SomenteAtivos = true,
                TipoFiltro = TipoConta.Caixa
            };

            caixa.ShowDialog();

            // A null Tag means the destination picker closed without a choice, and nothing is
            // transferred.
            if (caixa.Tag == null) return;

            (contexto.TransferirCommand as CommandHandler).Execute(lista, (Conta)caixa.Tag);
            #endregion
        }

        /// <summary>
        /// Dialog mode, with no AbaUuid, closes the window itself. Inside a tab, the window asks
        /// the tab host to close its tab by id.
        /// </summary>
        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            if (Funcoes.IsNull(this.AbaUuid))
                this.Close();
            else
                PantherTabs.Instancia.FecharAba(this.AbaUuid);
        }
    }
}
