/*
 * Code-behind for a MetroWindow that lists DfeNfeNsu records in GradeResultado and shows the
 * selected record's XMLs and events in a side panel. It creates a DfeNfeNsu_ViewModel and hooks
 * its before and after command events. Before a command runs, the window copies the checked rows
 * into the view model and can cancel the command after asking the user. After it runs, the window
 * refreshes the grid, reports the result or opens another tab. Grid rows are ClasseSource wrappers
 * whose Checado flag drives the selected total. Detail data loads on a worker thread, and the
 * chosen XML is written to a temp file so BrowserXml can show it.
 */
using MahApps.Metro.Controls;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.Business;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Tools;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.IO;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para DfeNfeNsu_Window.xaml
    /// </summary>
    public partial class DfeNfeNsu_Window : MetroWindow, IPantherWindow
    {
        /// <summary>
        /// Id of the row that was selected when a search started, used to reselect that row once
        /// the new results arrive; -1 means no row to restore.
        /// </summary>
        private long? _NfeNsuId = -1;
        /// <summary>
        /// Number of detail loads still running, so IsBusy stays raised until the last of several
        /// overlapping loads has finished.
        /// </summary>
        private int _CarregamentosDetalhes = 0;

        public DfeNfeNsu_Window()
        {
            this.InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // The view model is created here and not in the constructor, so the handlers below are
            // attached before any command can run.
            DataContext = new DfeNfeNsu_ViewModel();

            (DataContext as DfeNfeNsu_ViewModel).AntesExecutarComando += new EventHandler<EventArgs>(AntesExecutarComando);
            (DataContext as DfeNfeNsu_ViewModel).DepoisExecutarComando += new EventHandler<EventArgs>(DepoisExecutarComando);

            // The four manifestation menu items get the window's DataContext set explicitly, so
            // their commands bind to this same view model instance.
            this.MenuManifestarCienciaOperacao.DataContext = DataContext;
            this.MenuManifestarConfirmacaoOperacao.DataContext = DataContext;
            this.MenuManifestarDesconhecimentoOperacao.DataContext = DataContext;
            this.MenuManifestarOpercaoNaoRealizada.DataContext = DataContext;
        }

        public void PantherPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        #region IPantherWindow
        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Runs before each view model command; setting ComandoCancelado to true tells the view
        /// model to skip the command.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var contexto = (DfeNfeNsu_ViewModel)sender;

            // Invoke is synchronous, so NSusSelecionados holds the checked rows before any branch
            // below reads the view model.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {
                if (GradeResultado.ItemsSource != null)
                {
                    contexto.NSusSelecionados = (GradeResultado.ItemsSource as List<ClasseSource>).Where(x => x.Checado).GetContent<Core.Model.DfeNfeNsu>();
                }
            }));

            if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                // Remembers the current row's id and clears the selection, so the grid rebuild
                // after the search can restore that row by id.
                _NfeNsuId = -1;
                if (contexto.NsuSelecionado != null && contexto.NsuSelecionado.Id > 0)
                {
                    this._NfeNsuId = contexto.NsuSelecionado.Id;
                }
                contexto.NsuSelecionado = null;
            }
            else if (contexto.ComandoExecutado == contexto.ManifestarCommand)
            {
                // Manifestation needs a selected row, and it goes ahead only when the user answers
                // Yes; closing the box counts as a refusal.
                contexto.ComandoCancelado = contexto.NsuSelecionado == null;

                if (!contexto.ComandoCancelado)
                {
                    contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Deseja enviar o evento de \"" + contexto.AvisosComando + "\"",
                        "Evento de Manifestação",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Asterisk) != MessageBoxResult.Yes;
                }
            }
            else if (contexto.ComandoExecutado == contexto.IgnorarNsuCommand)
            {
                // Unlike manifestation, only an explicit No cancels here.
                contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Deseja ignorar o NSU selecionado?",
                    "Ignorar NSU",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question) == MessageBoxResult.No;
            }
        }

        /// <summary>
        /// Runs after each view model command. A failed command that was not cancelled shows
        /// RespostaComando and stops there. Successful commands refresh the grid, report the
        /// response or open a tab.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = (DfeNfeNsu_ViewModel)sender;

            if (!contexto.ComandoCancelado && !contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando,
                    "Processo não executado",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);

                // A failed NSU load still triggers a new search, so the grid shows whatever is now
                // stored.
                if (contexto.ComandoExecutado == contexto.CarregarNsusCommand)
                {
                    contexto.PesquisarCommand.Execute(null);
                }

                return;
            }

            if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {
                    // Rebuilding ItemsSource drops every check mark. Setting SelectedIndex fires
                    // GradeResultado_SelectionChanged, which fills NsuSelecionado again.
                    GradeResultado.ItemsSource = contexto.Nsus.GetSource<DfeNfeNsu>();
                    int idx = 0;
                    if (contexto.Nsus.Any())
                    {
                        idx = 0;
                    }
                    if (_NfeNsuId != null && _NfeNsuId > 0)
                    {
                        // FindIndex returns -1 when the remembered row is no longer in the
                        // results, and SelectedIndex -1 leaves the grid with no selection. For
                        // example, id 57 found at position 3 selects row 3.
                        idx = contexto.Nsus.FindIndex(x => x.Id == _NfeNsuId);
                    }

                    GradeResultado.SelectedIndex = idx;
                }));
            }
            else if (contexto.ComandoExecutado == contexto.CarregarNsusCommand)
            {
                contexto.PesquisarCommand.Execute(null);
            }
            else if (contexto.ComandoExecutado == contexto.ManifestarCommand || contexto.ComandoExecutado == contexto.DownloadXmlCommand)
            {
                // The response is shown only when one was returned.
                if (contexto.RespostaComando.IsNotNull())
                {
                    LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando,
                    "Retorno da Manifestação",
                    MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                }
            }
            else if (contexto.ComandoExecutado == contexto.LancarEntradaCommand)
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    // Opens the purchase link tab for the view model's DfeSelecionado.
                    PantherTabs.Instancia.AbrirAba(typeof(DfeNfeCompraLigacao_Window), null, contexto.DfeSelecionado);
                }));
            }
            else if (contexto.ComandoExecutado == contexto.IgnorarNsuCommand)
            {
                // Ignoring an NSU changes the list, so the search runs again to refresh it.
                contexto.PesquisarCommand.Execute(null);
            }
        }

        private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

        }

        /// <summary>
        /// Checks every row, then recomputes the total. It does nothing while the view model is
        /// busy or before any search has filled the grid.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var contexto = DataContext as DfeNfeNsu_ViewModel;

            if (contexto != null)
            {
                if (contexto.IsBusy || GradeResultado.ItemsSource == null) return;

                foreach (var item in GradeResultado.ItemsSource as List<ClasseSource>)
                {
                    item.Checado = true;
                }

                DoCalcularTotalSelecionado();
            }
        }

        /// <summary>
        /// Same as CheckBox_Checked, but clears every row's check mark.
        /// </summary>
        private void CheckBox_UnChecked(object sender, RoutedEventArgs e)
        {
            var contexto = DataContext as DfeNfeNsu_ViewModel;
            if (contexto != null)
            {
                if (contexto.IsBusy || GradeResultado.ItemsSource == null) return;

                foreach (var item in GradeResultado.ItemsSource as List<ClasseSource>)
                {
                    item.Checado = false;
                }

                DoCalcularTotalSelecionado();
            }
        }

        /// <summary>
        /// Sums NfeValor over the checked rows into TotalSelecionado. Sum skips null values, so
        /// rows 100.00, null and 50.00 give 150.00. It is skipped while the view model is busy.
        /// </summary>
        private void DoCalcularTotalSelecionado()
        {
            var contexto = DataContext as DfeNfeNsu_ViewModel;

            if (contexto != null)
            {
                if (contexto.IsBusy) return;

                contexto.TotalSelecionado = (GradeResultado.ItemsSource as List<ClasseSource>).Where(x => x.Checado).GetContent<Core.Model.DfeNfeNsu>().Sum(x => x.NfeValor).GetValueOrDefault();
            }
        }

        /// <summary>
        /// Clears the browser and NsuSelecionado before the null check, so no stale record stays
        /// selected when the grid loses its selection. Details reload only while the panel is open.
        /// </summary>
        private void GradeResultado_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var contexto = DataContext as DfeNfeNsu_ViewModel;

            BrowserXml.NavigateToString("<html />");

            contexto.NsuSelecionado = null;
            if (GradeResultado.SelectedItem == null) return;

            contexto.NsuSelecionado = (DfeNfeNsu)(GradeResultado.SelectedItem as ClasseSource).Content;

            if (PanelDetalhes.IsOpen)
            {
                CarregarDetalhes();
            }
        }

        /// <summary>
        /// Double-clicking a row opens the detail panel and loads the details for the selected
        /// record.
        /// </summary>
        private void GradeResultado_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var contexto = DataContext as DfeNfeNsu_ViewModel;
            if (contexto.NsuSelecionado == null) return;

            PanelDetalhes.IsOpen = true;

            CarregarDetalhes();
        }

        /// <summary>
        /// Loads the XMLs and events of the selected record by its key, reduced to digits, and
        /// keeps them on the record. A record whose Xmls list is already filled is not read again.
        /// A failed load is logged and shown, and the grids are still refreshed afterwards.
        /// </summary>
        private async void CarregarDetalhes()
        {
            var contexto = this.DataContext as DfeNfeNsu_ViewModel;

            var nsu = contexto.NsuSelecionado;
            if (nsu != null && !nsu.Xmls.Any())
            {
                try
                {
                    // The counter goes up before the worker starts, so an overlapping load cannot
                    // lower IsBusy early. With two loads running, the first to finish leaves 1 and
                    // IsBusy true, and the second leaves 0.
                    _CarregamentosDetalhes++;
                    await Task.Run(() =>
                    {
                        // IsBusy is raised on the worker thread and lowered in finally, after the
                        // await, once no other load is running, whether the load failed or not.
                        contexto.IsBusy = true;

                        using (var conn = new Conexao())
                        {
                            nsu.Xmls = new DfeXmlDal(conn).Listar(nsu.NfeChave.OnlyNumber());
                            nsu.Eventos = new DfeEventoDal(conn).Listar(nsu.NfeChave.OnlyNumber());
                        }
                    });
                }
                catch (Exception ex)
                {
                    ex.GravarLog();
                    LorlarenMessageBox.LorlarenBox.Show(ex.Message, "Carregar detalhes", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                finally
                {
                    _CarregamentosDetalhes--;
                    contexto.IsBusy = _CarregamentosDetalhes > 0;
                }
            }

            // The lists were replaced on the record, so the bound grids are told to read their
            // ItemsSource again.
            var binding = GradeXml.GetBindingExpression(ItemsControl.ItemsSourceProperty);
            if (binding != null) binding.UpdateTarget();
            
            binding = GradeEventos.GetBindingExpression(ItemsControl.ItemsSourceProperty);
            if (binding != null) binding.UpdateTarget();

            CarregarXml();
        }

        /// <summary>
        /// Copies the selected record's key, reduced to digits, to the clipboard. A clipboard error
        /// is logged and shown instead of being thrown.
        /// </summary>
        private void BtnCopiarChave_Click(object sender, RoutedEventArgs e)
        {
            var contexto = DataContext as DfeNfeNsu_ViewModel;
            if (contexto.NsuSelecionado == null) return;

            try
            {
                Clipboard.SetText(contexto.NsuSelecionado.NfeChave.OnlyNumber());
            }
            catch(Exception ex)
            {
                ex.GravarLog();
                LorlarenMessageBox.LorlarenBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Prints the selected XML through DfeRpt. The XML must contain an nfeProc element, and the
        /// lowercase comparison makes that check case-insensitive.
        /// </summary>
        private void BtnVerDanfe_Click(object sender, RoutedEventArgs e)
        {
            var contexto = DataContext as DfeNfeNsu_ViewModel;
            if (contexto.NsuSelecionado == null || GradeXml.SelectedItem == null) return;

            DfeXml xml = (DfeXml)GradeXml.SelectedItem;
            if (!xml.XmlContent.ToLower().Contains("<nfeproc"))
            {
                LorlarenMessageBox.LorlarenBox.Show("O xml selecionado para pré visualização não contem a tag <nfeProc>", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Cancelling the action prompt ends the method before any report is created.
            var acao = FuncoesDesktop.GetAcaoRelatorio();
            if (acao == AcaoRelatorio.Cancelar) return;

            using (DfeRpt rpt = new DfeRpt())
            {
                if (acao == AcaoRelatorio.ExportarPdf)
                    rpt.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                else if (acao == AcaoRelatorio.EnviarEmail)
                    rpt.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail(xml.ChaveAcesso);
                // Exporting needs a file chosen in the save dialog; without one, nothing is
                // printed.
                if (acao == AcaoRelatorio.ExportarPdf && Funcoes.IsNull(rpt.PathExportar)) return;

                rpt.Acao = acao;
                // The record's situation decides the cancelled flag: only DfeNsuSituacao.Cancelado
                // passes true.
                rpt.ImprimirNFe(xml.XmlContent, contexto.NsuSelecionado.NfeSituacao == DfeNsuSituacao.Cancelado, false, false);

                if (rpt.Acao == AcaoRelatorio.Visualizar)
                {
                    // The N0 format groups digits by the current culture, so number 12345 shows as
                    // 12.345 or 12,345.
                    PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), $"NFe N. {contexto.NsuSelecionado.NfeNumero.Value:N0} - Impressão", rpt.PathPrepared);
                }
                else if (acao == AcaoRelatorio.EnviarEmail)
                {
                    // The email tab gets the exported PDF as its only attachment, with the company
                    // trade name in the subject.
                    Email_Window.AtributosEnvioEmail atributos = new Email_Window.AtributosEnvioEmail();
                    atributos.Assunto = $"[{Sessao.Current.Acesso.Empresa.NomeFantasia}] NFe N. {contexto.NsuSelecionado.NfeNumero.Value:N0}";
                    atributos.Anexos = new List<string>() { rpt.PathExportar };

                    PantherTabs.Instancia.AbrirAba(typeof(Email_Window), $"Enviar Email - NFe N. {contexto.NsuSelecionado.NfeNumero.Value:N0}", atributos);
                }
            }
        }

        private void GradeXml_SelecionChanged(object sender, SelectionChangedEventArgs e)
        {
            CarregarXml();
        }

        /// <summary>
        /// Shows the selected XML in BrowserXml. If no row is selected, the first row is selected
        /// first, and the method returns when the grid is empty.
        /// </summary>
        private void CarregarXml()
        {
            var contexto = DataContext as DfeNfeNsu_ViewModel;

            if (GradeXml.SelectedItem == null)
            {
                if (GradeXml.Items.Count > 0)
                {
                    GradeXml.SelectedItem = GradeXml.Items[0];
                }

                if (GradeXml.SelectedItem == null)
                {
                    return;
                }
            }

            var xml = (DfeXml)GradeXml.SelectedItem;

            // The temp file is named after the access key, so showing the same document again
            // overwrites the earlier file.
            var path = Path.Combine(Sessao.Current.Temp, $"{xml.ChaveAcesso}.xml");
            File.WriteAllBytes(path, xml.XmlBytes);

            BrowserXml.Navigate(path);
        }

        /// <summary>
        /// Saves the selected XML's bytes to a path the user chooses; nothing is written if the
        /// dialog returns no path.
        /// </summary>
        private void BtnExportarXml_Click(object sender, RoutedEventArgs e)
        {
            var contexto = DataContext as DfeNfeNsu_ViewModel;

            if (GradeXml.SelectedItem == null)
            {
                return;
            }

            var xml = (DfeXml)GradeXml.SelectedItem;
            var path = FuncoesDesktop.SalvarArquivo("xml");
            if (path.IsNotNull())
            {
                File.WriteAllBytes(path, xml.XmlBytes);
            }
        }

        /// <summary>
        /// Space toggles the check mark of the selected row. The key event is not marked handled,
        /// so the grid still gets it.
        /// </summary>
        private void GradeResultado_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender == this.GradeResultado && e.Key == Key.Space)
            {
                var source = this.GradeResultado.SelectedItem as ClasseSource;

                if (this.GradeResultado.SelectedItem != null && source != null)
                {
                    source.Checado = !source.Checado;
                }
            }
        }

        /// <summary>
        /// A left click on the button opens its context menu.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Recomputes the selected total when a row's check mark changes.
        /// </summary>
        private void OnChecado(object sender, RoutedEventArgs e)
        {
            DoCalcularTotalSelecionado();
        }
    }
}
