/*
 * Lists notifications in a searchable, filterable grid, shows the selected one's history in a side
 * panel, and prints the rows the user has ticked. OnInitialized builds the view model, subscribes
 * to its after-command event and runs its initialize command with the Notificacao left in the tab
 * manager's LastTag. After each search, DepoisExecutarComando fills the grid from the view model's
 * results. Selecting or double-clicking a row stores it as the selected notification and loads its
 * history from the database the first time it is needed. Keyboard handlers map F3, Delete,
 * Ctrl+Enter, Space and Escape to the lookup, filter-clearing, grid-focus, tick and close actions.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.SimpleChildWindow;
using MaterialDesignThemes.Wpf;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports;
using Lorlaren.Reports.ReportClass;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using LorlarenMessageBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class NotificacaoCentral_Window : MetroWindow, IPantherWindow
    {
        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        public NotificacaoCentral_Window()
        {
            InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            var contexto = new Notificacao_ViewModel();
            contexto.DepoisExecutarComando += DepoisExecutarComando;

            // The extra filter panel starts hidden with the Plus icon, which is the state
            // BtnMaisMenosFiltros_Click expects when it toggles it.
            PanelMaisFiltros.Visibility = Visibility.Collapsed;
            ImageMaisMenosFiltros.Kind = PackIconKind.Plus;

            DataContext = contexto;
            // A null LastTag passes the cast as null, but any other non-Notificacao tag throws
            // here.
            contexto.InicializarCommand.Execute((Notificacao)PantherTabs.Instancia.LastTag);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Escape stays handled; every other key has Handled reset to false below, so it
            // reaches the focused control.
            e.Handled = true;

            if (e.Key == Key.Escape)
            {
                BtnSair_Click(sender, e);
                return;
            }

            e.Handled = false;
        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = sender as Notificacao_ViewModel;

            // When a command was cancelled, nothing is shown and the grid is left as it is.
            if (contexto.ComandoCancelado)
                return;

            if (!contexto.Sucesso)
            {
                LorlarenBox.Show(contexto.RespostaComando, "Ação não executada");
                return;
            }

            if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                // Invoke runs the assignment on the UI thread at Background priority and blocks
                // the caller until it finishes.
                Application.Current.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Background,
                new Action(() =>
                {
                    GradeResultado.ItemsSource = contexto.Notificacoes.GetSource();
                }));
            }
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var contexto = (Notificacao_ViewModel)DataContext;

            // F3, Delete and Ctrl+Enter (when the grid has rows) are consumed. Any other key is
            // passed on by the final else branch.
            e.Handled = true;

            if (e.Key == Key.F3)
            {
                // Button_Click receives the text box as sender, so F3 opens a user lookup only
                // from TxtUsuario or TxtUsuarioHistorico and does nothing elsewhere.
                Button_Click(sender, e);
            }
            else if (e.Key == Key.Delete)
            {
                // Delete clears the filter tied to the control that raised it. On any other
                // control the key is still swallowed, with no effect.
                if (sender == CmbStatus)
                    contexto.FiltroStatus = null;

                else if (sender == TxtUsuario)
                    contexto.FiltroUsuario = null;

                else if (sender == CmbEmpresa)
                    contexto.FiltroEmpresa = null;

                else if (sender == TxtUsuarioHistorico)
                    contexto.FiltroUsuarioHistorico = null;

                else if (sender == CmbTipoHistorico)
                    contexto.FiltroHistoricoTipo = null;

                else if (sender == CmbTipo)
                    contexto.FiltroTipo = null;
            }
            else if (e.Key == Key.Enter && e.KeyboardDevice.Modifiers == ModifierKeys.Control && GradeResultado.Items.Count > 0)
            {
                // When nothing is selected, the first row becomes the selection so the current
                // cell below has a row to point at.
                if (GradeResultado.SelectedItem == null)
                {
                    GradeResultado.SelectedItem = GradeResultado.Items[0];
                }

                //Seleciona o campo desejado
                GradeResultado.Focus();
                // Puts the current cell on the selected row's first column. The edit that
                // BeginEdit opens is committed at once, so no edit is left open.
                GradeResultado.CurrentCell = new DataGridCellInfo(GradeResultado.Items[GradeResultado.SelectedIndex], GradeResultado.Columns[0]);
                GradeResultado.BeginEdit();

                GradeResultado.CommitEdit();
            }
            else
            {
                e.Handled = false;
            }
        }

        private void BtnMaisMenosFiltros_Click(object sender, RoutedEventArgs e)
        {
            // Flips the panel. The icon and caption are then picked from IsVisible as read after
            // the flip: Minus and "Menos Filtros" when the panel shows.
            PanelMaisFiltros.Visibility = PanelMaisFiltros.IsVisible ? Visibility.Collapsed : Visibility.Visible;
            ImageMaisMenosFiltros.Kind = PanelMaisFiltros.IsVisible ? PackIconKind.Minus : PackIconKind.Plus;
            TextMaisMenosFiltros.Text = PanelMaisFiltros.IsVisible ? "Menos Filtros" : "Mais Filtros";
        }

        /// <summary>
        /// Each branch opens the user listing as a modal dialog, which hands back its choice in
        /// Tag. A null Tag leaves the current filter unchanged.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (sender == TxtUsuario || sender == BtnUsuario)
            {

                var contexto = (Notificacao_ViewModel)DataContext;

                var usuario = new UsuarioListagem_Window();
                usuario.ShowDialog();

                //Select Form
                if (usuario.Tag != null)
                    contexto.FiltroUsuario = (Usuario)usuario.Tag;
            }
            else if (new object[] { TxtUsuarioHistorico, BtnUsuarioHistorico }.Contains(sender))
            {
                var contexto = (Notificacao_ViewModel)DataContext;

                var usuario = new UsuarioListagem_Window();
                usuario.ShowDialog();

                //Select Form
                if (usuario.Tag != null)
                    contexto.FiltroUsuarioHistorico = (Usuario)usuario.Tag;
            }

        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // Clears Tag first. The window closes itself when AbaUuid counts as empty for
            // Tools.Funcoes.IsNull; otherwise the tab manager closes its tab.
            Tag = null;
            if (Tools.Funcoes.IsNull(AbaUuid))
                Close();
            else
                PantherTabs.Instancia.FecharAba(AbaUuid);
        }

        private void GradeResultado_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var contexto = (Notificacao_ViewModel)DataContext;
            // The selection is reset first, so a cleared grid selection leaves no notification
            // selected.
            contexto.NotificacaoSelecionada = null;

            if (GradeResultado.SelectedItem == null)
                return;

            var selecionada = (ClasseSource)GradeResultado.SelectedItem;
            contexto.NotificacaoSelecionada = (Notificacao)selecionada.Content;

            // History is loaded only while the details panel is open, only for a saved
            // notification (Id > 0), and only when its list is still empty. After that the loaded
            // list stays on the object.
            if (PanelItens.IsOpen)
            {
                // Carregando historico
                if (contexto.NotificacaoSelecionada?.Id > 0 && !contexto.NotificacaoSelecionada.Historico.Any())
                {
                    // The using declaration disposes the connection when the enclosing block ends.
                    using var con = new Conexao();
                    contexto.NotificacaoSelecionada.Historico = new NotificacaoHistoricoDal(con).Listar(contexto.NotificacaoSelecionada);
                }
            }
        }

        private void GradeResultado_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            //Tirando o scrool da lista, mas ainda tem o conteudo clicavel sem esse if
            var contexto = (Notificacao_ViewModel)DataContext;
            // Does nothing when no notification is selected.
            if (contexto.NotificacaoSelecionada == null)
                return;

            var selecionada = (ClasseSource)GradeResultado.SelectedItem;
            contexto.NotificacaoSelecionada = (Notificacao)selecionada.Content;

            // Carregando historico
            if (contexto.NotificacaoSelecionada?.Id > 0 && !contexto.NotificacaoSelecionada.Historico.Any())
            {
                using var con = new Conexao();
                contexto.NotificacaoSelecionada.Historico = new NotificacaoHistoricoDal(con).Listar(contexto.NotificacaoSelecionada);
            }

            // The panel opens after the history has been loaded, so it shows the full data.
            PanelItens.IsOpen = true;
        }
        /// <summary>
        /// Copies the header box's state to every row, but only when the grid's source is a
        /// List&lt;ClasseSource&gt;.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            (GradeResultado.ItemsSource as List<ClasseSource>)?.ForEach(f => f.Checado = (sender as System.Windows.Controls.CheckBox).IsChecked.Value);
        }

        private void GradeResultado_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space toggles the selected row's tick. The event is not marked handled, so the grid
            // also receives the key.
            if (sender == GradeResultado && e.Key == Key.Space && GradeResultado.SelectedItem != null && GradeResultado.SelectedItem is ClasseSource)
            {
                (GradeResultado.SelectedItem as ClasseSource).Checado = !(GradeResultado.SelectedItem as ClasseSource).Checado;
            }
        }

        private void BtnImprimir_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is printed before a search has filled the grid, or while the view model is
            // busy.
            if (GradeResultado.ItemsSource == null)
                return;

            var contexto = DataContext as Notificacao_ViewModel;
            if (contexto.IsBusy)
            {
                return;
            }

            // Takes the ticked rows in the order GetItemsOrdenados returns them and unwraps each
            // one to its Notificacao.
            var dados = GradeResultado.Items.GetItemsOrdenados<ClasseSource>().Where(x => x.Checado).GetContent<Notificacao>();

            if (!dados.Any())
            {
                LorlarenBox.Show("Nenhum registro selecionado para impressão", "Comando não executado");
                return;
            }

            using var rpt = new NotificacaoRpt { };
            rpt.SetarParametro("Filtros", "Registros selecionados manualmente");
            rpt.SetarParametro("Titulo", "Central de Notificação - " + DateTime.Now.ToString("dd/MM/yyyy"));

            // The user chooses the report action; choosing Nenhuma ends here.
            var acao = FuncoesDesktop.GetAcaoRelatorio();

            if (acao == Reports.ReportClass.AcaoRelatorio.Nenhuma)
                return;

            if (acao == Reports.ReportClass.AcaoRelatorio.ExportarPdf)
                rpt.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
            else if (acao == Reports.ReportClass.AcaoRelatorio.EnviarEmail)
                rpt.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail("Central de Notificação");
            // An empty path from the PDF save dialog means no file was chosen, so the print stops.
            if (acao == Reports.ReportClass.AcaoRelatorio.ExportarPdf && string.IsNullOrEmpty(rpt.PathExportar)) return;

            rpt.Acao = acao;
            rpt.Imprimir(dados);

            // Gerando impressão
            if (rpt.Acao == Reports.ReportClass.AcaoRelatorio.Visualizar)
            {
                // Preview opens a viewer tab that receives the prepared report's path.
                PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), "Central de Notificação - Relatório", rpt.PathPrepared);
            }
            else if (acao == Reports.ReportClass.AcaoRelatorio.EnviarEmail)
            {
                // The email tab receives a subject with the current time and the company's trade
                // name, plus the exported PDF as its only attachment.
                var dataEnviar = new Email_Window.AtributosEnvioEmail
                {
                    Assunto = $"Central de Notificação - Dia: {DateTime.Now} Empresa: {Sessao.Current.Acesso.Empresa.NomeFantasia}",
                    Anexos = new List<string> { rpt.PathExportar },
                };

                PantherTabs.Instancia.AbrirAba(typeof(Email_Window), "Enviar Email - Central de Notificação", dataEnviar);
            }
        }
    }
}
