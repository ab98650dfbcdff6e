/*
 * Lists account movements (ContaMovimentacao) with filters and drives two view models: one for
 * movements and one for account closings shown in GradeFechamento. Each view model raises events
 * before and after a command, and the handlers here copy the grid selection in, ask for
 * confirmations, and cancel when needed. Afterwards they rebind the grid, restore the earlier row,
 * show balances and rerun the search after changes. Tabs opened for new, edit or transfer are
 * tracked by uuid, so that closing one refreshes the list. OnInitialized must run first, since it
 * creates the view models and the waiting list the other handlers use.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.SimpleChildWindow;
using MaterialDesignThemes.Wpf;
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
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class ContaMovimentacaoListagem_Window : MetroWindow, IPantherWindow
    {
        /// <summary>
        /// When Funcoes.IsNull holds for this value, the window opens read-only: the edit buttons
        /// are hidden, and BtnConciliar also stays hidden after a search.
        /// </summary>
        public string AbaUuid { get; set; }
        /// <summary>
        /// Uuids of tabs this window opened; AoFecharUmaAba reruns the search when one of them
        /// closes. Created in OnInitialized, so it is null before that.
        /// </summary>
        public List<string> AbasAguardando { get; set; }

        /// <summary>
        /// Id of the row selected when a search starts, saved in AntesExecutarComando and used in
        /// DepoisExecutarComando to select the same row in the new results.
        /// </summary>
        private long? MovimentacaoId;

        public ContaMovimentacaoListagem_Window()
        {
            InitializeComponent();
        }

        #region Eventos

        /// <summary>
        /// Sets button visibility, creates and wires both view models, subscribes to tab closing
        /// and, when the last tab tag holds movements, shows them without running a search.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            if (Funcoes.IsNull(AbaUuid))
            {
                BtnCadastrar.Visibility = Visibility.Collapsed;
                BtnAlterar.Visibility = Visibility.Collapsed;
                BtnExcluir.Visibility = Visibility.Collapsed;
                BtnConciliar.Visibility = Visibility.Collapsed;
                BtnOutrasOperacaoes.Visibility = Visibility.Collapsed;
            }
            else
            {
                BtnCadastrar.Visibility = Visibility.Visible;
                BtnAlterar.Visibility = Visibility.Visible;
                BtnExcluir.Visibility = Visibility.Visible;
                BtnConciliar.Visibility = Visibility.Visible;
                BtnOutrasOperacaoes.Visibility = Visibility.Visible;
            }

            PanelMaisFiltros.Visibility = Visibility.Collapsed;
            FuncoesDesktop.SetarFoco(TxtConta);

            // The movement view model is created here, so any handler that casts DataContext
            // before this point gets null.
            this.DataContext = new ContaMovimentacao_ViewModel();
            (this.DataContext as ContaMovimentacao_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (this.DataContext as ContaMovimentacao_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            // The menus share the window's view model so that their command bindings reach the
            // same instance the handlers listen to.
            MenuTranferencia.DataContext = this.DataContext;
            MenuTratarRetorno.DataContext = this.DataContext;

            this.AbasAguardando = new List<string>();
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

            // Closings get their own view model, and both closing menus are bound to it.
            GradeFechamento.DataContext = new ContaFechamento_ViewModel();
            (this.GradeFechamento.DataContext as ContaFechamento_ViewModel).AntesExecutarComando += Fechamento_AntesExecutarComando;
            (this.GradeFechamento.DataContext as ContaFechamento_ViewModel).DepoisExecutarComando += Fechamento_DepoisExecutarComando;
            MenuFechamento.DataContext = GradeFechamento.DataContext;
            MenuExcluirFechamento.DataContext = GradeFechamento.DataContext;

            // When the tab was opened with a List<ContaMovimentacao>, that list goes into the view
            // model and the grid directly, and no query runs.
            if (PantherTabs.Instancia.LastTag is List<ContaMovimentacao> movimentacoes)
            {
                (this.DataContext as ContaMovimentacao_ViewModel).Movimentacoes = movimentacoes;
                this.GradeResultado.ItemsSource = ClasseSource.GetSource(movimentacoes, false);
                FuncoesDesktop.AtualizarElemento(this.GradeResultado);
            }
        }

        /// <summary>
        /// Ação das teclas pressionadas no modelo window
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled is set first and reset for any other key, so only F5 is consumed; in
            // read-only mode F5 is still consumed, but BtnCadastrar_Click returns early because
            // the button is hidden.
            e.Handled = true;

            if (e.Key == Key.F5)
            {
                // Passing BtnCadastrar as sender makes the shared click handler open a new record,
                // not an edit.
                this.BtnCadastrar_Click(this.BtnCadastrar, e);
                return;
            }

            e.Handled = false;
        }

        /// <summary>
        /// Evento que anta o fechamento da aba e passa para processo de saída
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            // Texto carries the uuid of the closed tab; tabs not opened from this window are
            // ignored.
            var uuid = (e as PantherEventArgs).Texto;
            if (this.AbasAguardando.Contains(uuid))
            {
                (this.DataContext as ContaMovimentacao_ViewModel).PesquisarCommand.Execute(null);
                this.AbasAguardando.Remove(uuid);
            }
        }

        /// <summary>
        /// Antes de executar os comandos
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            // Runs before every movement command. Dispatcher.Invoke waits for the UI thread, so
            // the grid selection is already copied into the view model when the branches below
            // read it.
            var contexto = (ContaMovimentacao_ViewModel)sender;
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new System.Action(() =>
            {
                if (this.GradeResultado.SelectedItem != null)
                {
                    contexto.MovimentacaoSelecionada = (this.GradeResultado.SelectedItem as ClasseSource).Content as ContaMovimentacao;
                }
            }));

            // For a search: remember the selected id, clear the selection, reset both balance
            // labels, then load the closings of the filtered account or clear them when no account
            // is set.
            if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                this.MovimentacaoId = contexto.MovimentacaoSelecionada?.Id;
                contexto.MovimentacaoSelecionada = null;
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new System.Action(() =>
                {
                    this.TxtSaldoBruto.Text = "Saldo Bruto: R$ 0,00";
                    this.TxtSaldoConciliado.Text = "Saldo Compensado: R$ 0,00";
                    if (contexto.FiltroConta?.Id > 0)
                    {
                        (this.GradeFechamento.DataContext as ContaFechamento_ViewModel).FiltroConta = contexto.FiltroConta;
                        (this.GradeFechamento.DataContext as ContaFechamento_ViewModel).ListarFechamentos.Execute(null);
                    }
                    else
                    {
                        (this.GradeFechamento.DataContext as ContaFechamento_ViewModel).Fechamentos = null;
                    }
                    this.GradeFechamento.Items.Refresh();
                }));
            }
            else if (contexto.ComandoExecutado == contexto.ExcluirCommand)
            {
                // Answering No gives true and cancels the deletion; Yes leaves ComandoCancelado
                // false and the command runs.
                var msg = LorlarenMessageBox.LorlarenBox.Show("Deseja excluir esta movimentação?", "Excluir movimentação", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;
                contexto.ComandoCancelado = msg;
            }
        }

        /// <summary>
        /// Depois de executar os comandos
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            // Runs after every movement command; a cancelled command ends here silently, and a
            // failed one shows RespostaComando.
            var contexto = (ContaMovimentacao_ViewModel)sender;
            if (contexto.ComandoCancelado)
            {
                return;
            }

            if (!contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Search results are bound on the UI thread; the return below skips the other
            // branches.
            if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                int idx = 0;
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new System.Action(() =>
                {
                    if (contexto.FiltroConta?.Id > 0)
                    {
                        // Only bank accounts show the Conciliar button (and only outside read-only
                        // mode) and the conciliation columns; the DgcSaldo column is shown for
                        // cash accounts. With no account filter, the previous visibilities stay as
                        // they were.
                        this.BtnConciliar.Visibility = contexto.FiltroConta.IsContaBancaria && !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
                        this.DgcConciliado.Visibility = contexto.FiltroConta.IsContaBancaria ? Visibility.Visible : Visibility.Collapsed;
                        this.DgcSaldo.Visibility = contexto.FiltroConta.IsCaixa ? Visibility.Visible : Visibility.Collapsed;
                        this.DgcSaldoA.Visibility = contexto.FiltroConta.IsContaBancaria ? Visibility.Visible : Visibility.Collapsed;
                        this.DgcSaldoAB.Visibility = contexto.FiltroConta.IsContaBancaria ? Visibility.Visible : Visibility.Collapsed;
                    }

                    this.GradeResultado.ItemsSource = ClasseSource.GetSource(contexto.Movimentacoes, false);
                    if (contexto.Movimentacoes.Any())
                    {
                        idx = 0;
                    }

                    // Example: if id 42 was selected and sits at position 3 in the new list, idx
                    // becomes 3. If it is gone, FindIndex gives -1, the selection is cleared and
                    // the focus block is skipped.
                    if (this.MovimentacaoId.HasValue && this.MovimentacaoId.Value > 0)
                    {
                        idx = contexto.Movimentacoes.FindIndex(v => v.Id == this.MovimentacaoId.Value);
                    }

                    this.GradeResultado.SelectedIndex = idx;
                    if (this.GradeResultado.Items.Count > idx && idx > -1)
                    {
                        this.GradeResultado.Focus();
                        // Puts the current cell on the sixth column (index 5) of the chosen row,
                        // so the grid needs at least six columns.
                        this.GradeResultado.CurrentCell = new DataGridCellInfo(this.GradeResultado.Items[idx], this.GradeResultado.Columns[5]);
                        this.GradeResultado.BeginEdit();
                        this.GradeResultado.CommitEdit();
                    }

                    // Balances come from the account's last movement as returned by
                    // ContaMovimentacaoDal.Ultima; when none comes back, an empty
                    // ContaMovimentacao supplies its default balances. The connection is opened on
                    // the UI thread and disposed by the using block.
                    if (contexto.FiltroConta?.Id > 0)
                    {
                        ContaMovimentacao ultimaMovimentacao = null;
                        using (var conexao = new Conexao())
                        {
                            ultimaMovimentacao = new ContaMovimentacaoDal(conexao).Ultima(contexto.FiltroConta) ?? new ContaMovimentacao();
                        }
                        // "C2" formats the value as currency with two decimals in the current
                        // culture.
                        this.TxtSaldoBruto.Text = "Saldo Bruto: " + ultimaMovimentacao.SaldoBruto.ToString("C2");
                        this.TxtSaldoConciliado.Text = "Saldo Compensado: " + ultimaMovimentacao.SaldoCompensado.ToString("C2");
                    }
                }));
                return;
            }

            // These commands change data, so the search runs again; that run goes back through
            // both handlers, which restores the row and the balances.
            if (contexto.ComandoExecutado == contexto.AlterarConciliadoCommand || contexto.ComandoExecutado == contexto.ExcluirCommand || contexto.ComandoExecutado == contexto.TransferirCommand)
            {
                contexto.PesquisarCommand.Execute(null);
                return;
            }

            if (contexto.ComandoExecutado == contexto.TratarRetornoCommand)
            {
                // Tag is cast to List<ContaRetorno>; each item is printed to a preview file and
                // opened in its own tab, with a one-second pause on the calling thread between
                // items.
                foreach (var ret in (List<ContaRetorno>)contexto.Tag)
                {
                    Funcoes.GravarLog("[Retorno Bancário]" + Environment.NewLine + contexto.AvisosComando);
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new System.Action(() =>
                    {
                        using (var rep = new ContaRemessaRpt())
                        {
                            rep.Acao = AcaoRelatorio.Visualizar;
                            rep.ImprimirRetorno(ret, null);
                            PantherTabs.Instancia.AbrirAba(typeof(Window.VisualizadorRelatorio_Window), "Retorno Bancário - Impressão", rep.PathPrepared);
                        }
                    }));

                    Thread.Sleep(1000);
                }

                // After every item is shown, the list is refreshed and the command's summary
                // message appears.
                contexto.PesquisarCommand.Execute(null);

                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, string.Empty, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Runs before every closing command. It marks the movement view model busy, so the clicks
        /// that check IsBusy are ignored until Fechamento_DepoisExecutarComando clears it. It also
        /// copies the current account filter into the closing view model.
        /// </summary>
        private void Fechamento_AntesExecutarComando(object sender, EventArgs e)
        {
            var contexto = (ContaFechamento_ViewModel)sender;
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new System.Action(() =>
            {
                (this.DataContext as ContaMovimentacao_ViewModel).IsBusy = true;
                contexto.FiltroConta = (this.DataContext as ContaMovimentacao_ViewModel).FiltroConta;
            }));

            if (contexto.ComandoExecutado == contexto.IncluirFechamentoCommand)
            {
                // Proposes the current date and time in dd/MM/yyyy HH:mm:ss, which the user may
                // edit. When the answer converts to no date, the command is cancelled.
                var strDataHora = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new System.Action(() =>
                {
                    strDataHora = LorlarenMessageBox.LorlarenInputBox.Show("Infome a data e hora do fechamento", "Fechamento", MessageBoxImage.Information, strDataHora);
                }));
                var dtFechamento = Funcoes.StrToDateNull(strDataHora);
                if (!dtFechamento.HasValue)
                {
                    contexto.ComandoCancelado = true;
                    return;
                }

                // The new closing is handed over as the selection for the include command to save.
                contexto.FechamentoSelecionado = new ContaFechamento { Conta = contexto.FiltroConta, DataHora = dtFechamento.Value };
                return;
            }

            if (contexto.ComandoExecutado == contexto.ExcluirFechamentoCommand)
            {
                // A null selection or one with Id 0 counts as nothing chosen.
                if (contexto.FechamentoSelecionado == null || contexto.FechamentoSelecionado.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um fechamento para continuar", "Excluir fechamento", MessageBoxButton.OK, MessageBoxImage.Information);
                    contexto.ComandoCancelado = true;
                    return;
                }

                // Only an explicit Yes lets the deletion run.
                contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Deseja excluir o fechamento selecionado?", "Excluir fechamento", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes;
            }
        }

        /// <summary>
        /// IsBusy is cleared before the cancel and failure checks, so the movement screen is
        /// released in every outcome.
        /// </summary>
        private void Fechamento_DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = (ContaFechamento_ViewModel)sender;

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new System.Action(() =>
            {
                (this.DataContext as ContaMovimentacao_ViewModel).IsBusy = false;
            }));

            if (contexto.ComandoCancelado)
            {
                return;
            }

            if (!contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (contexto.ComandoExecutado == contexto.ListarFechamentos)
            {
                // Sorts the closings newest first; an empty list is left as it is.
                if (contexto.Fechamentos.Any())
                {
                    contexto.Fechamentos = contexto.Fechamentos.OrderByDescending(f => f.DataHora).ToList();
                }
                return;
            }
            else if (contexto.ComandoExecutado == contexto.IncluirFechamentoCommand || contexto.ComandoExecutado == contexto.ExcluirFechamentoCommand)
            {
                // After an include or delete, the closings are listed again, and that run passes
                // through both closing handlers.
                contexto.ListarFechamentos.Execute(null);
            }
        }
        #endregion Eventos

        #region Controles

        /// <summary>
        /// Ação do botão de mais filtros
        /// </summary>
        private void BtnMaisFiltro_Click(object sender, RoutedEventArgs e)
        {
            // Toggles based on whether the panel is currently visible and keeps the icon and label
            // in step with it.
            var isVisible = !PanelMaisFiltros.IsVisible;
            this.PanelMaisFiltros.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            this.ImgMaisFiltro.Kind = isVisible ? PackIconKind.Minus : PackIconKind.Plus;
            this.LblMaisFiltro.Text = isVisible ? "Menos Filtros" : "Mais Filtros";
        }

        /// <summary>
        /// Ação dos campos de filtro
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete clears the filter bound to the sender, F3 opens the lookup for the account or
            // cheque field, and Space on the grid toggles the row check. Any other key is left
            // unhandled.
            e.Handled = true;
            if (e.Key == Key.Delete)
            {
                if (sender == this.TxtConta)
                {
                    (this.DataContext as ContaMovimentacao_ViewModel).FiltroConta = null;
                }
                else if (sender == this.CmbConciliado)
                {
                    (this.DataContext as ContaMovimentacao_ViewModel).FiltroIsConciliado = null;
                }
                else if (sender == this.CmbProgramado)
                {
                    (this.DataContext as ContaMovimentacao_ViewModel).FiltroIsFiscal = null;
                }
                else if (sender == this.TxtPessoaCheque)
                {
                    (this.DataContext as ContaMovimentacao_ViewModel).FiltroCheque = null;
                }
                else if (sender == this.CmbTipoMovimentacao)
                {
                    (this.DataContext as ContaMovimentacao_ViewModel).FiltroTipoMovimentacao = null;
                }
                else
                {
                    e.Handled = false;
                }

                return;
            }

            if (e.Key == Key.F3)
            {
                if (sender == this.TxtConta)
                {
                    this.Button_Click(this.TxtConta, e);
                }
                if (sender == this.TxtPessoaCheque)
                {
                    this.Button_Click(this.TxtPessoaCheque, e);
                }
                else
                {
                    e.Handled = false;
                }

                return;
            }

            // The Checado flag set here decides which rows the print path in Button_Click sends to
            // the report.
            if (sender == this.GradeResultado && e.Key == Key.Space)
            {
                if (this.GradeResultado.SelectedItem != null && this.GradeResultado.SelectedItem is ClasseSource)
                {
                    (this.GradeResultado.SelectedItem as ClasseSource).Checado = !(this.GradeResultado.SelectedItem as ClasseSource).Checado;
                    return;
                }
            }

            e.Handled = false;
        }

        /// <summary>
        /// Ação dos campos de filtro
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Handles the account and cheque lookups and printing; nothing happens while the view
            // model is busy.
            var contexto = (ContaMovimentacao_ViewModel)this.DataContext;
            if (contexto == null || contexto.IsBusy)
            {
                return;
            }

            if (sender == this.TxtConta || sender == this.BtnConta)
            {
                var frm = new ContaListagem_Window();
                frm.ShowDialog();
                // The picker returns its choice in Tag; a null Tag leaves the current filter
                // unchanged.
                if (frm.Tag != null)
                {
                    (this.DataContext as ContaMovimentacao_ViewModel).FiltroConta = (Conta)frm.Tag;
                    return;
                }
            }
            else if (sender == this.TxtPessoaCheque || sender == this.BtnCheque)
            {
                var frm = new ChequeListagem_Window();
                // Restricts the cheque picker to a single selection.
                frm.SelecionarVarios = false;
                frm.ShowDialog();
                if (frm.Tag != null)
                {
                    (this.DataContext as ContaMovimentacao_ViewModel).FiltroCheque = (Cheque)frm.Tag;
                    return;
                }
            }
            else if (sender == this.BtnImprimir)
            {
                if (contexto.IsBusy)
                {
                    return;
                }

                // Only checked rows go to the report, in the grid's current order; with none
                // checked, the report gets an empty set.
                var movimentacoes = ClasseSource.GetContent<ContaMovimentacao>(FuncoesDesktop.GetItemsOrdenados<ClasseSource>(this.GradeResultado.Items).Where(x => x.Checado));

                using (var rep = new ContaMovimentacaoRpt())
                {
                    // Each filter part ends in " | ", so after Trim the summary still ends with
                    // "|".
                    var filtros = string.Empty;
                    filtros += $"Período: {contexto.FiltroDataI.Value:dd/MM/yyyy} a {contexto.FiltroDataF.Value:dd/MM/yyyy} | ";

                    if (contexto.FiltroConta?.Id > 0)
                    {
                        filtros += $"Conta/Caixa: {contexto.FiltroConta.Nome} | ";
                    }

                    if (contexto.FiltroCheque?.Id > 0)
                    {
                        filtros += $"Cheque Número: {contexto.FiltroCheque.Numero} | ";
                    }

                    if (contexto.FiltroIsConciliado.HasValue)
                    {
                        filtros += $"Conciliado: {(contexto.FiltroIsConciliado.Value ? "Sim" : "Não")} | ";
                    }

                    if (contexto.FiltroIsFiscal.HasValue)
                    {
                        filtros += $"Fiscal: {(contexto.FiltroIsFiscal.Value ? "Sim" : "Não")} | ";
                    }

                    if (contexto.FiltroDocumento.IsNotNull())
                    {
                        filtros += $"Documento: {contexto.FiltroDocumento} | ";
                    }

                    rep.SetarParametro("Titulo", "Listagem de Conta Movimentação");
                    rep.SetarParametro("Filtros", filtros.Trim());

                    // The user picks what to do with the report; Nenhuma ends here without
                    // printing.
                    var acao = FuncoesDesktop.GetAcaoRelatorio();
                    if (acao == AcaoRelatorio.Nenhuma)
                    {
                        return;
                    }

                    if (acao == AcaoRelatorio.ExportarPdf)
                    {
                        rep.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                        // A cancelled save dialog leaves no path, and nothing is printed.
                        if (Funcoes.IsNull(rep.PathExportar))
                        {
                            return;
                        }
                    }
                    else if (acao == AcaoRelatorio.EnviarEmail)
                    {
                        // For email, the PDF goes to a new path that is then attached below.
                        rep.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail("Conta Movimentação");
                    }

                    rep.Acao = acao;
                    rep.ImprimirMovimentacoes(movimentacoes);

                    // Visualizar opens the prepared file in a preview tab; email opens an email
                    // tab with the exported PDF as an attachment.
                    if (rep.Acao == AcaoRelatorio.Visualizar)
                    {
                        PantherTabs.Instancia.AbrirAba(typeof(Window.VisualizadorRelatorio_Window), "Conta Movimentação - Relatório", rep.PathPrepared);
                    }
                    else if (acao == AcaoRelatorio.EnviarEmail)
                    {
                        Email_Window.AtributosEnvioEmail atributos = new Email_Window.AtributosEnvioEmail()
                        {
                            Assunto = $"[{Sessao.Current.Acesso.Empresa.NomeFantasia}] Conta Movimentação",
                            Anexos = new List<string> { rep.PathExportar }
                        };
                        PantherTabs.Instancia.AbrirAba(typeof(Email_Window), "Enviar Email - Conta Movimentação", atributos);
                    }
                }
            }
        }

        #region '--- UI Events ---'

        /// <summary>
        /// The header checkbox sets every row to its own state. Does nothing until ItemsSource
        /// holds the List&lt;ClasseSource&gt; set from ClasseSource.GetSource.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            (this.GradeResultado.ItemsSource as List<ClasseSource>)?.ForEach(f => f.Checado = (sender as CheckBox).IsChecked.Value);
        }

        /// <summary>
        /// Mirrors the grid selection into the view model; with no row selected, the selection
        /// becomes null.
        /// </summary>
        private void GradeResultado_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (this.DataContext as ContaMovimentacao_ViewModel).MovimentacaoSelecionada = (ContaMovimentacao)(this.GradeResultado.SelectedItem as ClasseSource)?.Content;
        }

        /// <summary>
        /// Shared by Cadastrar, Alterar and F5; the sender decides between a new movement and an
        /// edit. Edits need a selected row that did not come from a cheque.
        /// </summary>
        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            if (!BtnCadastrar.IsEnabled || !BtnCadastrar.IsVisible)
            {
                return;
            }

            var contexto = this.DataContext as ContaMovimentacao_ViewModel;
            if (contexto == null || contexto.IsBusy)
            {
                return;
            }

            if (this.GradeResultado.SelectedItem != null)
            {
                contexto.MovimentacaoSelecionada = (this.GradeResultado.SelectedItem as ClasseSource).Content as ContaMovimentacao;
            }

            if (sender == this.BtnAlterar)
            {
                if (contexto.MovimentacaoSelecionada == null)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                if (contexto.MovimentacaoSelecionada.Cheque?.Id > 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Não é possível alterar uma movimentação originada por um cheque", "Operação não permitida", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }

            // An edit passes the selected movement; a new movement passes the current account
            // filter instead. The returned uuid is tracked so that closing the tab refreshes the
            // search.
            string uuid = PantherTabs.Instancia.AbrirAba(typeof(ContaMovimentacaoCadastro_Window), null, sender == this.BtnAlterar ? contexto.MovimentacaoSelecionada : null, sender == this.BtnAlterar ? null : (this.DataContext as ContaMovimentacao_ViewModel).FiltroConta);
            this.AbasAguardando.Add(uuid);
        }

        private void BtnTransferencia_Click(object sender, RoutedEventArgs e)
        {
            // The transfer tab receives the current account filter and is tracked the same way as
            // the edit tab.
            string uuid = PantherTabs.Instancia.AbrirAba(typeof(ContaMovimentacaoTransferencia_Window), null, null, (this.DataContext as ContaMovimentacao_ViewModel).FiltroConta);
            this.AbasAguardando.Add(uuid);
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // Tag is cleared so that callers reading Tag after the window closes find no
            // selection.
            this.Tag = null;
            Close();
        }

        /// <summary>
        /// Asks for a bank account, then for return files, and passes both to TratarRetornoCommand;
        /// the results are handled in the TratarRetornoCommand branch of DepoisExecutarComando.
        /// </summary>
        private void MenuTratarRetorno_Click(object sender, RoutedEventArgs e)
        {
            var contexto = (ContaMovimentacao_ViewModel)this.DataContext;
            if (contexto == null || contexto.IsBusy)
            {
                return;
            }

            Conta conta = null;

            var frm = new ContaListagem_Window();
            // Limits the account picker to bank accounts.
            frm.TipoFiltro = TipoConta.ContaBancaria;
            frm.ShowDialog();
            if (frm.Tag != null)
            {
                conta = (Conta)frm.Tag;
            }
            // Closing the picker without a choice, or choosing an account with Id 0, stops here
            // with a warning.
            if (conta == null || conta.Id == 0)
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione uma conta para continuar", "Nenhuma conta selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            var arquivos = FuncoesDesktop.SelecionarArquivos("Retorno");
            // An empty file selection ends here without running the command.
            if (!arquivos.Any())
            {
                return;
            }

            ((CommandHandler)contexto.TratarRetornoCommand).Execute(conta, arquivos);
        }

        private void BtnOutrasOperacaoes_Click(object sender, RoutedEventArgs e)
        {
            // Opens the button's context menu on a normal click, not only on right-click.
            BtnOutrasOperacaoes.ContextMenu.IsOpen = true;
        }
        #endregion
        #endregion Controles
    }
}
