/*
 * Search screen for log records, built on a Log_ViewModel that runs the query and reports back
 * through DepoisExecutarComando, after which the grid is filled with ClasseSource wrappers whose
 * Checado flag marks rows. Keyboard shortcuts in the filter controls clear individual filters,
 * open a user picker or jump into the grid, and Space in the grid toggles a row's mark. Printing
 * takes only the marked rows and, depending on the report action the user picks, previews, exports
 * to PDF or opens an email tab with the PDF attached. Selecting a row publishes its Log to the
 * view model so that a double-click can open the detail panel.
 */
using MahApps.Metro.Controls;
using Lorlaren.Business;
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
    /// Lógica interna para log_Window.xaml
    /// </summary>
    ///
    public partial class Log_Window : MetroWindow, IPantherWindow
    {
        public Log_Window()

        {
            InitializeComponent();
        }

        #region IPantherWindow Members

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // The handler must be attached right after the view model is created, otherwise search
            // results never reach the grid.
            this.DataContext = new Log_ViewModel(null);
            (this.DataContext as Log_ViewModel).DepoisExecutarComando += DepoisExecutarComando;
            // The extra filters start hidden, so the icon is set to the matching closed state;
            // BtnMaisMenosFiltros_Click keeps the two in step afterwards.
            this.PanelMaisFiltros.Visibility = Visibility.Collapsed;
            this.ImageMaisMenosFiltros.Kind = MaterialDesignThemes.Wpf.PackIconKind.ArrowRightDropCircle;
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape is routed to BtnSair_Click, and Handled ends up false for every key, so the
            // keystroke still reaches the focused control.
            e.Handled = true;
            if (e.Key == Key.Escape)
            {
                BtnSair_Click(sender, e);
            }
            e.Handled = false;
        }

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }

        #endregion IPantherWindow Members

        #region Metodos

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            Log_ViewModel contexto = sender as Log_ViewModel;

            // A cancelled command shows nothing; a failed one shows the view model's
            // RespostaComando; only a successful search changes the grid.
            if (contexto.ComandoCancelado) return;

            if (!contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Ação não executada", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                return;
            }
            if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                // The grid update runs synchronously through the application dispatcher at
                // background priority, which places it on the UI thread whichever thread raised
                // the event.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)(() =>
                {
                    // Each Log is wrapped in a ClasseSource, which carries the Checado flag used
                    // by the check boxes, the Space key and printing.
                    this.GradeResultado.ItemsSource = ClasseSource.GetSource(contexto.Logs, false);
                }));
            }
        }

        #endregion Metodos

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Log_ViewModel contexto = (Log_ViewModel)this.DataContext;

            // F3, Delete and Ctrl+Enter stay handled so the control does not also act on them; any
            // other key reaches the control through the reset at the end.
            e.Handled = true;
            if (e.Key == Key.F3)
            {
                Button_Click(sender, e);
                return;
            }
            if (e.Key == Key.Delete)
            {
                // Delete clears only the filter behind the control that sent the key; from any
                // other control it does nothing, but the key is still swallowed.
                if (sender == this.CmbEmpresa)
                {
                    contexto.FiltroEmpresa = null;
                    return;
                }

                if (sender == this.TxtUsuario)
                {
                    contexto.FiltroUsuario = null;
                    return;
                }

                if (sender == this.CmbOperacao)
                {
                    contexto.FiltroTipoOperacao = null;
                    return;
                }

                return;
            }
            // Ctrl+Enter only acts when there are results. It selects the first row if nothing is
            // selected, so SelectedIndex is valid below, then puts the current cell on the first
            // column of that row.
            if (e.Key == Key.Enter && e.KeyboardDevice.Modifiers == ModifierKeys.Control && this.GradeResultado.Items.Count > 0)
            {
                if (this.GradeResultado.SelectedItem == null)
                    this.GradeResultado.SelectedItem = this.GradeResultado.Items[0];

                this.GradeResultado.Focus();
                this.GradeResultado.CurrentCell = new DataGridCellInfo(GradeResultado.Items[GradeResultado.SelectedIndex], GradeResultado.Columns[0]);
                this.GradeResultado.BeginEdit();
                this.GradeResultado.CommitEdit();
                return;
            }
            e.Handled = false;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Log_ViewModel contexto = ((Log_ViewModel)this.DataContext);
            // The picker is modal and returns the chosen user through its Tag; if Tag stays null
            // the user filter keeps its current value.
            UsuarioListagem_Window f = new UsuarioListagem_Window();
            f.ShowDialog();
            if (f.Tag != null)
            {
                contexto.FiltroUsuario = (Usuario)f.Tag;
            }
        }

        /// <summary>
        /// Copies this check box's state to every row, marking or unmarking all of them at once;
        /// the null check skips this when no search has run.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            (this.GradeResultado.ItemsSource as List<ClasseSource>)?.ForEach((f) => { f.Checado = (sender as CheckBox).IsChecked.Value; });
        }

        private void CheckBox_Checked_1(object sender, RoutedEventArgs e)
        {
            List<ClasseSource> itens = (this.GradeResultado.ItemsSource as List<ClasseSource>).Where(x => x.Checado).ToList();
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // With no tab id the window was opened on its own and is closed directly; otherwise
            // the tab manager closes its tab.
            this.Tag = null;
            if (Funcoes.IsNull(AbaUuid))
                this.Close();
            else
                PantherTabs.Instancia.FecharAba(AbaUuid);
        }

        private void GradeResultado_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space flips the mark of the selected row; the event is not marked handled, so the
            // grid still gets the key.
            if (sender == this.GradeResultado && e.Key == Key.Space)
            {
                if (this.GradeResultado.SelectedItem != null && this.GradeResultado.SelectedItem is ClasseSource)
                {
                    (this.GradeResultado.SelectedItem as ClasseSource).Checado = !(this.GradeResultado.SelectedItem as ClasseSource).Checado;
                }
                return;
            }
        }

        private void BtnImprimir_Click(object sender, RoutedEventArgs e)
        {
            // Printing is skipped when no search has filled the grid or while the view model is
            // busy.
            if (this.GradeResultado.ItemsSource == null)
                return;
            if ((this.DataContext as Log_ViewModel).IsBusy)
            {
                return;
            }
            // The marked rows are gathered from the grid's Items through GetItemsOrdenados and
            // unwrapped back to Log objects.
            List<Log> cotacoes = ClasseSource.GetContent<Log>(FuncoesDesktop.GetItemsOrdenados<ClasseSource>(this.GradeResultado.Items).Where(x => x.Checado));

            if (!cotacoes.Any())
            {
                LorlarenMessageBox.LorlarenBox.Show("Nenhum registro selecionado para impressão", "Comando não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // The using block disposes the report after whichever action is run. Cancel leaves at
            // once; PDF export also leaves when the save dialog returns no path; email writes to a
            // path generated for the attachment.
            using (LogRpt relatorio = new LogRpt())
            {
                relatorio.SetarParametro("Filtros", "Registros selecionados manualmente");
                relatorio.SetarParametro("Titulo", "Histórico/Logs - " + DateTime.Now.ToString("dd/MM/yyyy"));
                AcaoRelatorio acao = FuncoesDesktop.GetAcaoRelatorio();
                if (acao == AcaoRelatorio.Cancelar) return;
                if (acao == AcaoRelatorio.ExportarPdf)
                {
                    relatorio.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                    if (Funcoes.IsNull(relatorio.PathExportar)) return;
                }
                else if (acao == AcaoRelatorio.EnviarEmail)
                {
                    relatorio.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail("Histórico/Logs");
                }

                relatorio.Acao = acao;
                relatorio.Imprimir(cotacoes);
                if (relatorio.Acao == AcaoRelatorio.Visualizar)
                {
                    // Preview opens the prepared report in a viewer tab, and email opens a compose
                    // tab with the exported PDF attached.
                    PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), "Histórico/Logs - Relatório", relatorio.PathPrepared, null);
                }
                else if (acao == AcaoRelatorio.EnviarEmail)
                {
                    Email_Window.AtributosEnvioEmail emailAtrib = new Email_Window.AtributosEnvioEmail();
                    emailAtrib.Assunto = string.Format("Histórico/Logs Dia: {0} Empresa: {1}", DateTime.Now, Sessao.Current.Acesso.Empresa.NomeFantasia);
                    emailAtrib.Anexos = new List<string> { relatorio.PathExportar };

                    PantherTabs.Instancia.AbrirAba(typeof(Email_Window), "Enviar Email - Histórico/Logs", emailAtrib, null);
                }
            }
        }

        private void GradeResultado_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Log_ViewModel contexto = (Log_ViewModel)this.DataContext;
            // Cleared first so that an empty selection leaves LogSelecionado null, which the
            // double-click handler relies on.
            contexto.LogSelecionado = null;
            if (this.GradeResultado.SelectedItem != null)
                contexto.LogSelecionado = (Log)(this.GradeResultado.SelectedItem as ClasseSource).Content;

            if (this.PanelItens.IsOpen && contexto.LogSelecionado?.Descricao?.Any() == true)
            {
                contexto.LogSelecionado.Descricao = ((Log)(this.GradeResultado.SelectedItem as ClasseSource).Content).Descricao;
            }
        }

        private void GradeResultado_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Log_ViewModel contexto = (Log_ViewModel)this.DataContext;
            // Double-clicking opens the detail panel only when a row is selected.
            if (contexto.LogSelecionado == null)
                return;
            this.PanelItens.IsOpen = true;
            if (contexto.LogSelecionado?.Id > 0)
            {
                contexto.LogSelecionado.Descricao = ((Log)(this.GradeResultado.SelectedItem as ClasseSource).Content).Descricao;
            }
        }

        private void BtnMaisMenosFiltros_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the extra filters, then updates the icon and label from the panel's
            // visibility.
            this.PanelMaisFiltros.Visibility = this.PanelMaisFiltros.IsVisible ? Visibility.Collapsed : Visibility.Visible;
            this.ImageMaisMenosFiltros.Kind = this.PanelMaisFiltros.IsVisible ? MaterialDesignThemes.Wpf.PackIconKind.ArrowDownCircle : MaterialDesignThemes.Wpf.PackIconKind.ArrowRightDropCircle;
            this.TextMaisMenosFiltros.Text = this.PanelMaisFiltros.IsVisible ? "Menos Filtros" : "Mais Filtros";
        }
    }
}
