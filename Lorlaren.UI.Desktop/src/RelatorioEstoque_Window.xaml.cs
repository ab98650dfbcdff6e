/*
 * Sets up the report window and wires it to its view model's before-command and after-command
 * events. Before the print command runs, it asks the user which report action to take and, for PDF
 * or e-mail, picks the file path, storing the choice in the view model's Tag. After a command, a
 * failure shows a warning. A successful print opens either a viewer tab or an e-mail tab,
 * depending on the report's Acao.
 */
using Lorlaren.Reports.ReportClass;
using Lorlaren.Reports.ViewModel;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para RelatorioEstoque_Window.xaml
    /// </summary>
    public partial class RelatorioEstoque_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        public RelatorioEstoque_Window()
        {
            InitializeComponent();
        }//RelatorioEstoque_Window

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // A new view model is built on each call. Both handlers subscribe through the base
            // Relatorio_ViewModel type, which is why they cast sender to it.
            DataContext = new RelatorioEstoque_ViewModel();
            (DataContext as Relatorio_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (DataContext as Relatorio_ViewModel).DepoisExecutarComando += DepoisExecutarComando;
        }//OnInitialized

        public void PantherPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        { }//PantherPreviewKeyDown

        public void AoFecharUmaAba(object sender, EventArgs e)
        { }//AoFecharUmaAba

        /// <summary>
        /// Required by IPantherWindow. Neither property is read or set in this class.
        /// </summary>
        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            Relatorio_ViewModel contexto = (Relatorio_ViewModel)sender;

            // Only the print command gets this pre-step. Other commands run without asking the
            // user anything.
            if (contexto.ComandoExecutado == contexto.ImprimirCommand)
            {
                // Dispatcher.Invoke waits for the lambda, so PathExportar and Tag are set before
                // this handler returns.
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    AcaoRelatorio Acao = FuncoesDesktop.GetAcaoRelatorio();

                    if (Acao == AcaoRelatorio.ExportarPdf)
                    {
                        contexto.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                        // A save dialog left without a file gives a null or empty path, and the
                        // action is switched to Cancelar.
                        if (string.IsNullOrEmpty(contexto.PathExportar)) Acao = AcaoRelatorio.Cancelar;
                    }
                    else if (Acao == AcaoRelatorio.EnviarEmail)
                    {
                        // An e-mail needs a file, so a PDF path is generated from "Relatório - "
                        // plus the report title.
                        contexto.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail("Relatório - " + contexto.RelatorioSelecionado.Titulo);
                    }

                    contexto.Tag = Acao;
                }));
            }
        }//AntesExecutarComando

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            Relatorio_ViewModel contexto = (Relatorio_ViewModel)sender;
            // This is checked before the command type, so a failure of any command shows
            // RespostaComando and stops here.
            if (contexto.Sucesso == false)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (contexto.ComandoExecutado == contexto.ImprimirCommand)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    // Branches on TheReport.Acao, not on Tag. ExportarPdf and Cancelar have
                    // nothing more to do here.
                    if (contexto.TheReport.Acao == Lorlaren.Reports.ReportClass.AcaoRelatorio.Visualizar)
                    {
                        PantherTabs.Instancia.AbrirAba(typeof(Lorlaren.UI.Desktop.Window.VisualizadorRelatorio_Window), "Relatório - " + contexto.RelatorioSelecionado.Titulo, contexto.TheReport.PathPrepared, null);
                    }
                    else if (contexto.TheReport.Acao == Lorlaren.Reports.ReportClass.AcaoRelatorio.EnviarEmail)
                    {
                        Lorlaren.UI.Desktop.Window.Email_Window.AtributosEnvioEmail atributos = new Lorlaren.UI.Desktop.Window.Email_Window.AtributosEnvioEmail();

                        // For example, NomeFantasia "Loja" and Titulo "Saldo" give the subject
                        // "[Loja] Saldo".
                        atributos.Assunto = "[" + Lorlaren.Business.Sessao.Current.Acesso.Empresa.NomeFantasia + "] " + contexto.RelatorioSelecionado.Titulo;
                        atributos.Anexos = new List<string>() { contexto.TheReport.PathExportar };

                        PantherTabs.Instancia.AbrirAba(typeof(Lorlaren.UI.Desktop.Window.Email_Window), "Enviar Email - " + contexto.RelatorioSelecionado.Titulo, atributos, null);
                    }
                }));
            }
        }//DepoisExecutarComando
    }//RelatorioEstoque_Window
}//Lorlaren.UI.Desktop.Window
