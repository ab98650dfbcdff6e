/*
 * Code-behind for a WPF sample-control screen whose state lives in a ControleAmostras_ViewModel
 * set as DataContext when the window initializes. Before the view model runs a command, the window
 * can veto it by setting ComandoCancelado. After the command, it reports the result and refreshes
 * the grid. The rest is UI handlers: ticking rows, keeping TotalSelecionado in step, printing
 * ticked products in one of three report layouts, picking filters from modal listings, and opening
 * related screens as tabs. Almost every handler reads the view model from DataContext and does
 * nothing while IsBusy is true.
 */
using OpenAC.Net.Core.Extensions;
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para ControleAmostras_Window.xaml
    /// </summary>
    public partial class ControleAmostras_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        public ControleAmostras_Window()
        {
            InitializeComponent();
        }

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Builds the view model and subscribes to its before/after command events before running
        /// InicializarCommand, so the initial command already passes through AntesExecutarComando
        /// and DepoisExecutarComando. DataContext is assigned only after initialization has been
        /// requested.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            ControleAmostras_ViewModel viewModel = new ControleAmostras_ViewModel();

            viewModel.AntesExecutarComando += AntesExecutarComando;
            viewModel.DepoisExecutarComando += DepoisExecutarComando;

            viewModel.InicializarCommand.Execute(null);

            DataContext = viewModel;

            // Collapsed rather than hidden, so the occurrences button takes no layout space when
            // the session lacks NivOcorrenciaAmostraVisualizar.
            BtnOcorrencias.Visibility = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivOcorrenciaAmostraVisualizar) ? Visibility.Visible : Visibility.Collapsed;// ACESSO OCORRENCIA AMOSTRA;
        }

        /// <summary>
        /// Runs before each command. Setting ComandoCancelado to true is how the window stops it.
        /// Only SalvarCommand and ProcessarPendentesCommand are checked here; any other command
        /// passes unchanged.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            ControleAmostras_ViewModel viewModel = sender as ControleAmostras_ViewModel;
            if (viewModel != null)
            {
                if (viewModel.ComandoExecutado == viewModel.SalvarCommand)
                {
                    // Saving needs at least one highlighted row in Amostras. Highlighted rows in
                    // AmostrasNaoAtivas do not count toward this check.
                    if (viewModel.Amostras.Count(x => x.IsDestacadoProxy) == 0)
                    {
                        LorlarenMessageBox.LorlarenBox.Show("Selecione ao menos um registro para continuar", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        viewModel.ComandoCancelado = true;
                    }

                    // The confirmation appears only if the previous check did not already cancel.
                    // Any answer other than Yes cancels the save.
                    if (!viewModel.ComandoCancelado)
                        viewModel.ComandoCancelado = !(LorlarenMessageBox.LorlarenBox.Show("Deseja salvar as alterações dos registros selecionados?", "Salvar", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes);
                }
                else if (viewModel.ComandoExecutado == viewModel.ProcessarPendentesCommand)
                {
                    // Processing pending items needs rows to be loaded, highlighted or not; an
                    // empty Amostras cancels with a notice.
                    if (viewModel.Amostras.Count() == 0)
                    {
                        LorlarenMessageBox.LorlarenBox.Show("Não há registros carregados", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        viewModel.ComandoCancelado = true;
                    }

                    if (!viewModel.ComandoCancelado)
                        viewModel.ComandoCancelado = !(LorlarenMessageBox.LorlarenBox.Show("Deseja marcar como EM FALTA nas empresas com Quantidade Faltante preenchida?", "Processar Pendentes", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes);
                }
            }
        }

        /// <summary>
        /// Runs after each command. A non-empty RespostaComando is shown with the title "Erro" or
        /// "Sucesso", depending on Sucesso.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            ControleAmostras_ViewModel viewModel = sender as ControleAmostras_ViewModel;
            if (viewModel != null)
            {
                if (!viewModel.RespostaComando.IsNullOrEmpty())
                    LorlarenMessageBox.LorlarenBox.Show(viewModel.RespostaComando, !viewModel.Sucesso ? "Erro" : "Sucesso", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                // After a successful save or pending-processing run, the search is run again to
                // reload the grid. On failure the grid keeps its current rows so the user can
                // retry.
                if (viewModel.ComandoExecutado == viewModel.SalvarCommand || viewModel.ComandoExecutado == viewModel.ProcessarPendentesCommand)
                {
                    if (!viewModel.Sucesso)
                        return;

                    viewModel.PesquisarCommand.Execute(null);
                }
                else if (viewModel.ComandoExecutado == viewModel.PesquisarCommand)
                {
                    // After a search, the total is recounted from Amostras alone, so highlighted
                    // rows in AmostrasNaoAtivas are left out of this figure.
                    viewModel.TotalSelecionado = viewModel.Amostras.Count(x => x.IsDestacadoProxy);
                }
            }
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Handler for the two "select all" checkboxes. ChbSelecao copies its checked state to
        /// every row of Amostras, and ChbSelecaoNaoAtivos does the same for AmostrasNaoAtivas. An
        /// empty list is left untouched.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            ControleAmostras_ViewModel viewModel = DataContext as ControleAmostras_ViewModel;
            if (viewModel != null)
            {
                if (viewModel.IsBusy)
                    return;

                if (sender == ChbSelecao && viewModel.Amostras.Count() > 0)
                    viewModel.Amostras.ForEach(f => f.IsDestacadoProxy = (sender as System.Windows.Controls.CheckBox).IsChecked.Value);
                else if(sender == ChbSelecaoNaoAtivos && viewModel.AmostrasNaoAtivas.Count() > 0)
                    viewModel.AmostrasNaoAtivas.ForEach(f => f.IsDestacadoProxy = (sender as System.Windows.Controls.CheckBox).IsChecked.Value);

                // Counts both lists. For example, 3 highlighted active rows plus 2 highlighted
                // inactive rows gives a TotalSelecionado of 5.
                viewModel.TotalSelecionado = viewModel.Amostras.Count(x => x.IsDestacadoProxy) + viewModel.AmostrasNaoAtivas.Count(x => x.IsDestacadoProxy);
            }
        }

        /// <summary>
        /// Prints the highlighted products from both lists. A list that is null is skipped. If both
        /// are null, the handler returns without any message.
        /// </summary>
        private void BtnImprimir_Click(object sender, RoutedEventArgs e)
        {
            ControleAmostras_ViewModel viewModel = DataContext as ControleAmostras_ViewModel;
            if (viewModel != null)
            {
                if (viewModel.IsBusy)
                    return;

                if (viewModel.Amostras == null && viewModel.AmostrasNaoAtivas == null)
                    return;

                List<Produto> produtosParaImprimir = new List<Produto>();

                if(viewModel.Amostras != null)
                    produtosParaImprimir.AddRange(viewModel.Amostras.Where(x => x.IsDestacadoProxy).ToList());

                if (viewModel.AmostrasNaoAtivas != null)
                    produtosParaImprimir.AddRange(viewModel.AmostrasNaoAtivas.Where(x => x.IsDestacadoProxy).ToList());

                // Reached when lists exist but nothing in them is highlighted; the user gets a
                // warning instead of an empty report.
                if (!produtosParaImprimir.Any())
                {
                    LorlarenMessageBox.LorlarenBox.Show("Nenhum registro selecionado para impressão", "Comando não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                // Only the three print menu items go on to build a report; any other sender stops
                // after collecting the products.
                if (sender.IsIn(MenuImpControleAmostra, MenuImpModeloManualAgrupado, MenuImpModeloManual))
                {
                    // Default email subject, replaced in each layout branch below with one that
                    // names the layout, the current date and time, and the session company's trade
                    // name.
                    string assuntoMail = "Segue em anexo o Controle de Amostras.";
                    List<string> anexo = new List<string>();

                    try
                    {
                        string nomeDoArquivoPdf;
                        // The report is disposed when the block ends, including on the early
                        // returns for cancel or an empty export path.
                        using (ControleAmostraRpt relatorio = new ControleAmostraRpt())
                        {
                            // Only the standard layout sets the "Filtros" parameter; the two
                            // manual layouts set just "Titulo". nomeDoArquivoPdf feeds both the
                            // email PDF path and the tab titles opened below.
                            if (sender == MenuImpControleAmostra)
                            {
                                relatorio.SetarParametro("Filtros", "Registros selecionados manualmente");
                                relatorio.SetarParametro("Titulo", "Controle de Amostras - " + DateTime.Now.ToString("dd/MM/yyyy"));
                                nomeDoArquivoPdf = "Controle de Amostras";
                                assuntoMail = $"Controle de Amostras do Dia: {DateTime.Now} Empresa: {Sessao.Current.Acesso.Empresa.NomeFantasia}";
                            }
                            else if (sender == MenuImpModeloManualAgrupado)
                            {
                                relatorio.SetarParametro("Titulo", " LOJA MODELO - Controle de Amostras(Modelo Manual Agrupado) - " + DateTime.Now.ToString("dd/MM/yyyy"));
                                nomeDoArquivoPdf = "Controle de Amostras(Modelo Manual Agrupado)";
                                assuntoMail = $"Controle de Amostras(Modelo Manual Agrupado) do Dia: {DateTime.Now} Empresa: {Sessao.Current.Acesso.Empresa.NomeFantasia}";
                            }
                            else
                            {
                                relatorio.SetarParametro("Titulo", " LOJA MODELO - Controle de Amostras(Modelo Manual) - " + DateTime.Now.ToString("dd/MM/yyyy"));
                                nomeDoArquivoPdf = "Controle de Amostras(Modelo Manual)";
                                assuntoMail = $"Controle de Amostras(Modelo Manual) do Dia: {DateTime.Now} Empresa: {Sessao.Current.Acesso.Empresa.NomeFantasia}";
                            }

                            // The user picks the report action. Cancelar ends here. ExportarPdf
                            // asks for a save location, and EnviarEmail gets a new PDF path built
                            // from nomeDoArquivoPdf.
                            AcaoRelatorio acao = FuncoesDesktop.GetAcaoRelatorio();
                            if (acao == AcaoRelatorio.Cancelar)
                                return;
                            else if (acao == AcaoRelatorio.ExportarPdf)
                                 relatorio.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                            else if(acao == AcaoRelatorio.EnviarEmail)
                                relatorio.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail(nomeDoArquivoPdf);
                            // An empty path from the save dialog means the user backed out, so
                            // nothing is printed.
                            if (acao == AcaoRelatorio.ExportarPdf && relatorio.PathExportar.IsNullOrEmpty()) return;

                            // The export path is added to the attachment list whatever the action,
                            // but the list is only passed on in the email branch.
                            anexo.Add(relatorio.PathExportar);
                            relatorio.Acao = acao;

                            // The sender chooses the report method: grouped manual, manual, or the
                            // standard Imprimir for MenuImpControleAmostra.
                            if (sender == MenuImpModeloManualAgrupado)
                                relatorio.ImprimirModeloManualAgrupado(produtosParaImprimir);
                            else if (sender == MenuImpModeloManual)
                                relatorio.ImprimirModeloManual(produtosParaImprimir);
                            else
                                relatorio.Imprimir(produtosParaImprimir);

                            // Visualizar opens the prepared report in a viewer tab. EnviarEmail
                            // opens an email tab with the subject and the exported PDF attached.
                            if (relatorio.Acao == AcaoRelatorio.Visualizar)
                                PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), nomeDoArquivoPdf + " - Relatório", relatorio.PathPrepared);
                            else if (acao == AcaoRelatorio.EnviarEmail)
                            {
                                Email_Window.AtributosEnvioEmail dados = new Email_Window.AtributosEnvioEmail();
                                dados.Assunto = assuntoMail;
                                dados.Anexos = anexo;
                                PantherTabs.Instancia.AbrirAba(typeof(Email_Window), "Enviar Email - " + nomeDoArquivoPdf, dados);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception while building, exporting or opening tabs is shown as a
                        // message rather than escaping the click handler.
                        LorlarenMessageBox.LorlarenBox.Show("Erro ao processar: " + ex.Message, "Falha ao processar", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the supplier listing as a modal dialog. The chosen Pessoa comes back in
        /// window.Tag. A null Tag means nothing was chosen, so the current supplier filter is kept.
        /// </summary>
        private void BtnFornecedor_Click(object sender, RoutedEventArgs e)
        {
            ControleAmostras_ViewModel viewModel = DataContext as ControleAmostras_ViewModel;
            if (viewModel != null)
            {
                if (viewModel.IsBusy)
                    return;

                PessoaListagem_Window window = new PessoaListagem_Window();
                window._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Fornecedor;
                window.ShowDialog();

                if (window.Tag != null)
                {
                    viewModel.FiltroFornecedor = (Pessoa)window.Tag;
                }
            }
        }

        /// <summary>
        /// Same modal pattern for the unit-of-measure filter: a non-null window.Tag holds the
        /// chosen UnidadeMedida.
        /// </summary>
        private void UnMedida_click(object sender, RoutedEventArgs e)
        {
            ControleAmostras_ViewModel viewModel = DataContext as ControleAmostras_ViewModel;
            if (viewModel != null)
            {
                if (viewModel.IsBusy)
                    return;

                UnidadeMedidaListagem_Window window = new UnidadeMedidaListagem_Window();
                window.ShowDialog();

                if (window.Tag != null)
                {
                    viewModel.FiltroUnidadeMedida = (UnidadeMedida)window.Tag;
                }
            }
        }

        /// <summary>
        /// In the supplier field, F3 opens the picker just like the button, and Delete clears the
        /// filter.
        /// </summary>
        private void txtFornecedor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ControleAmostras_ViewModel viewModel = DataContext as ControleAmostras_ViewModel;
            if (viewModel != null)
            {
                if (viewModel.IsBusy)
                    return;

                if (e.Key == Key.F3)
                {
                    BtnFornecedor_Click(sender, e);
                    return;
                }
                else if (e.Key == Key.Delete)
                {
                    viewModel.FiltroFornecedor = null;
                }
            }
        }

        /// <summary>
        /// In the unit-of-measure field, F3 opens the picker and Delete clears the filter, matching
        /// the supplier field.
        /// </summary>
        private void UnMedida_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ControleAmostras_ViewModel viewModel = DataContext as ControleAmostras_ViewModel;
            if (viewModel != null)
            {
                if (viewModel.IsBusy)
                    return;

                if (e.Key == Key.F3)
                {
                    UnMedida_click(sender, e);
                    return;
                }
                else if (e.Key == Key.Delete)
                {
                    viewModel.FiltroUnidadeMedida = null;
                }
            }
        }

        /// <summary>
        /// The company filter has no picker here; Delete only clears it.
        /// </summary>
        private void CmbEmpresa_KeyDown(object sender, KeyEventArgs e)
        {
            ControleAmostras_ViewModel viewModel = DataContext as ControleAmostras_ViewModel;
            if (viewModel != null)
            {
                if (viewModel.IsBusy)
                    return;

                if (e.Key == Key.Delete)
                {
                    viewModel.FiltroEmpresa = null;
                }
            }
        }

        /// <summary>
        /// Space toggles the highlight of the current grid row. The total is recomputed on every
        /// key press, not only on Space.
        /// </summary>
        private void GradeAmostra_keydown(object sender, KeyEventArgs e)
        {
            ControleAmostras_ViewModel viewModel = DataContext as ControleAmostras_ViewModel;
            if (viewModel != null)
            {
                if (viewModel.IsBusy)
                    return;

                if (e.Key == Key.Space && viewModel.AmostraSelecionada != null)
                {
                    viewModel.AmostraSelecionada.IsDestacadoProxy = !viewModel.AmostraSelecionada.IsDestacadoProxy;
                }
                viewModel.TotalSelecionado = viewModel.Amostras.Count(x => x.IsDestacadoProxy) + viewModel.AmostrasNaoAtivas.Count(x => x.IsDestacadoProxy);
            }
        }

        /// <summary>
        /// Opens the print button's context menu from code, which holds the three print items
        /// handled in BtnImprimir_Click.
        /// </summary>
        private void ContextoOpen_click(object sender, RoutedEventArgs e)
        {
            btnImprimr.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// The occurrences tab gets the selected product only when its Id is above zero. With no
        /// selection, or a row whose Id is 0 or less, it gets null.
        /// </summary>
        private void BtnOcorrencias_Click(object sender, RoutedEventArgs e)
        {
            ControleAmostras_ViewModel viewModel = DataContext as ControleAmostras_ViewModel;
            if (viewModel != null)
            {
                if (viewModel.IsBusy)
                    return;

                Produto produto = viewModel.AmostraSelecionada?.Id > 0 ? viewModel.AmostraSelecionada : null;
                PantherTabs.Instancia.AbrirAba(typeof(OcorrenciaAmostraListagem_Window), "Ocorrências de Amostras", produto);
            }
        }

        /// <summary>
        /// Shared by BtnPecas and at least one other button. Both need a selected sample whose Id
        /// is above zero. BtnPecas opens the transfer screen, and any other sender opens the sample
        /// entries listing.
        /// </summary>
        private void BtnPecas_Click(object sender, RoutedEventArgs e)
        {
            ControleAmostras_ViewModel viewModel = DataContext as ControleAmostras_ViewModel;
            if (viewModel != null && !viewModel.IsBusy)
            {
                if (!(viewModel.AmostraSelecionada?.Id > 0))
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione uma amostra na grade para continuar", "Comando não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                if (sender == BtnPecas)
                {
                    PantherTabs.Instancia.AbrirAba(typeof(AmostraTransferencia_Window), "Transferência de Amostras", viewModel.AmostraSelecionada);
                    return;
                }
                else
                {
                    PantherTabs.Instancia.AbrirAba(typeof(AmostraListagem_Window), "Entradas de Amostras", viewModel.AmostraSelecionada);
                }

            }
        }

        /// <summary>
        /// Row checkbox in the grid; recounts highlighted rows from Amostras only, without
        /// AmostrasNaoAtivas.
        /// </summary>
        private void CheckBoxGrid_Checked(object sender, RoutedEventArgs e)
        {
            ControleAmostras_ViewModel viewModel = DataContext as ControleAmostras_ViewModel;
            if (viewModel != null)
            {
                if (viewModel.IsBusy)
                    return;

                viewModel.TotalSelecionado = viewModel.Amostras.Count(x => x.IsDestacadoProxy);
            }
        }
    }
}
