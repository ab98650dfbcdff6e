/*
 * Lists invoices of one FaturaTipo in a grid, filtered and searched through a Fatura_ViewModel,
 * and drives the actions on them: cancel or reactivate, discount, write off, renegotiate, change
 * collection method or due day, emit, export and view boletos, and print. OnInitialized builds the
 * view model, sets the default filters and subscribes AntesExecutarComando and
 * DepoisExecutarComando to its command events. The first handler confirms destructive commands and
 * remembers the selected row; the second fills the grid, totals and detail panel, or re-runs the
 * search after a command succeeds. Most actions read the rows whose ClasseSource.Checado flag is
 * set. Tabs opened from here are tracked in AbasAguardando, so closing one of them triggers a new
 * search when PantherTabs raises AoFecharUmaAba.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Linq;
using Lorlaren.Boleto;
using System.Windows;
using System.Windows.Input;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.Desktop.Window;
using Lorlaren.UI.ViewModel;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Business;
using System.Windows.Controls;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interação lógica para FaturaListagem_Window.xaml
    /// </summary>
    public partial class FaturaListagem_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        #region [ ATRIBUTOS ]
        /// <summary>
        /// Id of the invoice selected when a search starts, kept so DepoisExecutarComando can
        /// reselect the same row after the grid is rebuilt; null when nothing was selected.
        /// </summary>
        long? FaturaId;
        /// <summary>
        /// Set while CheckBox_Checked applies one checked state to every row, so CheckBox_Checked_1
        /// skips its own recalculation during that bulk change.
        /// </summary>
        bool _carregando = false;
        #endregion

        #region [ CONSTRUTOR ]
        /// <summary>
        /// Only builds the XAML tree; the view model, filters and event subscriptions are set up
        /// later in OnInitialized.
        /// </summary>
        public FaturaListagem_Window()
        {
            InitializeComponent();
        }
        #endregion

        #region [ PROPRIEDADES ]
        /// <summary>
        /// Passed to the Fatura_ViewModel constructor and used in tab titles. When the window runs
        /// inside a tab, OnInitialized overwrites it with PantherTabs.Instancia.LastTag.
        /// </summary>
        public FaturaTipo FaturaTipo { get; set; }
        #endregion

        #region [ EVENTOS ]
        /// <summary>
        /// Must run before any other handler here, because all of them cast DataContext to
        /// Fatura_ViewModel and several use AbasAguardando and AbaUuid.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // A non-null AbaUuid means PantherTabs opened this window, so the invoice type comes
            // from the tag of the last opened tab instead of a value set by the caller.
            if (Funcoes.IsNotNull(AbaUuid))
            {
                FaturaTipo = (FaturaTipo)PantherTabs.Instancia.LastTag;
            }
            // The defaults limit the first search to active, not written-off invoices whose due
            // date is today; FiltroBoletoEmitido null places no limit on boleto emission.
            DataContext = new Fatura_ViewModel(FaturaTipo);
            (DataContext as Fatura_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (DataContext as Fatura_ViewModel).DepoisExecutarComando += DepoisExecutarComando;
            (DataContext as Fatura_ViewModel).FiltroBoletoEmitido = null;
            (DataContext as Fatura_ViewModel).FiltroFaturaData = FaturaFiltroData.Vencimento;
            (DataContext as Fatura_ViewModel).FiltroFaturaStatus = FaturaStatus.Ativo;
            (DataContext as Fatura_ViewModel).FiltroDataI = DateTime.Today;
            (DataContext as Fatura_ViewModel).FiltroDataF = DateTime.Today;
            (DataContext as Fatura_ViewModel).FiltroBaixado = false;
            // Stays subscribed until this window's own tab closes; AoFecharUmaAba removes the
            // handler then.
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;
            FuncoesDesktop.SetarFoco(TxtPessoaId);

            //Menus
            BtnImprimir.DataContext = DataContext;
            // Each print and operation menu entry gets the view model as its DataContext
            // explicitly, so its bindings resolve against the same instance as the window.
            MenuImprimirA4Simples.DataContext = DataContext;
            MenuImprimirA4ComItem.DataContext = DataContext;
            MenuImprimirTermica.DataContext = DataContext;
            MenuGerarParcelas.DataContext = DataContext;
            MenuNegociarParcelas.DataContext = DataContext;
            MenuEmitirBoleto.DataContext = DataContext;
            MenuAlterarFormaCobranca.DataContext = DataContext;
            MenuCancelar.DataContext = DataContext;
            MenuSeparador1.DataContext = DataContext;
            MenuDescontar.DataContext = DataContext;
            MenuEstornarDescontar.DataContext = DataContext;
            MenuMarcarComoNaoEmitido.DataContext = DataContext;
            MenuSeparador2.DataContext = DataContext;
            MenuSeparador3.DataContext = DataContext;
            MenuConsultarBoleto.DataContext = DataContext;
            BtnOutrasOperacaoes.DataContext = DataContext;
            MenuAlterarBoleto.DataContext = DataContext;
            MenuAlterarJurosBoleto.DataContext = DataContext;

            // The extra filters start hidden; BtnMaisFiltro_Click toggles them.
            PanelMaisFiltros.Visibility = Visibility.Collapsed;
            // When the tab was opened for a specific Dfe or ConhecimentoTransporte, that document
            // becomes a filter and a search runs at once; otherwise nothing is searched until the
            // user asks. DepoisExecutarComando clears both filters after the search.
            if (PantherTabs.Instancia.LastTag2 is Dfe)
            {
                (DataContext as Fatura_ViewModel).FiltroDfe = PantherTabs.Instancia.LastTag2 as Dfe;
                (DataContext as Fatura_ViewModel).PesquisarCommand.Execute(null);
            }
            else if (PantherTabs.Instancia.LastTag2 is ConhecimentoTransporte)
            {
                (DataContext as Fatura_ViewModel).FiltroConhecimento = PantherTabs.Instancia.LastTag2 as ConhecimentoTransporte;
                (DataContext as Fatura_ViewModel).PesquisarCommand.Execute(null);
            }
        }

        /// <summary>
        /// Present to fulfil IPantherWindow; no keys are handled here.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Receives the uuid of whichever tab PantherTabs closed, carried in
        /// PantherEventArgs.Texto.
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            // When the closed tab is this window's own, the handler unsubscribes and does nothing
            // else.
            if ((e as PantherEventArgs).Texto == AbaUuid)
            {
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
                return;
            }
            string uuid = ((PantherEventArgs)e).Texto;
            // Only tabs this window opened itself (cadastro, baixa, parcelas) are in
            // AbasAguardando; closing one of them refreshes the grid, since it may have changed
            // invoices, and returns focus to the person field. A uuid is removed once, so a later
            // close event with the same uuid has no effect.
            if (AbasAguardando.Contains(uuid))
            {
                AbasAguardando.Remove(uuid);
                (DataContext as Fatura_ViewModel).PesquisarCommand.Execute(null);
                FuncoesDesktop.SetarFoco(TxtPessoaId);
            }
        }
        #endregion

        #region [ ORGANIZACAO ]
        /// <summary>
        /// Uuid of the tab that hosts this window, compared with closed-tab uuids in
        /// AoFecharUmaAba.
        /// </summary>
        public string AbaUuid { get; set; }
        /// <summary>
        /// Uuids of tabs opened by the buttons and menus here and not yet closed.
        /// </summary>
        public List<string> AbasAguardando { get; set; }
        #endregion

        #region [ METODOS ]
        /// <summary>
        /// Runs before the view model executes a command. ComandoExecutado is compared by reference
        /// with each command property to pick the case; setting ComandoCancelado to true makes
        /// DepoisExecutarComando return without acting.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            Fatura_ViewModel contexto = (Fatura_ViewModel)sender;
            // Before a search the current selection is saved in FaturaId and cleared, so the
            // rebuilt grid can reselect the same invoice by Id rather than by position.
            if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                FaturaId = contexto.FaturaSelecionada?.Id;
                contexto.FaturaSelecionada = null;
                return;
            }
            if (contexto.ComandoExecutado == contexto.CancelarFaturasCommand)
            {
                // Any answer other than Yes, including closing the box, counts as a refusal and
                // cancels the command.
                contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar o(s) registro(s) selecionado(s)", "Cancelar faturas", MessageBoxButton.YesNo, MessageBoxImage.Warning)
                                            != MessageBoxResult.Yes;
                return;
            }
            if (contexto.ComandoExecutado == contexto.ReativarFaturasCommand)
            {
                contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Deseja reativar o(s) registro(s) selecionado(s)", "Reativar faturas", MessageBoxButton.YesNo, MessageBoxImage.Warning)
                                            != MessageBoxResult.Yes;
                return;
            }
            if (contexto.ComandoExecutado == contexto.DescontarFaturasCommand)
            {
                contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Deseja marcar as faturas selecionadas como \"Descontado\"?", "Descontar Faturas", MessageBoxButton.YesNo, MessageBoxImage.Question)
                                            != MessageBoxResult.Yes;
                return;
            }
            if (contexto.ComandoExecutado == contexto.MarcarNaoEmitidoCommand)
            {
                // The warning text limits the action to boletos emitted by remessa; the dialog is
                // the only check made here.
                contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Deseja marcar as faturas selecionadas como \"Não Emitidas\"? " + Environment.NewLine + "(Somente emitidos via remessa)", "Marcar como não emitido", MessageBoxButton.YesNo, MessageBoxImage.Question)
                                            != MessageBoxResult.Yes;
                // Only after confirmation are the checked invoices read from the grid into
                // contexto.Tag, as the command's input; the read goes through the UI dispatcher
                // because it touches GradeFatura.
                if (!contexto.ComandoCancelado)
                {
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                        new Action(() =>
                        {
                            contexto.Tag = ClasseSource.GetContent<Fatura>(((List<ClasseSource>)(GradeFatura.ItemsSource) ?? new List<ClasseSource>()).Where(x => x.Checado));
                        }));
                }
            }
        }

        /// <summary>
        /// Runs after a command finishes. Cancelled commands are ignored; failures show
        /// RespostaComando; successes either refresh the view directly (search, details) or end by
        /// running PesquisarCommand, which re-enters this method for the search case.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            Fatura_ViewModel contexto = (Fatura_ViewModel)sender;
            if (contexto.ComandoCancelado)
            {
                return;
            }
            // On failure the juros change shows its response only when one exists,
            // ExcluirBaixaComamnd shows nothing, and every other command shows RespostaComando as
            // a generic warning.
            if (!contexto.Sucesso)
            {
                if (contexto.ComandoExecutado == contexto.AlterarBoletoJurosCommand)
                {
                    if (contexto.RespostaComando.IsNotNull())
                    {
                        LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Resultado da Alteração de Juros de Boleto", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                else if (contexto.ComandoExecutado != contexto.ExcluirBaixaComamnd)
                {
                    LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                return;
            }
            // Rebuilds the grid from contexto.Faturas on the UI dispatcher, restores the selection
            // and recomputes the totals; the detail panel is closed because its contents may refer
            // to the old selection.
            if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                // Starts at the first row; becomes the found position when an earlier selection
                // was saved.
                int idx = 0;

                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                        new Action(() =>
                        {
                            PanelDetalhes.IsOpen = false;
                            // ClasseSource.GetSource wraps each invoice with a Checado flag,
                            // passed false here, so every new search starts with no rows checked.
                            GradeFatura.ItemsSource = ClasseSource.GetSource(contexto.Faturas, false);
                            if (contexto.Faturas.Any())
                            {
                                idx = 0;
                            }
                            // FindIndex returns -1 when the saved invoice is no longer in the
                            // results; SelectedIndex -1 then clears the selection, and the check
                            // below skips the focus step. For example, saved Id 57 found at
                            // position 3 gives idx 3.
                            if (FaturaId.HasValue && FaturaId.Value > 0)
                            {
                                idx = contexto.Faturas.FindIndex(v => v.Id == FaturaId.Value);
                            }
                            GradeFatura.SelectedIndex = idx;
                            // Guards the Items lookup: with an empty result idx stays 0 and
                            // Items.Count is 0, so this block is skipped.
                            if (GradeFatura.Items.Count > idx && idx > -1)
                            {
                                GradeFatura.Focus();
                                // Moves the keyboard cell to the second column of the chosen row
                                // and opens then commits an edit at once, leaving the grid focused
                                // on that row.
                                GradeFatura.CurrentCell = new DataGridCellInfo(GradeFatura.Items[idx], GradeFatura.Columns[1]);
                                GradeFatura.BeginEdit();
                                GradeFatura.CommitEdit();
                            }

                            // Totals cover all returned invoices, checked or not;
                            // CalcularSelecionados below does the same for checked rows only.
                            TxtPesquisaQuantidade.Text = contexto.Faturas.Count().ToString("N0");
                            TxtPesquisaValorPuro.Text = contexto.Faturas.Sum(f => f.Valor).ToString("C2");
                            TxtPesquisaJuros.Text = contexto.Faturas.Sum(f => f.Juros).ToString("C2");
                            TxtPesquisaDesconto.Text = contexto.Faturas.Sum(f => f.Desconto).ToString("C2");
                            TxtPesquisaLiquido.Text = contexto.Faturas.Sum(f => f.ValorLiquido).ToString("C2");
                            TxtPesquisaBaixado.Text = contexto.Faturas.Sum(f => f.ValorBaixado).ToString("C2");

                            decimal aberto = contexto.Faturas.Sum(f => f.ValorAberto);
                            TxtPesquisaAberto.Text = aberto.ToString("C2");

                            decimal creditos = contexto.SaldoCreditos;
                            decimal cheques = contexto.SaldoCheques;
                            // The balance adds the cheque balance and subtracts the credit
                            // balance, both read from the view model. Example: open 1,000.00,
                            // cheques 200.00, credits 300.00 gives 900.00.
                            TxtPesquisaAbertoSaldo.Text = (aberto + cheques - creditos).ToString("C2");

                            // Updates the selected-row totals, which after a search are all zero
                            // because every row starts unchecked.
                            CalcularSelecionados();
                        }));
                // These filters are set only in OnInitialized, so clearing them after the first
                // search keeps later refreshes from staying tied to the document that opened the
                // tab.
                contexto.FiltroDfe = null;
                contexto.FiltroConhecimento = null;
                return;
            }
            // These commands change invoices but show nothing themselves; the refreshed search is
            // their only visible result.
            if (contexto.ComandoExecutado == contexto.AlterarFormaCobrancaCommand || contexto.ComandoExecutado == contexto.AlterarDiaVencimentoCommand)
            {
                contexto.PesquisarCommand.Execute(null);
                return;
            }
            if (contexto.ComandoExecutado == contexto.CancelarFaturasCommand)
            {
                contexto.PesquisarCommand.Execute(null);
                return;
            }
            if (contexto.ComandoExecutado == contexto.ReativarFaturasCommand)
            {
                contexto.PesquisarCommand.Execute(null);
                return;
            }
            if (contexto.ComandoExecutado == contexto.DescontarFaturasCommand)
            {
                contexto.PesquisarCommand.Execute(null);
                return;
            }
            if (contexto.ComandoExecutado == contexto.EstornarDescontarFaturasCommand)
            {
                contexto.PesquisarCommand.Execute(null);
                return;
            }
            // AvisosComando, when present, is shown before the refresh as a warning even though
            // the command succeeded.
            if (contexto.ComandoExecutado == contexto.MarcarNaoEmitidoCommand)
            {
                if (contexto.AvisosComando.IsNotNull())
                {
                    LorlarenMessageBox.LorlarenBox.Show(contexto.AvisosComando, "Aviso", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                contexto.PesquisarCommand.Execute(null);
                return;
            }
            // The detail panel is closed before refreshing, because the removed write-off may be
            // what it was showing.
            if (contexto.ComandoExecutado == contexto.ExcluirBaixaComamnd)
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                            new Action(() =>
                            {
                                PanelDetalhes.IsOpen = false;
                            }));
                contexto.PesquisarCommand.Execute(null);
                return;
            }
            // The detail panel shares this window's view model, so it shows whatever the command
            // loaded into it.
            if (contexto.ComandoExecutado == contexto.CarregarDetalhesCommand)
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                            new Action(() =>
                            {
                                // The detail user control is created and initialised only on the
                                // first call; later calls reuse it and just reopen the panel.
                                if (GradeDetalhes.Children.Count == 0)
                                {
                                    FaturaDetalhes_UserControl userControl = new FaturaDetalhes_UserControl();

                                    userControl.DataContext = DataContext;
                                    userControl.OnInitialized(this, new RoutedEventArgs());

                                    GradeDetalhes.Children.Add(userControl);
                                }
                                PanelDetalhes.IsOpen = true;
                            }));
                return;
            }
            // Writes the generated boletos to a folder the user picks. IsBusy stays true during
            // the work so the guarded handlers here return early, and the finally block clears it
            // and refreshes on every exit path.
            if (contexto.ComandoExecutado == contexto.EmitirBoletosCommand)
            {
                contexto.IsBusy = true;
                string pasta = String.Empty;
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                new Action(() =>
                {
                    // Dispatcher.Invoke runs the folder dialog synchronously on the UI thread, so
                    // pasta is set before the try block reads it.
                    pasta = FuncoesDesktop.SelecionarDiretorio();
                }));

                try
                {
                    // If no existing folder is chosen, no file is written. The finally below still
                    // clears IsBusy and re-runs the search.
                    if (!System.IO.Directory.Exists(pasta)) { return; }
                    // Remessa boletos come from BoletoBll.GerarArquivos and are converted to PDF
                    // by BoletoHtmlToPdf, then the remessa report runs; API boletos are rendered
                    // to PDF by BoletoRpt, stored in the database and written to the folder.
                    if (!contexto.IsBoletoViaApi)
                    {

                        // File names come from FaturaBoletoBll.NomeBoleto, so two boletos with the
                        // same name overwrite one another in the folder.
                        foreach (FaturaBoleto boleto in BoletoBll.GerarArquivos(contexto.RemessaGerada, pasta))
                        {
                            byte[] arquivo = FuncoesDesktop.BoletoHtmlToPdf(boleto.Arquivo);
                            System.IO.File.WriteAllBytes(System.IO.Path.Combine(pasta, FaturaBoletoBll.NomeBoleto(boleto) + ".pdf"), arquivo);
                        }

                        // ContaRemessaRpt receives the same remessa and folder and is run with
                        // AcaoRelatorio.Visualizar.
                        using (ContaRemessaRpt report = new ContaRemessaRpt())
                        {
                            report.Acao = AcaoRelatorio.Visualizar;
                            report.ImprimirRemessa(contexto.RemessaGerada, pasta);
                        }
                    }
                    else
                    {
                        foreach (FaturaBoleto boleto in contexto.BoletosGerados)
                        {
                            string arquivoPdf = System.IO.Path.Combine(pasta, FaturaBoletoBll.NomeBoleto(boleto) ?? String.Empty) + ".pdf";
                            // An existing file with the same name is deleted first, so the new PDF
                            // replaces it.
                            if (System.IO.File.Exists(arquivoPdf)) { System.IO.File.Delete(arquivoPdf); }
                            using (BoletoRpt rpt = new BoletoRpt())
                            {
                                using (Conexao cx = new Conexao())
                                {
                                    // Company and person are loaded in full from the database for
                                    // each boleto, one new Conexao per boleto, because
                                    // BoletoRpt.GerarPdf needs both to draw the document.
                                    Empresa emp = new EmpresaDal(cx).Carregar(boleto.Fatura.IdEmpresa, CargaBusca.Completa);
                                    Pessoa pes = new PessoaDal(cx).Carregar(boleto.Fatura.Pessoa.Id, CargaBusca.Completa);
                                    boleto.Arquivo = rpt.GerarPdf(boleto, emp, pes);
                                    new FaturaBoletoDal(cx).SalvarArquivo(boleto.Fatura.Id, boleto.Arquivo);
                                }
                            }
                            System.IO.File.WriteAllBytes(arquivoPdf, boleto.Arquivo);
                        }
                    }
                    // Reached only when every boleto was written; the folder path is handed to
                    // Process.Start.
                    Process.Start(pasta);
                }
                catch (Exception exp)
                {
                    // A failure stops the loop at the boleto that failed; files written before it
                    // stay in the folder.
                    Funcoes.GravarLog(exp);
                    LorlarenMessageBox.LorlarenBox.Show(exp.Message, "Falha ao salvar boletos", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                finally
                {
                    // Runs on success, on failure and on the early return for a missing folder, so
                    // IsBusy is always reset and the grid always refreshed after this command.
                    contexto.IsBusy = false;
                    contexto.PesquisarCommand.Execute(null);
                }
            }
            // Consulting a boleto with no stored file generates the PDF now and saves it, so later
            // consultations and exports reuse the stored bytes.
            if (contexto.ComandoExecutado == contexto.ConsultarBoletoComamnd)
            {
                if (contexto.FaturaSelecionada.Boleto.Arquivo == null)
                {
                    // The generation and database save run synchronously through the UI dispatcher
                    // at Normal priority before this handler returns.
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                           new Action(() =>
                           {
                               //Atualiza o boleto
                               using (BoletoRpt boleto = new BoletoRpt())
                               {
                                   using (Conexao cx = new Conexao())
                                   {
                                       Empresa emp = new EmpresaDal(cx).Carregar(contexto.FaturaSelecionada.IdEmpresa, CargaBusca.Completa);
                                       Pessoa pes = new PessoaDal(cx).Carregar(contexto.FaturaSelecionada.Pessoa.Id, CargaBusca.Completa);
                                       contexto.FaturaSelecionada.Boleto.Arquivo = boleto.GerarPdf(contexto.FaturaSelecionada.Boleto, emp, pes);
                                       new FaturaBoletoDal(cx).SalvarArquivo(contexto.FaturaSelecionada.Id, contexto.FaturaSelecionada.Boleto.Arquivo);
                                   }
                               }
                           }));
                }
            }
            else if (contexto.ComandoExecutado == contexto.AlterarBoletoJurosCommand)
            {
                // A successful juros change shows its response only when RespostaComando is not
                // null; no search is run afterwards.
                if (contexto.RespostaComando.IsNotNull())
                {
                    LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Resultado da Alteração de Juros de Boleto", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }


        }

        /// <summary>
        /// Resolves the typed person into FiltroPessoa when the field loses focus; an empty field
        /// clears the filter.
        /// </summary>
        private void TxtPessoaId_LostFocus(object sender, RoutedEventArgs e)
        {
            Fatura_ViewModel contexto = (Fatura_ViewModel)DataContext;
            if (contexto == null || contexto.IsBusy) { return; }

            Pessoa item = null;
            if (!Funcoes.IsNull(TxtPessoaId.Text))
            {

                using (Conexao cx = new Conexao())
                {
                    // Text made only of digits is tried first as a person Id; text with other
                    // characters skips that lookup. Example: "123" loads person 123.
                    if (Funcoes.OnlyNumber(TxtPessoaId.Text) == TxtPessoaId.Text.Trim())
                    {
                        item = new PessoaDal(cx).Carregar(Funcoes.StrToLongDef(TxtPessoaId.Text, 0), CargaBusca.Completa);
                    }
                    // If the Id lookup found nothing, the digits alone are tried as a CPF or CNPJ,
                    // but only when there are 11 or 14 of them; "123.456.789-01" gives 11 digits.
                    String cpfCnpj = Funcoes.OnlyNumber(TxtPessoaId.Text);
                    if (item == null)
                    {
                        if (cpfCnpj.Length == 11 || cpfCnpj.Length == 14)
                        {
                            item = new PessoaDal(cx).Carregar(cpfCnpj, CargaBusca.Completa);
                        }
                    }
                }
                // A person found by either lookup becomes the filter; no search runs here.
                if (item != null)
                {
                    (DataContext as Fatura_ViewModel).FiltroPessoa = item;
                }
                else
                {
                    // With no match, the person search dialog opens with the typed text, and focus
                    // returns to the field if the user still has not picked anyone.
                    Button_Click(BtnPessoa, e);
                    if ((DataContext as Fatura_ViewModel).FiltroPessoa == null)
                    {
                        FuncoesDesktop.SetarFoco(TxtPessoaId);
                    }
                }
            }
            else
            {
                (DataContext as Fatura_ViewModel).FiltroPessoa = null;
            }

        }

        /// <summary>
        /// Opens the lookup dialog matching the sender and copies the chosen item, which each
        /// dialog returns in its Tag, into the matching filter; closing a dialog without a choice
        /// leaves the filter unchanged. Both the button and its text box reach the same branch, the
        /// box via F3 in TextBox_KeyDown.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Fatura_ViewModel contexto = (Fatura_ViewModel)DataContext;
            if (contexto == null || contexto.IsBusy) { return; }
            if (sender == BtnPessoa || sender == TxtPessoaId)
            {
                PessoaListagem_Window listagem = new PessoaListagem_Window();
                listagem.TextoPesquisa = TxtPessoaId.Text;
                // Receivable invoices search customers; any other type searches suppliers.
                listagem._TipoDePessoaBusca = contexto.TipoFatura == FaturaTipo.ContasReceber
                                                ? PessoaListagem_Window.TipoDePessoaBusca.Cliente
                                                : PessoaListagem_Window.TipoDePessoaBusca.Fornecedor;
                listagem.ShowDialog();
                if (listagem.Tag != null)
                {
                    contexto.FiltroPessoa = (Pessoa)listagem.Tag;
                }
            }
            else if (sender == BtnVendedor || sender == TxtVendedor)
            {
                PessoaListagem_Window listagem = new PessoaListagem_Window();
                // Only active sellers or representatives can be chosen as the seller filter.
                listagem.SomenteAtivos = true;
                listagem._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.VendedorOuRepresentante;
                listagem.ShowDialog();
                if (listagem.Tag != null)
                {
                    contexto.FiltroVendedor = (Pessoa)listagem.Tag;
                }
            }
            else if (sender == BtnFormaCobranca || sender == TxtFormaCobranca)
            {
                FormaCobrancaListagem_Window listagem = new FormaCobrancaListagem_Window();
                listagem.ShowDialog();
                if (listagem.Tag != null)
                {
                    contexto.FiltroFormaCobranca = (FormaCobranca)listagem.Tag;
                }
            }
            else if (sender == BtnGrupoPessoa || sender == TxtGrupoPessoa)
            {
                GrupoPessoaListagem_Window listagem = new GrupoPessoaListagem_Window();
                listagem.ShowDialog();
                if (listagem.Tag != null)
                {
                    contexto.FiltroGrupoPessoa = (GrupoPessoa)listagem.Tag;
                }
            }
            else if (sender == BtnPlanoContas || sender == TxtPlanoContas)
            {
                PlanoContaListagem_Window listagem = new PlanoContaListagem_Window();
                listagem.ShowDialog();
                if (listagem.Tag != null)
                {
                    contexto.FiltroPlanoContas = (PlanoConta)listagem.Tag;
                }
            }
            else if (sender == BtnVenda || sender == TxtVenda)
            {
                VendaListagem_Window listagem = new VendaListagem_Window();
                listagem.ShowDialog();
                if (listagem.Tag != null)
                {
                    contexto.FiltroVenda = (Venda)listagem.Tag;
                    // The sale is shown as a three-digit company id and the sale number with group
                    // separators, e.g. company 7 and sale 1234 display as 007/1,234 under an en-US
                    // culture.
                    TxtVenda.Text = $"{contexto.FiltroVenda.IdEmpresa:D3}/{contexto.FiltroVenda.Id:N0}";
                }
            }
            else if (sender == TxtContaBoleto || sender == BtnContaBoleto)
            {
                ContaListagem_Window listagem = new ContaListagem_Window();
                // Only bank accounts are offered as the boleto account.
                listagem.TipoFiltro = TipoConta.ContaBancaria;
                listagem.ShowDialog();
                if (listagem.Tag != null)
                {
                    contexto.FiltroContaBoleto = (Conta)listagem.Tag;
                    FuncoesDesktop.AtualizarElemento(TxtContaBoleto);
                    // Unlike the other filters, choosing a boleto account runs the search
                    // immediately.
                    contexto.PesquisarCommand.Execute(null);
                }
            }
            else if (sender == MenuAlterarJurosBoleto)
            {
                // Changing boleto interest needs at least one checked invoice; the check happens
                // before the dialog opens.
                List<Fatura> faturas = ClasseSource.GetContent<Fatura>(((List<ClasseSource>)(GradeFatura.ItemsSource) ?? new List<ClasseSource>()).Where(x => x.Checado));
                if (faturas.Count == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione ao menos um registro para continuar", "Nenhum registro selecionado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                // The dialog is prefilled with the Mora of the boleto-account filter when it has
                // an Id above 0, otherwise with no value.
                FaturaBoletoAlterarJuros_Window formAlteraJuros = new FaturaBoletoAlterarJuros_Window(contexto.FiltroContaBoleto?.Id > 0 ? contexto.FiltroContaBoleto.Mora : (decimal?)null);
                formAlteraJuros.ShowDialog();
                // A null Tag means the dialog was closed without a choice; otherwise the chosen
                // values and the checked invoices go to AlterarBoletoJurosCommand, whose result
                // DepoisExecutarComando shows.
                if (formAlteraJuros.Tag != null)
                {
                    (contexto.AlterarBoletoJurosCommand as Tools.CommandHandler).Execute(formAlteraJuros.Tag, faturas);
                }
            }
        }

        /// <summary>
        /// Shared key handler for the filter fields and the grid: F3 opens the field's lookup,
        /// Delete clears its filter, and Space toggles the checked flag of the selected grid row.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            Fatura_ViewModel contexto = (Fatura_ViewModel)DataContext;
            if (contexto == null || contexto.IsBusy) { return; }
            // The key is marked handled up front and released again in the branches that do
            // nothing, so only keys acted on stop propagating.
            e.Handled = true;
            if (e.Key == Key.F3)
            {
                Button_Click(sender, e);
            }
            else if (e.Key == Key.Delete)
            {
                if (sender == TxtPessoaId)
                {
                    contexto.FiltroPessoa = null;
                }
                else if (sender == CmbBaixa)
                {
                    contexto.FiltroBaixado = null;
                }
                else if (sender == TxtVendedor)
                {
                    contexto.FiltroVendedor = null;
                }
                else if (sender == TxtFormaCobranca)
                {
                    contexto.FiltroFormaCobranca = null;
                }
                else if (sender == TxtGrupoPessoa)
                {
                    contexto.FiltroGrupoPessoa = null;
                }
                else if (sender == TxtPlanoContas)
                {
                    contexto.FiltroPlanoContas = null;
                }
                else if (sender == CmbBoletoEmitido)
                {
                    contexto.FiltroBoletoEmitido = null;
                }
                else if (sender == CmbIsFiscal)
                {
                    contexto.FiltroIsFiscal = null;
                }
                else if (sender == CmbIsDescontado)
                {
                    contexto.FiltroIsDescontado = null;
                }
                else if (sender == CmbEmpresa)
                {
                    contexto.FiltroEmpresa = null;
                }
                else if (sender == TxtVenda)
                {
                    contexto.FiltroVenda = null;
                    TxtVenda.Text = String.Empty;
                }
                else if (sender == TxtContaBoleto)
                {
                    contexto.FiltroContaBoleto = null;
                    FuncoesDesktop.AtualizarElemento(TxtContaBoleto);
                }
                else
                {
                    // Delete on a field with no filter here is passed on to the control.
                    e.Handled = false;
                }
            }
            else if (sender == GradeFatura && e.Key == Key.Space && GradeFatura.SelectedItem != null && GradeFatura.SelectedItem is ClasseSource)
            {
                ((ClasseSource)GradeFatura.SelectedItem).Checado = !((ClasseSource)GradeFatura.SelectedItem).Checado;
            }
            else
            {
                // Every other key, including Space outside the grid, reaches the control as usual.
                e.Handled = false;
            }
            // After F3 or Delete the sender is refreshed so it shows the new filter value; this
            // also runs for a Delete that was passed on.
            if (e.Key.IsIn(new[] { Key.F3, Key.Delete }))
            {
                if (sender is UIElement)
                {
                    FuncoesDesktop.AtualizarElemento((UIElement)sender);
                }
            }
        }

        /// <summary>
        /// Keeps FaturaSelecionada in step with the grid, and reloads the detail panel while it is
        /// open so it follows the selection. Ignored while IsBusy, such as during a boleto
        /// emission.
        /// </summary>
        private void GradeFatura_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Fatura_ViewModel contexto = (Fatura_ViewModel)DataContext;
            if (contexto == null || contexto.IsBusy) { return; }
            if (GradeFatura.SelectedItem != null)
            {
                // When SelectedItem is null, FaturaSelecionada keeps its last value.
                contexto.FaturaSelecionada = (Fatura)((ClasseSource)GradeFatura.SelectedItem).Content;
            }
            if (PanelDetalhes.IsOpen)
            {
                contexto.CarregarDetalhesCommand.Execute(null);
            }
        }

        /// <summary>
        /// A double click loads the details; DepoisExecutarComando opens the panel.
        /// </summary>
        private void GradeFatura_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Fatura_ViewModel contexto = (Fatura_ViewModel)DataContext;
            if (contexto == null || contexto.IsBusy) { return; }
            contexto.CarregarDetalhesCommand.Execute(null);
        }

        /// <summary>
        /// Applies the header checkbox state to every row; a null ItemsSource, before the first
        /// search, is skipped.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            _carregando = true;
            ((List<ClasseSource>)GradeFatura.ItemsSource)?.ForEach(f => f.Checado = (bool)(sender as CheckBox).IsChecked);
            CalcularSelecionados();
            _carregando = false;
        }

        /// <summary>
        /// Handles a single row checkbox; during a bulk change it returns, so totals are computed
        /// once by CheckBox_Checked.
        /// </summary>
        private void CheckBox_Checked_1(object sender, RoutedEventArgs e)
        {
            if (_carregando) { return; }
            CalcularSelecionados();
        }

        /// <summary>
        /// Fills the selected-row totals from the rows whose Checado flag is set, using the same
        /// formulas as the search totals in DepoisExecutarComando.
        /// </summary>
        private void CalcularSelecionados()
        {
            // A null ItemsSource is read as an empty list, so every total becomes zero.
            List<Fatura> selecionadas = ClasseSource.GetContent<Fatura>(((List<ClasseSource>)(GradeFatura.ItemsSource) ?? new List<ClasseSource>()).Where(x => x.Checado));

            TxtSelecionadoQuantidade.Text = selecionadas.Count().ToString("N0");
            TxtSelecionadoValorPuro.Text = selecionadas.Sum(f => f.Valor).ToString("C2");
            TxtSelecionadoJuros.Text = selecionadas.Sum(f => f.Juros).ToString("C2");
            TxtSelecionadoDesconto.Text = selecionadas.Sum(f => f.Desconto).ToString("C2");
            TxtSelecionadoLiquido.Text = selecionadas.Sum(f => f.ValorLiquido).ToString("C2");
            TxtSelecionadoBaixado.Text = selecionadas.Sum(f => f.ValorBaixado).ToString("C2");

            decimal aberto = selecionadas.Sum(f => f.ValorAberto);
            TxtSelecionadoAberto.Text = aberto.ToString("C2");

            // The credit and cheque balances are the view model's values for the whole search, not
            // for the checked rows, so the balance line is open-of-selection plus cheques minus
            // credits.
            decimal creditos = ((Fatura_ViewModel)DataContext).SaldoCreditos;
            decimal cheques = ((Fatura_ViewModel)DataContext).SaldoCheques;
            TxtSelecionadoAbertoSaldo.Text = (aberto + cheques - creditos).ToString("C2");
        }

        private void BtnMaisFiltro_Click(object sender, RoutedEventArgs e)
        {
            // Reads the current visibility so each click flips the panel, its icon and its label
            // together.
            bool exibirMaisfiltros = !PanelMaisFiltros.IsVisible;
            PanelMaisFiltros.Visibility = exibirMaisfiltros ? Visibility.Visible : Visibility.Collapsed;
            ImgMaisFiltro.Kind = exibirMaisfiltros
                                    ? MaterialDesignThemes.Wpf.PackIconKind.MinusCircle
                                    : MaterialDesignThemes.Wpf.PackIconKind.PlusCircle;
            LblMaisFiltro.Text = exibirMaisfiltros ? "Menos Filtros" : "Mais Filtros";
        }

        /// <summary>
        /// Opens the credit listing for the filtered person; nothing happens without a person
        /// filter or when its Id is 0.
        /// </summary>
        private void Creditos_Click(object sender, MouseButtonEventArgs e)
        {
            Fatura_ViewModel contexto = (Fatura_ViewModel)DataContext;
            if (contexto.FiltroPessoa == null || contexto.FiltroPessoa.Id == 0) { return; }
            PantherTabs.Instancia.AbrirAba(typeof(PessoaCreditoListagem_Window), null, contexto.FiltroPessoa, contexto.TipoFatura);
        }

        /// <summary>
        /// The button only opens its context menu; the actions are in the menu entries.
        /// </summary>
        private void BtnOutrasOperacaoes_Click(object sender, RoutedEventArgs e)
        {
            BtnOutrasOperacaoes.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Opens the invoice form in a new tab, for a new invoice or, from BtnAlterar, for the
        /// selected one.
        /// </summary>
        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            Fatura_ViewModel contexto = (Fatura_ViewModel)DataContext;
            if (contexto == null || contexto.IsBusy) { return; }
            // The grid selection is copied into the view model first, so the form receives the row
            // the user currently sees selected.
            if (GradeFatura.SelectedItem != null)
            {
                contexto.FaturaSelecionada = (GradeFatura.SelectedItem as ClasseSource).Content as Fatura;
            }
            if (sender == BtnAlterar)
            {
                if (contexto.FaturaSelecionada == null)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                // Written-off invoices cannot be edited; the new-invoice path skips both checks.
                if (contexto.FaturaSelecionada.Baixado)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Não é possível alterar um registro já baixado", "Registro já baixado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }
            // The tab title depends on IsContasReceber; BtnAlterar passes the selected invoice,
            // any other sender passes null for a new one.
            string uuidNovaAba = PantherTabs.Instancia.AbrirAba(typeof(FaturaCadastro_Window), (contexto.IsContasReceber ? "Contas a Receber" : "Contas a Pagar") + " - Cadastro", sender == BtnAlterar ? contexto.FaturaSelecionada : null, contexto.TipoFatura);
            // Tracking the tab makes its closing refresh this grid through AoFecharUmaAba.
            AbasAguardando.Add(uuidNovaAba);
        }

        /// <summary>
        /// Opens the write-off tab for the checked invoices after checking them as a group.
        /// </summary>
        private void BtnBaixar_Click(object sender, RoutedEventArgs e)
        {
            Fatura_ViewModel contexto = (Fatura_ViewModel)DataContext;
            List<Fatura> selecionadas = ClasseSource.GetContent<Fatura>(((List<ClasseSource>)(GradeFatura.ItemsSource) ?? new List<ClasseSource>()).Where(x => x.Checado));
            if (!selecionadas.Any())
            {
                LorlarenMessageBox.LorlarenBox.Show("Nenhum registro selecionado para baixar", "Operação não realizada", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Every checked invoice must be active, not written off and have the same Pessoa.Id as
            // the first one; one mismatch blocks the whole write-off.
            if (selecionadas.Exists(f => f.Baixado || !f.IsAtivo || f.Pessoa.Id != selecionadas.First().Pessoa.Id))
            {
                LorlarenMessageBox.LorlarenBox.Show("As faturas selecionadas para baixa devem estar ativas, não baixadas e pertencer ao mesmo cliente", "Operação não realizada", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The checked invoices are passed to the write-off tab, and its uuid is tracked so
            // closing it refreshes the grid.
            string uuidNovaAba = PantherTabs.Instancia.AbrirAba(typeof(FaturaBaixa_Window), Funcoes.GetEnumDescription(FaturaTipo) + " - Baixar", selecionadas);
            AbasAguardando.Add(uuidNovaAba);
        }

        /// <summary>
        /// Opens the renegotiation tab for the checked invoices. Each check throws
        /// InvalidOperationException inside FuncoesDesktop.ExecuteSafe, so no tab opens when one
        /// fails.
        /// </summary>
        private void BtnNegociar_Click(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                Fatura_ViewModel contexto = (Fatura_ViewModel)DataContext;
                List<Fatura> selecionadas = ClasseSource.GetContent<Fatura>(((List<ClasseSource>)(GradeFatura.ItemsSource) ?? new List<ClasseSource>()).Where(x => x.Checado));
                // Invoices must be active, open and not discounted; an empty selection passes all
                // three checks.
                if (selecionadas.Exists(sel => sel.Status != FaturaStatus.Ativo))
                {
                    throw new InvalidOperationException("Selecione somente faturas ativas para negociação");
                }
                if (selecionadas.Exists(sel => sel.Baixado))
                {
                    throw new InvalidOperationException("Selecione somente faturas em aberto para negociação");
                }
                if (selecionadas.Exists(sel => sel.IsDescontado))
                {
                    throw new InvalidOperationException("Selecione somente faturas não descontadas para negociação");
                }

                string uuidNovaAba = PantherTabs.Instancia.AbrirAba(typeof(FaturaGerarParcelas_Window), Funcoes.GetEnumDescription(FaturaTipo) + " - Negociar Parcelas", FaturaTipo, selecionadas);
                AbasAguardando.Add(uuidNovaAba);
            });
        }

        /// <summary>
        /// Toggles the state of the checked invoices: the status of the first one decides whether
        /// the whole set is cancelled or reactivated. With no checked rows nothing happens.
        /// </summary>
        private void MenuCancelar_Click(object sender, RoutedEventArgs e)
        {
            var selecionadas = ClasseSource.GetContent<Fatura>(((List<ClasseSource>)(GradeFatura.ItemsSource) ?? new List<ClasseSource>()).Where(x => x.Checado));
            if (!selecionadas.Any()) { return; }
            Fatura_ViewModel contexto = (Fatura_ViewModel)DataContext;
            if (selecionadas.First().Status == FaturaStatus.Ativo)
            {
                contexto.CancelarFaturasCommand.Execute(selecionadas);
            }
            else
            {
                contexto.ReativarFaturasCommand.Execute(selecionadas);
            }
        }

        /// <summary>
        /// Opens the cheque listing for the filtered person; needs a person filter with a non-zero
        /// Id.
        /// </summary>
        private void Cheques_Click(object sender, MouseButtonEventArgs e)
        {
            Fatura_ViewModel contexto = (Fatura_ViewModel)DataContext;
            if (contexto == null || contexto.IsBusy) { return; }
            if (contexto.FiltroPessoa == null || contexto.FiltroPessoa.Id == 0) { return; }
            PantherTabs.Instancia.AbrirAba(typeof(ChequeListagem_Window), null, contexto.FiltroPessoa);
        }

        /// <summary>
        /// Changes the collection method of the checked invoices after the user picks one; an empty
        /// selection or a closed dialog stops here, and success refreshes the grid.
        /// </summary>
        private void MenuAlterarFormaCobranca_Click(object sender, RoutedEventArgs e)
        {
            Fatura_ViewModel contexto = (Fatura_ViewModel)DataContext;
            if (contexto == null || contexto.IsBusy) { return; }
            List<Fatura> selecionadas = ClasseSource.GetContent<Fatura>(((List<ClasseSource>)(GradeFatura.ItemsSource) ?? new List<ClasseSource>()).Where(x => x.Checado));
            if (!selecionadas.Any()) { return; }

            FormaCobrancaListagem_Window winListagem = new FormaCobrancaListagem_Window();
            winListagem.ShowDialog();
            if (winListagem.Tag == null) { return; }
            (contexto.AlterarFormaCobrancaCommand as Tools.CommandHandler).Execute(selecionadas, (FormaCobranca)winListagem.Tag);
        }

        /// <summary>
        /// Opens an empty parcel-generation tab for this invoice type, with null instead of a list
        /// of invoices, and tracks it for a refresh on close.
        /// </summary>
        private void MenuGerarParcelas_Click(object sender, RoutedEventArgs e)
        {
            string uuidNovaAba = PantherTabs.Instancia.AbrirAba(typeof(FaturaGerarParcelas_Window), Funcoes.GetEnumDescription(FaturaTipo) + " - Gerar Parcelas", FaturaTipo, null);
            AbasAguardando.Add(uuidNovaAba);
        }

        /// <summary>
        /// The checked invoices go straight to the command, even when there are none; the
        /// confirmation is asked in AntesExecutarComando.
        /// </summary>
        private void MenuDescontar_Click(object sender, RoutedEventArgs e)
        {
            Fatura_ViewModel contexto = (Fatura_ViewModel)DataContext;
            List<Fatura> selecionadas = ClasseSource.GetContent<Fatura>(((List<ClasseSource>)(GradeFatura.ItemsSource) ?? new List<ClasseSource>()).Where(x => x.Checado));
            contexto.DescontarFaturasCommand.Execute(selecionadas);
        }

        /// <summary>
        /// The checked invoices go straight to the reversal command, with no confirmation; success
        /// refreshes the grid.
        /// </summary>
        private void MenuEstornarDescontar_Click(object sender, RoutedEventArgs e)
        {
            Fatura_ViewModel contexto = (Fatura_ViewModel)DataContext;
            List<Fatura> selecionadas = ClasseSource.GetContent<Fatura>(((List<ClasseSource>)(GradeFatura.ItemsSource) ?? new List<ClasseSource>()).Where(x => x.Checado));
            contexto.EstornarDescontarFaturasCommand.Execute(selecionadas);
        }

        /// <summary>
        /// Prints the checked invoices as a simple A4 list, an A4 list with items, or a thermal
        /// list, depending on which menu entry sent the click.
        /// </summary>
        private async void MenuImprimirA4Simples_Click(object sender, RoutedEventArgs e)
        {
            Fatura_ViewModel contexto = (Fatura_ViewModel)DataContext;
            if (contexto == null || contexto.IsBusy) { return; }

            // Rows are taken from GradeFatura.Items through GetItemsOrdenados rather than from
            // ItemsSource, so the report follows the grid's displayed order.
            List<Fatura> faturas = ClasseSource.GetContent<Fatura>(FuncoesDesktop.GetItemsOrdenados<ClasseSource>(GradeFatura.Items).Where(x => x.Checado));
            using (FaturaRpt report = new FaturaRpt())
            {
                report.SetarParametro("Titulo", "Listagem de " + Funcoes.GetEnumDescription(FaturaTipo));
                report.SetarParametro("Filtros", "Registros selecionados manualmente");
                // The thermal print uses only the title and filter parameters and returns before
                // the action dialog; the using block still disposes the report.
                if (sender == MenuImprimirTermica)
                {
                    report.ImprimirListagemTermica(faturas);
                    return;
                }

                // The user picks view, PDF export or email; Cancelar ends here, as does an export
                // with no file path chosen.
                AcaoRelatorio acao = FuncoesDesktop.GetAcaoRelatorio();
                if (acao == AcaoRelatorio.Cancelar) { return; }
                if (acao == AcaoRelatorio.ExportarPdf)
                {
                    report.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                    if (Funcoes.IsNull(report.PathExportar)) { return; }
                }
                else if (acao == AcaoRelatorio.EnviarEmail)
                {
                    // For email the PDF goes to a path from GetNovoPathPdfEmail, later attached to
                    // the message.
                    report.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail("faturas");
                }
                report.Acao = acao;

                // The item variant loads items and nomenclature for each invoice on a worker
                // thread; IsBusy stays true meanwhile so the guarded handlers return early, and
                // the finally block clears it even if loading fails.
                if (sender == MenuImprimirA4ComItem)
                {
                    try
                    {
                        contexto.IsBusy = true;
                        await System.Threading.Tasks.Task.Run(() =>
                        {
                            foreach (var fatura in faturas)
                            {
                                fatura.FaturaItem = new FaturaItemBll(null).FaturaIten_Carregar(fatura);
                                fatura.Nomenclatura = new FaturaNomenclaturaBll(null).Carregar(fatura);
                            }
                        });
                    }
                    finally
                    {
                        contexto.IsBusy = false;
                    }
                }

                // The second argument selects the layout with items, matching the data loaded
                // above.
                report.ImprimirListagemA4(faturas, sender == MenuImprimirA4ComItem);

                // Viewing opens the prepared report in a viewer tab; email opens an email tab with
                // the exported PDF attached; PDF export needs nothing more.
                if (report.Acao == AcaoRelatorio.Visualizar)
                {
                    PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), "Faturas - Relatório", report.PathPrepared);
                }
                else if (acao == AcaoRelatorio.EnviarEmail)
                {
                    Email_Window.AtributosEnvioEmail atributos = new Email_Window.AtributosEnvioEmail();
                    // The subject puts the session company's trade name in brackets before
                    // "Faturas".
                    atributos.Assunto = "[" + Sessao.Current.Acesso.Empresa.NomeFantasia + "] Faturas";
                    atributos.Anexos = new List<string> { report.PathExportar };
                    PantherTabs.Instancia.AbrirAba(typeof(Email_Window), "Enviar Email - Faturas", atributos);
                }
            }
        }

        /// <summary>
        /// The button only opens its context menu of print options.
        /// </summary>
        private void BtnImprimir_Click(object sender, RoutedEventArgs e)
        {
            BtnImprimir.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Starts boleto emission for the checked invoices: confirms, asks for a bank account, then
        /// runs EmitirBoletosCommand with the account and the invoices. DepoisExecutarComando then
        /// writes the files.
        /// </summary>
        private void MenuEmitirBoleto_Click(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                List<Fatura> selecionadas = ClasseSource.GetContent<Fatura>(((List<ClasseSource>)GradeFatura.ItemsSource ?? new List<ClasseSource>()).Where(x => x.Checado));
                if (!selecionadas.Any())
                {
                    LorlarenMessageBox.LorlarenBox.Show("Nenhum registros selecionado", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                // Any answer but Yes stops before the account dialog opens.
                if (LorlarenMessageBox.LorlarenBox.Show("Deseja gerar a remessa das faturas selecionadas?", "Gerar Remessa/Boletos", MessageBoxButton.YesNo, MessageBoxImage.Question)
                    != MessageBoxResult.Yes)
                {
                    return;
                }
                // Only bank accounts are listed; closing the dialog without a choice ends the
                // operation.
                ContaListagem_Window winListagem = new ContaListagem_Window();
                winListagem.TipoFiltro = TipoConta.ContaBancaria;
                winListagem.ShowDialog();
                if (winListagem.Tag == null) { return; }
                (((Fatura_ViewModel)DataContext).EmitirBoletosCommand as Tools.CommandHandler).Execute(winListagem.Tag, selecionadas);
            });
        }

        /// <summary>
        /// Moves the due dates of the checked invoices to a day the user types, after which
        /// DepoisExecutarComando refreshes the grid.
        /// </summary>
        private void MenuAlterarDiaVencimento_Click(object sender, RoutedEventArgs e)
        {
            Fatura_ViewModel contexto = (Fatura_ViewModel)DataContext;
            if (contexto == null || contexto.IsBusy) { return; }
            List<Fatura> selecionadas = ClasseSource.GetContent<Fatura>(((List<ClasseSource>)(GradeFatura.ItemsSource) ?? new List<ClasseSource>()).Where(x => x.Checado));
            if (!selecionadas.Any()) { return; }

            // The input box starts with "1"; an empty answer stops the operation.
            string strDiaVencimento = LorlarenMessageBox.LorlarenInputBox.Show("Informe o dia dos vencimentos", "Alterar Vencimentos", MessageBoxImage.Asterisk, "1", false);
            if (Funcoes.IsNull(strDiaVencimento)) { return; }
            // A parsed value of 0 stops here; other values are passed to the command without a
            // range check at this point.
            long diaVencimento = Funcoes.StrToLongDef(strDiaVencimento, 0);
            if (diaVencimento == 0) { return; }

            (contexto.AlterarDiaVencimentoCommand as Tools.CommandHandler).Execute(selecionadas, diaVencimento);
        }

        /// <summary>
        /// Exports the stored or regenerated PDF of each checked invoice's boleto to a chosen
        /// folder. Each invoice is handled in its own try block, so one failure is recorded and the
        /// loop moves on.
        /// </summary>
        private void MenuExtornarBoletos_Click(object sender, RoutedEventArgs e)
        {
            Fatura_ViewModel contexto = (Fatura_ViewModel)DataContext;
            if (contexto == null || contexto.IsBusy) { return; }
            List<Fatura> selecionadas = ClasseSource.GetContent<Fatura>(((List<ClasseSource>)(GradeFatura.ItemsSource) ?? new List<ClasseSource>()).Where(x => x.Checado));
            if (!selecionadas.Any())
            {
                LorlarenMessageBox.LorlarenBox.Show("Nenhum registros selecionado", "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // An empty folder choice cancels before any database access.
            string pasta = FuncoesDesktop.SelecionarDiretorio();
            if (Funcoes.IsNull(pasta)) { return; }

            int exportados = 0;
            List<string> falhas = new List<string>();
            // One connection serves every invoice in the loop, including the regeneration and save
            // of API boletos.
            using (Conexao cx = new Conexao())
            {
                foreach (var f in selecionadas)
                {
                    try
                    {
                        // An invoice with no boleto record becomes a failure with its own message
                        // instead of stopping the export.
                        FaturaBoleto boleto = new FaturaBoletoDal(cx).Carregar(f);
                        if (boleto == null) { throw new ArgumentException("A fatura não possui boleto emitido."); }
                        f.Boleto = boleto;
                        byte[] arquivo;
                        // Boletos with an API account are PDFs: they are regenerated and saved
                        // when no file is stored or when the account's BancoNumero is not 748;
                        // otherwise the stored bytes are used as they are.
                        if (boleto.ContaApi != null)
                        {
                            if (boleto.Arquivo == null || boleto.ContaApi.BancoNumero != 748)
                            {
                                using (BoletoRpt rpt = new BoletoRpt())
                                {
                                    Empresa emp = new EmpresaDal(cx).Carregar(boleto.Fatura.IdEmpresa, CargaBusca.Completa);
                                    Pessoa pes = new PessoaDal(cx).Carregar(boleto.Fatura.Pessoa.Id, CargaBusca.Completa);
                                    boleto.Arquivo = rpt.GerarPdf(boleto, emp, pes);
                                    new FaturaBoletoDal(cx).SalvarArquivo(boleto.Fatura.Id, boleto.Arquivo);
                                }
                            }
                            arquivo = boleto.Arquivo;
                        }
                        else
                        {
                            // Remessa boletos must already have a stored file, which is converted
                            // by BoletoHtmlToPdf; nothing is regenerated for them.
                            if (boleto.Arquivo == null) { throw new ArgumentException("O boleto de remessa não possui arquivo gravado."); }
                            arquivo = FuncoesDesktop.BoletoHtmlToPdf(boleto.Arquivo);
                        }
                        // File names come from FaturaBoletoBll.NomeBoleto, so boletos with the
                        // same name overwrite one another in the folder.
                        System.IO.File.WriteAllBytes(System.IO.Path.Combine(pasta, FaturaBoletoBll.NomeBoleto(boleto) + ".pdf"), arquivo);
                        exportados++;
                    }
                    catch (Exception exp)
                    {
                        Funcoes.GravarLog(exp);
                        // Each failure is logged and kept as a line with the invoice Id and the
                        // error, e.g. "Fatura #1,234: A fatura não possui boleto emitido." under
                        // an en-US culture.
                        falhas.Add(String.Format("Fatura #{0:N0}: {1}", f.Id, exp.Message));
                    }
                }
            }
            // The summary appears only when something failed: with 3 exported and 1 failure it
            // reads "3 boleto(s) exportado(s) e 1 com falha:", a blank line, then one line per
            // failure.
            if (falhas.Any())
            {
                LorlarenMessageBox.LorlarenBox.Show(String.Format("{0} boleto(s) exportado(s) e {1} com falha:{2}{2}{3}", exportados, falhas.Count, Environment.NewLine, String.Join(Environment.NewLine, falhas)), "Exportar Boletos", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            // The folder is opened only when at least one file was written.
            if (exportados > 0) { Process.Start(pasta); }
        }
        #endregion
    }
}
