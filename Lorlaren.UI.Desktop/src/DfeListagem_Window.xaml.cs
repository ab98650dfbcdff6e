/*
 * Drives a list window for electronic fiscal documents (DFe), either own-issued or third-party,
 * depending on the tab tag read when it initializes. OnInitialized picks the view model,
 * subscribes to its before- and after-command events, and shows or hides columns and panels to
 * suit that kind. User actions either run view-model commands or open picker dialogs and other
 * tabs. AntesExecutarComando confirms or gathers input before a command, and DepoisExecutarComando
 * reacts after it: it reloads the grid, reports results, opens follow-up tabs or prints. The
 * window's Tag carries data in two ways: it holds the result returned to an opener, and it passes
 * freshly emitted documents from the emit handler to the batch-print handler.
 */
using MahApps.Metro.Controls;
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
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class DfeListagem_Window : MetroWindow, IPantherWindow
    {
        /// <summary>
        /// When true, the selection button returns every checked row as a List&lt;Dfe&gt;. When
        /// false, it returns only the highlighted Dfe. OnInitialized sets it to false for the
        /// pending-stock-entry mode.
        /// </summary>
        public bool SelecionarVarios { get; set; } = true;
        /// <summary>
        /// Remembers the Id of the row that was selected before a search, so the same row can be
        /// selected again afterwards. A value of -1 or null means no row was remembered, and the
        /// first row is selected instead.
        /// </summary>
        private long? _DfeId = -1;

        public DfeListagem_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model must exist before the event subscriptions and before any of the
        /// visibility switches below, because all of them read from DataContext.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // A boolean true in the shared LastTag selects the own-issuance view model. Anything
            // else, including null or a non-bool value, selects the third-party view model.
            if (PantherTabs.Instancia.LastTag is bool && (bool)PantherTabs.Instancia.LastTag)
                DataContext = new DfePropria_ViewModel();
            else
                DataContext = new DfeTerceiro_ViewModel();
            (DataContext as Dfe_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (DataContext as Dfe_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            // In pending-stock-entry mode, the pending filter is set and a search runs at once.
            // The window then works in single-selection mode.
            if (PantherTabs.Instancia.LastTag2 != null && PantherTabs.Instancia.LastTag2.ToString() == "entrada_pendente")
            {
                (DataContext as DfeTerceiro_ViewModel).FiltroIsEntradaPendenteEstoque = true;
                (DataContext as DfeTerceiro_ViewModel).PesquisarCommand.Execute(null);
                SelecionarVarios = false;
            }

            // The extra-filters panel always starts collapsed. Its icon and label must match that
            // state, because BtnMaisMenosFiltros_Click toggles all three together.
            PanelMaisFiltros1.Visibility = Visibility.Collapsed;
            ImageMaisMenosFiltros.Kind = MaterialDesignThemes.Wpf.PackIconKind.Filter;
            TextMaisMenosFiltros.Text = "Mais Filtros";

            // Own-issued documents show the item description column and the status column.
            // Third-party documents show the product name column, the grand total and the
            // transport-document column.
            GrdItemProdutoDescricao.Visibility = (DataContext as Dfe_ViewModel).IsEmissaoPropria ? Visibility.Visible : Visibility.Collapsed;
            GrdItemProdutoNome.Visibility = (DataContext as Dfe_ViewModel).IsNotEmissaoPropria ? Visibility.Visible : Visibility.Collapsed;
            GradeTotalGeral.Visibility = (DataContext as Dfe_ViewModel).IsNotEmissaoPropria ? Visibility.Visible : Visibility.Collapsed;
            ChbSelecao.Visibility = SelecionarVarios ? Visibility.Visible : Visibility.Collapsed;
            DgvStatus.Visibility = (DataContext as Dfe_ViewModel).IsEmissaoPropria ? Visibility.Visible : Visibility.Collapsed;
            DgvConhecimento.Visibility = (DataContext as Dfe_ViewModel).IsNotEmissaoPropria ? Visibility.Visible : Visibility.Collapsed;

            // Context menu items do not inherit DataContext from the window's visual tree in WPF.
            // They are pointed at the view model explicitly so their command bindings resolve.
            MenuAlterarDocumento.DataContext = DataContext;
            MenuExcluirDocumento.DataContext = DataContext;
            MenuCancelarDocumento.DataContext = DataContext;
            MenuExportarXmls.DataContext = DataContext;
            MenuGerarFatura.DataContext = DataContext;
            MenuConhecimentoTransporte.DataContext = DataContext;
            MenuEntradaEstoque.DataContext = DataContext;
            // The maintenance buttons start switched on only when AbaUuid has a value, that is,
            // when the window is hosted in a tab.
            ToogleBotoesManutencao.IsChecked = Funcoes.IsNotNull(AbaUuid);
            PnlTotalSelecionadoProprio.Visibility = (DataContext as Dfe_ViewModel).IsEmissaoPropria ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// F6 runs the selection and Escape runs the exit. Handled is reset to false at the end, so
        /// after either action the key event still continues to route.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            if (e.Key == Key.F6)
                BtnSelecionar_Click(sender, e);
            else if (e.Key == Key.Escape)
                BtnSair_Click(sender, e);
            e.Handled = false;
        }

        /// <summary>
        /// Null when the window was opened as a dialog. BtnSair_Click uses this to decide between
        /// Close and closing the tab.
        /// </summary>
        public string AbaUuid { get; set; }

        public List<string> AbasAguardando { get; set; }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs before every command of the view model. Setting ComandoCancelado to true here stops
        /// the command, and DepoisExecutarComando then returns early.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            Dfe_ViewModel contexto = sender as Dfe_ViewModel;

            // Before a search, the selected Id is saved and the selection is cleared. A row with
            // Id 0 or lower is not remembered, so _DfeId stays -1.
            if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                _DfeId = -1;
                if (contexto.DfeSelecionado?.Id > 0)
                    _DfeId = contexto.DfeSelecionado.Id;
                contexto.DfeSelecionado = null;
            }
            else if (contexto.ComandoExecutado == contexto.ExcluirCommand)
            {
                // Choosing "No" cancels the deletion. Choosing "Yes" lets ExcluirCommand run.
                contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Deseja excluir este documento?", "Excluir DFe", MessageBoxButton.YesNo, MessageBoxImage.Warning, null) == MessageBoxResult.No;
            }
            else if (contexto is DfePropria_ViewModel && contexto.ComandoExecutado == (contexto as DfePropria_ViewModel).EmitirCommand)
            {
                // Only after the user confirms, the checked rows become the command's Tag, so
                // emission works on those documents. With no ItemsSource the list is empty.
                contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Deseja emitir o(s) documento(s) selecionado(s)?", "Emitir Documentos", MessageBoxButton.YesNo, MessageBoxImage.Warning, null) == MessageBoxResult.No;
                if (!contexto.ComandoCancelado)
                {
                    contexto.Tag = ClasseSource.GetContent<Dfe>((GradeResultado.ItemsSource as List<ClasseSource> ?? new List<ClasseSource>()).Where(f => f.Checado));
                }
            }
            else if (contexto is DfePropria_ViewModel && contexto.ComandoExecutado == (contexto as DfePropria_ViewModel).CancelarCommand)
            {
                // The justification is asked for only if nothing has cancelled the command
                // already. An empty or null answer cancels it, and any other text is handed to the
                // command through Tag.
                if (!contexto.ComandoCancelado)
                {
                    string justificativa = LorlarenMessageBox.LorlarenInputBox.Show("Informe a justificativa para o cancelamento (no mínimo 15 caracteres):", "Justificativa cancelamento", MessageBoxImage.Information);
                    if (Funcoes.IsNull(justificativa))
                    {
                        contexto.ComandoCancelado = true;
                        return;
                    }
                    contexto.Tag = justificativa;
                }
            }
        }

        /// <summary>
        /// The order of the else-if branches matters: ExcluirCommand is matched before the general
        /// own-issuance branch, and a cancelled or failed command never reaches any branch.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            Dfe_ViewModel contexto = sender as Dfe_ViewModel;

            if (contexto.ComandoCancelado)
                return;

            // On failure, the view model's RespostaComando text is shown and no follow-up action
            // runs.
            if (!contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Ação não executada", MessageBoxButton.OK, MessageBoxImage.Warning, null);
                return;
            }

            if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                // Dispatcher.Invoke runs the delegate on the UI thread at Background priority and
                // waits for it to finish. The grid is rebuilt from contexto.Dfes with every row
                // unchecked.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate {
                    int idx = 0;
                    GradeResultado.ItemsSource = ClasseSource.GetSource(contexto.Dfes, false);
                    // The saved row is looked up by Id. For example, if Id 57 is now the fourth
                    // document, idx becomes 3. If it is no longer listed, FindIndex gives -1 and
                    // nothing is selected. With no saved Id, idx stays 0 and the first row is
                    // selected.
                    if (_DfeId.HasValue && _DfeId.Value > 0)
                        idx = contexto.Dfes.FindIndex(v => v.Id == _DfeId.Value);
                    GradeResultado.SelectedIndex = idx;
                }));
            }
            else if (contexto.ComandoExecutado == contexto.ExportarDfeCommand)
            {
                // The warning box, and the Process.Start call on the command's Tag, both run only
                // when the export reported warnings.
                if (Funcoes.IsNotNull(contexto.AvisosComando))
                {
                    LorlarenMessageBox.LorlarenBox.Show(contexto.AvisosComando, "Avisos", MessageBoxButton.OK, MessageBoxImage.Warning, null);
                    System.Diagnostics.Process.Start(contexto.Tag.ToString());
                }
            }
            else if (contexto is DfeTerceiro_ViewModel && (contexto as DfeTerceiro_ViewModel).ComandoExecutado == (contexto as DfeTerceiro_ViewModel).GerarFaturasCommand)
            {
                // For third-party documents, invoicing opens the parcel-generation tab for
                // accounts payable, passing the selected document.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate {
                    PantherTabs.Instancia.AbrirAba(typeof(FaturaGerarParcelas_Window), "Contas a Pagar", FaturaTipo.ContasPagar, contexto.DfeSelecionado);
                }));
            }
            else if (contexto is DfeTerceiro_ViewModel && (contexto as DfeTerceiro_ViewModel).ComandoExecutado == (contexto as DfeTerceiro_ViewModel).ConhecimentoTransporteCommand)
            {
                // The transport-document tab receives whatever the command left in contexto.Tag.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate {
                    PantherTabs.Instancia.AbrirAba(typeof(ConhecimentoCadastro_Window), null, contexto.Tag);
                }));
            }
            else if (contexto.ComandoExecutado == contexto.ExcluirCommand)
            {
                // A successful deletion runs the search again. That search passes through
                // AntesExecutarComando, which remembers the current selection.
                contexto.PesquisarCommand.Execute(null);
            }
            else if (contexto is DfePropria_ViewModel)
            {
                if (contexto.ComandoExecutado == (contexto as DfePropria_ViewModel).EmitirCommand || contexto.ComandoExecutado == (contexto as DfePropria_ViewModel).ConsultarCommand || contexto.ComandoExecutado == (contexto as DfePropria_ViewModel).CancelarCommand)
                {
                    // Emission, status query and cancellation all report their result text in an
                    // information box before the grid is searched again.
                    LorlarenMessageBox.LorlarenBox.Show(contexto.AvisosComando, "", MessageBoxButton.OK, MessageBoxImage.Information, null);
                    if (contexto is DfePropria_ViewModel && contexto.ComandoExecutado == (contexto as DfePropria_ViewModel).EmitirCommand)
                    {
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate {
                            // The emitted documents are moved into the window's Tag. The
                            // batch-print handler reads them from there and skips its check of
                            // checked rows and their status.
                            Tag = contexto.Tag;
                            Button_Click(BtnImprimirSelecionados, new RoutedEventArgs());
                        }));
                    }
                    contexto.PesquisarCommand.Execute(null);
                }
            }
        }

        private void BtnMaisMenosFiltros_Click(object sender, RoutedEventArgs e)
        {
            // IsVisible is read after Visibility has been assigned, so the icon and label follow
            // the new state.
            PanelMaisFiltros1.Visibility = PanelMaisFiltros1.IsVisible ? Visibility.Collapsed : Visibility.Visible;
            ImageMaisMenosFiltros.Kind = PanelMaisFiltros1.IsVisible ? MaterialDesignThemes.Wpf.PackIconKind.FilterMinus : MaterialDesignThemes.Wpf.PackIconKind.Filter;
            TextMaisMenosFiltros.Text = PanelMaisFiltros1.IsVisible ? "Menos Filtros" : "Mais Filtros";
        }

        /// <summary>
        /// Resolves what was typed in the person box into a person filter when the box loses focus.
        /// It does nothing while the view model is busy.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            Dfe_ViewModel contexto = (Dfe_ViewModel)DataContext;
            if (contexto.IsBusy)
                return;

            if (sender == TxtPessoaId)
            {
                if (Funcoes.IsNotNull(TxtPessoaId.Text))
                {
                    Pessoa pessoa = null;
                    using (Conexao c = new Conexao())
                    {
                        // Text made only of digits, with spaces allowed around it, is first tried
                        // as a person Id. For example, "42" is looked up as Id 42.
                        if (Funcoes.OnlyNumber(TxtPessoaId.Text) == TxtPessoaId.Text.Trim())
                            pessoa = new PessoaDal(c).Carregar(Funcoes.StrToLongDef(TxtPessoaId.Text), CargaBusca.Simples);
                        string doc = Funcoes.OnlyNumber(TxtPessoaId.Text);
                        if (pessoa == null)
                        {
                            // If no person was found, an 11- or 14-digit number is tried as a
                            // document number. For example, "123.456.789-09" becomes "12345678909"
                            // and is searched that way. "42" is not searched again this way.
                            if (doc.Length == 11 || doc.Length == 14)
                                pessoa = new PessoaDal(c).Carregar(doc, CargaBusca.Simples);
                        }
                    }
                    if (pessoa != null)
                    {
                        // An inactive person is rejected and the filter is left unchanged.
                        if (!pessoa.IsAtivo)
                        {
                            LorlarenMessageBox.LorlarenBox.Show("A pessoa selecionado não está ativa", "Operação não realizada", MessageBoxButton.OK, MessageBoxImage.Warning, null);
                            return;
                        }
                        contexto.FiltroPessoa = pessoa;
                        return;
                    }
                    // When neither lookup finds anyone, the person picker opens with the typed
                    // text as its search. If TxtPessoaId's Tag is still null afterwards, focus
                    // returns to the box.
                    Button_Click(sender, e);
                    if (TxtPessoaId.Tag == null)
                    {
                        TxtPessoaId.SetarFoco();
                        return;
                    }
                }
                else
                    contexto.FiltroPessoa = null;
            }
        }

        /// <summary>
        /// Handled is set to true up front, so every branch that returns early swallows its key.
        /// Only keys that fall through to the end reach the controls.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Dfe_ViewModel contexto = (Dfe_ViewModel)DataContext;
            if (contexto.IsBusy)
                return;

            e.Handled = true;
            // F3 on a filter box opens that box's picker through Button_Click, which chooses the
            // picker by sender.
            if (e.Key == Key.F3)
            {
                Button_Click(sender, e);
                return;
            }
            else if (e.Key == Key.Delete)
            {
                if (sender == CmbEmpresa)
                {
                    contexto.FiltroEmpresa = null;
                    return;
                }
                else if (sender == TxtNatureza)
                {
                    contexto.FiltroNatureza = null;
                    return;
                }
                else if (sender == TxtProduto)
                {
                    contexto.FiltroProduto = null;
                    return;
                }
                else if (sender == CmbStatus)
                {
                    contexto.FiltroStatus = null;
                    return;
                }
                else if (sender == CmbModelo)
                {
                    contexto.FiltroModelo = null;
                    return;
                }
                else if (sender == CmbTipo)
                {
                    contexto.FiltroTipo = null;
                    return;
                }
                else if (sender == TxtPessoaId || sender == TxtPessoaRazao)
                {
                    contexto.FiltroPessoa = null;
                    return;
                }
                return;
            }
            else if (e.Key == Key.Enter && e.KeyboardDevice.Modifiers == ModifierKeys.Control && GradeResultado.Items.Count > 0)
            {
                if (GradeResultado.SelectedItem == null)
                    GradeResultado.SelectedItem = GradeResultado.Items[0];
                GradeResultado.Focus();
                GradeResultado.CurrentCell = new DataGridCellInfo(GradeResultado.Items[GradeResultado.SelectedIndex], GradeResultado.Columns[0]);
                GradeResultado.BeginEdit();
                GradeResultado.CommitEdit();
                return;
            }
            else if (e.Key == Key.Space)
            {
                // Space flips the check box of the highlighted row, but only when the grid itself
                // sent the key. On other controls Space falls through and is not handled.
                if (sender == GradeResultado && GradeResultado.SelectedItem != null)
                {
                    (GradeResultado.SelectedItem as ClasseSource).Checado = !(GradeResultado.SelectedItem as ClasseSource).Checado;
                    return;
                }
            }
            e.Handled = false;
        }

        /// <summary>
        /// A single handler for buttons, filter boxes and menu items. The branch is chosen by
        /// comparing sender with each control. TextBox handlers and the emit flow also call it
        /// directly, with their own senders.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Dfe_ViewModel contexto = (Dfe_ViewModel)DataContext;
            if (contexto.IsBusy)
                return;

            if (new object[] { TxtPessoaId, TxtPessoaRazao, BtnPessoa }.Contains(sender))
            {
                PessoaListagem_Window win = new PessoaListagem_Window();
                win.TextoPesquisa = TxtPessoaId.Text;
                win.ShowDialog();

                // The picker returns its choice in Tag. A null Tag, meaning nothing was chosen,
                // leaves the current filter as it was.
                if (win.Tag != null)
                    contexto.FiltroPessoa = (Pessoa)win.Tag;
            }
            else if (new object[] { TxtNatureza, BtnNatureza }.Contains(sender))
            {
                NaturezaOperacaoListagem_Window win = new NaturezaOperacaoListagem_Window();
                win.ShowDialog();

                if (win.Tag != null)
                    contexto.FiltroNatureza = (NaturezaOperacao)win.Tag;
            }
            else if (new object[] { TxtProduto, BtnProduto }.Contains(sender))
            {
                ProdutoListagem_Window win = new ProdutoListagem_Window();
                win.ShowDialog();

                if (win.Tag != null)
                    contexto.FiltroProduto = (Produto)win.Tag;
            }
            else if (sender == MenuEntradaEstoque)
            {
                // A missing document, or one with Id 0, stops the action with a notice. The same
                // guard is used for editing and for single printing.
                if (contexto.DfeSelecionado == null || contexto.DfeSelecionado.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um documento para continuar", "Confirmar estoque", MessageBoxButton.OK, MessageBoxImage.Information, null);
                    return;
                }
                PantherTabs.Instancia.AbrirAba(typeof(DfeEntradaEstoque_Window), null, contexto.DfeSelecionado);
            }
            else if (sender == BtnOutrasOpcoes)
            {
                BtnOutrasOpcoes.ContextMenu.IsOpen = true;
            }
            else if (sender == MenuAlterarDocumento)
            {
                if (contexto.DfeSelecionado == null || contexto.DfeSelecionado.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um documento para continuar", "Alterar", MessageBoxButton.OK, MessageBoxImage.Information, null);
                    return;
                }
                // The document form opens as a tab in edit mode with the selected document.
                PantherTabs.Instancia.AbrirAba(typeof(DfeCadastro_Window), null, contexto.DfeSelecionado, true);
            }
            else if (sender == BtnImprimir)
            {
                FuncoesDesktop.ExecuteSafe(() => {
                    if (contexto.DfeSelecionado == null || contexto.DfeSelecionado.Id == 0)
                    {
                        LorlarenMessageBox.LorlarenBox.Show("Selecione um documento para imprimir", "Imprimir Dfe", MessageBoxButton.OK, MessageBoxImage.Information, null);
                        return;
                    }
                    // The selected document is reloaded in full and replaces DfeSelecionado, so
                    // the report receives all its data.
                    using (Conexao c = new Conexao())
                        contexto.DfeSelecionado = new DfeDal(c).Carregar(contexto.DfeSelecionado.Id, CargaBusca.Completa);
                    AcaoRelatorio acaoRel;
                    // CTe documents always go straight to printing. Other models ask the user for
                    // an action, and choosing Cancelar stops here.
                    if (contexto.DfeSelecionado.Modelo == DfeModelo.CTe)
                        acaoRel = AcaoRelatorio.Imprimir;
                    else
                        acaoRel = FuncoesDesktop.GetAcaoRelatorio();
                    if (acaoRel == AcaoRelatorio.Cancelar)
                        return;
                    using (DfeRpt rel = new DfeRpt())
                    {
                        if (acaoRel == AcaoRelatorio.ExportarPdf)
                            rel.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                        else if (acaoRel == AcaoRelatorio.EnviarEmail)
                            rel.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail($"DFe no. {contexto.DfeSelecionado.Numero:N0}");
                        // An empty save path while exporting to PDF ends the print without running
                        // the report.
                        if (acaoRel == AcaoRelatorio.ExportarPdf && Funcoes.IsNull(rel.PathExportar)) return;
                        rel.Acao = acaoRel;
                        rel.Imprimir(contexto.DfeSelecionado);
                        // Preview opens the prepared report in a viewer tab. Sending by email
                        // opens an email tab addressed to the document's recipient, with the
                        // exported PDF attached.
                        if (rel.Acao == AcaoRelatorio.Visualizar)
                            PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), $"DFe no. {contexto.DfeSelecionado.Numero:N0} - Impressão", rel.PathPrepared);
                        else if (acaoRel == AcaoRelatorio.EnviarEmail)
                        {
                            Email_Window.AtributosEnvioEmail att = new Email_Window.AtributosEnvioEmail();
                            att.Destinatario = contexto.DfeSelecionado.Destinatario.Email;
                            att.Assunto = $"[{Sessao.Current.Acesso.Empresa.NomeFantasia}] DFe no. {contexto.DfeSelecionado.Numero:N0}";
                            att.Anexos = new List<string> { rel.PathExportar };
                            PantherTabs.Instancia.AbrirAba(typeof(Email_Window), $"Enviar Email - DFe no. {contexto.DfeSelecionado.Numero:N0}", att);
                        }
                    }
                });
            }
            else if (sender == BtnImprimirSelecionados)
            {
                FuncoesDesktop.ExecuteSafe(() => {
                    // The local print settings are saved before they are changed, so the finally
                    // block can put them back even if a print fails.
                    bool exibirSetup = ConfiguracaoLocal.Current.ConfiguracaoImpressao.ExibirSetup;
                    string impressoraPadrao = ConfiguracaoLocal.Current.ConfiguracaoImpressao.ImpressoraA4;
                    var impressora = FuncoesDesktop.SelecionarImpressora();
                    // Choosing no printer also clears Tag, so documents left there by an emission
                    // are not printed later.
                    if (Funcoes.IsNull(impressora))
                    {
                        Tag = null;
                        return;
                    }

                    try
                    {
                        // The printer setup dialog is turned off and the chosen printer is set as
                        // the A4 printer, so each report prints without prompting.
                        ConfiguracaoLocal.Current.ConfiguracaoImpressao.ExibirSetup = false;
                        ConfiguracaoLocal.Current.ConfiguracaoImpressao.ImpressoraA4 = impressora;
                        List<Dfe> dfes = Tag as List<Dfe>;
                        // Without emitted documents in Tag, the checked rows are printed instead.
                        // They are accepted only if every one of them has the Emitido status.
                        if (dfes == null)
                        {
                            dfes = ClasseSource.GetContent<Dfe>((GradeResultado.ItemsSource as List<ClasseSource> ?? new List<ClasseSource>()).Where(f => f.Checado));
                            if (dfes.Exists(d => d.Status != DfeStatus.Emitido))
                            {
                                LorlarenMessageBox.LorlarenBox.Show("Selecione somente documentos com status \"" + Funcoes.GetEnumDescription(DfeStatus.Emitido) + "\" para imprimir em lista", "Imprimir", MessageBoxButton.OK, MessageBoxImage.Information, null);
                                return;
                            }
                        }
                        for (int ii = 0; ii < dfes.Count; ii++)
                        {
                            Dfe dfeItem;
                            // Each document is reloaded in full on its own connection before it is
                            // printed.
                            using (Conexao c = new Conexao())
                                dfeItem = new DfeDal(c).Carregar(dfes[ii].Id, CargaBusca.Completa);
                            using (DfeRpt rel = new DfeRpt())
                            {
                                rel.Acao = AcaoRelatorio.Imprimir;
                                rel.Imprimir(dfeItem);
                            }
                        }
                    }
                    finally
                    {
                        ConfiguracaoLocal.Current.ConfiguracaoImpressao.ExibirSetup = exibirSetup;
                        ConfiguracaoLocal.Current.ConfiguracaoImpressao.ImpressoraA4 = impressoraPadrao;
                        // Tag is cleared in every case, so a list of emitted documents is printed
                        // only once.
                        Tag = null;
                    }
                });
            }
            else if (sender == MenuExportarXmls)
            {
                // Exporting needs at least one checked row and an existing folder. If the folder
                // choice is cancelled or the path does not exist, nothing happens.
                List<Dfe> dfes = ClasseSource.GetContent<Dfe>((GradeResultado.ItemsSource as List<ClasseSource> ?? new List<ClasseSource>()).Where(f => f.Checado));
                if (!dfes.Any())
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione ao menos um documento para continuar", "Exportar Xmls", MessageBoxButton.OK, MessageBoxImage.Warning, null);
                    return;
                }
                var pasta = FuncoesDesktop.SelecionarDiretorio();
                if (!System.IO.Directory.Exists(pasta))
                    return;
                (DataContext as Dfe_ViewModel).Tag = dfes;
                contexto.ExportarDfeCommand.Execute(pasta);
            }
            else if (sender == MenuAlterarEmpresa)
            {
                // Only checked rows with the Pendente status are kept. For example, three checked
                // rows with one of them Emitido leave two documents.
                List<Dfe> listaNFePendentes = ClasseSource.GetContent<Dfe>((GradeResultado.ItemsSource as List<ClasseSource> ?? new List<ClasseSource>()).Where(f => f.Checado));
                listaNFePendentes.RemoveAll(x => x.Status != DfeStatus.Pendente);
                if (!listaNFePendentes.Any())
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um ou mais registros PENDENTES para continuar", "Nenhum registro selecionado", MessageBoxButton.OK, MessageBoxImage.Warning, null);
                    return;
                }

                EmpresaListagem_Window win = new EmpresaListagem_Window();
                win.Selecionar = true;
                win.ShowDialog();
                if (win.Tag != null)
                {
                    // The chosen company's Id and the pending documents are set on the view model
                    // before the change command runs.
                    contexto.EmpresaSelecionada = ((Empresa)win.Tag).Id;
                    contexto.DfesSelecionados = listaNFePendentes;
                    contexto.AlterarEmpresaCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// Returns the choice to the opener through Tag and closes the window. If nothing is
        /// selected, a warning is shown and the window stays open.
        /// </summary>
        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            Dfe_ViewModel contexto = (Dfe_ViewModel)DataContext;
            if (contexto.IsBusy)
                return;

            if (SelecionarVarios)
            {
                // In multi-select mode, the checked rows also replace the view model's Dfes list.
                contexto.Dfes = ClasseSource.GetContent<Dfe>((GradeResultado.ItemsSource as List<ClasseSource> ?? new List<ClasseSource>()).Where(f => f.Checado));
                if (!contexto.Dfes.Any())
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Warning, null);
                    return;
                }
                Tag = contexto.Dfes;
            }
            else
            {
                if (contexto.DfeSelecionado == null || contexto.DfeSelecionado.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Warning, null);
                    return;
                }
                Tag = contexto.DfeSelecionado;
            }

            Close();
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // A null Tag tells the opener that nothing was chosen. In a tab, the tab is closed.
            Tag = null;
            if (Funcoes.IsNull(AbaUuid))
                Close();
            else
                PantherTabs.Instancia.FecharAba(AbaUuid);
        }

        /// <summary>
        /// The selection is cleared first, so an empty grid selection leaves no stale document
        /// behind. The commands' availability is then recalculated.
        /// </summary>
        private void GradeResultado_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Dfe_ViewModel contexto = (Dfe_ViewModel)DataContext;
            if (contexto.IsBusy)
                return;
            contexto.DfeSelecionado = null;
            if (GradeResultado.SelectedItem != null)
                contexto.DfeSelecionado = (Dfe)(GradeResultado.SelectedItem as ClasseSource).Content;
            contexto.CanExecuteAllCommands();
            // The items panel is filled lazily. Items are loaded only while the panel is open and
            // only if the document has none yet, and then the item grid is refreshed.
            if (PanelItens.IsOpen && contexto.DfeSelecionado != null && !contexto.DfeSelecionado.Itens.Any())
            {
                using (Conexao c = new Conexao())
                    contexto.DfeSelecionado.Itens = new DfeItemDal(c).Listar(contexto.DfeSelecionado);
                GradeItens.Items.Refresh();
            }
        }

        private void GradeResultado_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Dfe_ViewModel contexto = (Dfe_ViewModel)DataContext;
            if (contexto.IsBusy)
                return;

            if (contexto.DfeSelecionado == null)
                return;
            // Double-clicking opens the items panel and loads the items if they have not been
            // loaded yet.
            PanelItens.IsOpen = true;
            if (!contexto.DfeSelecionado.Itens.Any())
            {
                using (Conexao c = new Conexao())
                    contexto.DfeSelecionado.Itens = new DfeItemDal(c).Listar(contexto.DfeSelecionado);
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Before the first search the grid has no rows, so the header box does nothing.
            if (GradeResultado.ItemsSource == null)
                return;
            (GradeResultado.ItemsSource as List<ClasseSource>).ForEach(f =>
                {
                    // Every row takes the header box's state, and then the own-issuance selected
                    // total is recalculated.
                    f.Checado = (sender as CheckBox).IsChecked.Value;
                });
            DoCalcularTotalSelecionado();
        }

        private void CheckBox_Checked_1(object sender, RoutedEventArgs e)
        {
            ClasseSource.GetContent<Dfe>((GradeResultado.ItemsSource as List<ClasseSource>).Where(f => f.Checado));
            // Called when a single row's check box changes, so the selected total follows each
            // tick.
            DoCalcularTotalSelecionado();
        }

        /// <summary>
        /// Opens the stock-entry tab for the highlighted document. Unlike the menu item, it returns
        /// without a notice when nothing is selected.
        /// </summary>
        private void BtnConfirmarEstoque_Click(object sender, RoutedEventArgs e)
        {
            Dfe_ViewModel contexto = (Dfe_ViewModel)DataContext;
            if (contexto.IsBusy)
                return;
            if (contexto.DfeSelecionado == null)
                return;
            PantherTabs.Instancia.AbrirAba(typeof(DfeEntradaEstoque_Window), null, contexto.DfeSelecionado);
        }

        private void DoCalcularTotalSelecionado()
        {
            // The selected total exists only for own-issued documents. For third-party documents
            // this method does nothing.
            if (DataContext is DfePropria_ViewModel contexto)
            {
                if (contexto.IsBusy)
                    return;
                // The total sums TotalGeral over the checked rows. For example, rows checked at
                // 100.00 and 250.50 give 350.50, and no checked rows give 0.
                contexto.TotalSelecionado = ClasseSource.GetContent<Dfe>((GradeResultado.ItemsSource as List<ClasseSource>).Where(f => f.Checado)).Sum(x => x.Totais.TotalGeral);
            }
        }
    }
}
