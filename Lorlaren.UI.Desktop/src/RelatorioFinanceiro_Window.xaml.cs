/*
 * Code-behind for a filtered report window with the same print flow as the other report window.
 * Before printing, it chooses the action and output path. After printing, it warns on failure or
 * opens a viewer or e-mail tab. It also manages the filters on RelatorioFinanceiro_ViewModel. Each
 * lookup field opens a modal listing window by click or F3, and the row the user picks is stored
 * as a filter; Delete clears that field's filter. A separate button asks for an .xlsx path and
 * runs the view model's ExportarExcelCommand with it.
 */
using Lorlaren.Reports.ReportClass;
using Lorlaren.Reports.ViewModel;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para RelatorioFinanceiro_Window.xaml
    /// </summary>
    public partial class RelatorioFinanceiro_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        public RelatorioFinanceiro_Window()
        {
            InitializeComponent();
        }//RelatorioFinanceiro_Window

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // Both handlers subscribe through the base Relatorio_ViewModel. TextBox_KeyDown and
            // Button_Click later cast DataContext to the derived type set here.
            DataContext = new RelatorioFinanceiro_ViewModel();
            (DataContext as Relatorio_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (DataContext as Relatorio_ViewModel).DepoisExecutarComando += DepoisExecutarComando;
        }//OnInitialized

        public void PantherPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        { }//PantherPreviewKeyDown

        public void AoFecharUmaAba(object sender, EventArgs e)
        { }//AoFecharUmaAba

        /// <summary>
        /// Required by IPantherWindow. Neither property is used inside this class.
        /// </summary>
        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            Relatorio_ViewModel contexto = (Relatorio_ViewModel)sender;

            if (contexto.ComandoExecutado == contexto.ImprimirCommand)
            {
                // Dispatcher.Invoke is synchronous, so Tag and PathExportar are filled in before
                // the command continues.
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    AcaoRelatorio Acao = FuncoesDesktop.GetAcaoRelatorio();

                    if (Acao == AcaoRelatorio.ExportarPdf)
                    {
                        contexto.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                        // Leaving the PDF save dialog without a file turns the action into
                        // Cancelar rather than ExportarPdf.
                        if (string.IsNullOrEmpty(contexto.PathExportar)) Acao = AcaoRelatorio.Cancelar;
                    }
                    else if (Acao == AcaoRelatorio.EnviarEmail)
                    {
                        // The e-mail action gets a generated PDF path named after the report
                        // title, with no dialog.
                        contexto.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail("Relatório - " + contexto.RelatorioSelecionado.Titulo);
                    }

                    contexto.Tag = Acao;
                }));
            }
        }//AntesExecutarComando

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            Relatorio_ViewModel contexto = (Relatorio_ViewModel)sender;
            // Any failed command, printing or not, shows RespostaComando as a warning and skips
            // the tab handling.
            if (contexto.Sucesso == false)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (contexto.ComandoExecutado == contexto.ImprimirCommand)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    // The tab chosen follows TheReport.Acao. Actions other than Visualizar and
                    // EnviarEmail open nothing here.
                    if (contexto.TheReport.Acao == Lorlaren.Reports.ReportClass.AcaoRelatorio.Visualizar)
                    {
                        PantherTabs.Instancia.AbrirAba(typeof(Lorlaren.UI.Desktop.Window.VisualizadorRelatorio_Window), "Relatório - " + contexto.RelatorioSelecionado.Titulo, contexto.TheReport.PathPrepared, null);
                    }
                    else if (contexto.TheReport.Acao == Lorlaren.Reports.ReportClass.AcaoRelatorio.EnviarEmail)
                    {
                        Lorlaren.UI.Desktop.Window.Email_Window.AtributosEnvioEmail atributos = new Lorlaren.UI.Desktop.Window.Email_Window.AtributosEnvioEmail();

                        // The subject is the session company's NomeFantasia in brackets plus the
                        // title, e.g. "[Loja] Contas". TheReport.PathExportar is the only
                        // attachment.
                        atributos.Assunto = "[" + Lorlaren.Business.Sessao.Current.Acesso.Empresa.NomeFantasia + "] " + contexto.RelatorioSelecionado.Titulo;
                        atributos.Anexos = new List<string>() { contexto.TheReport.PathExportar };

                        PantherTabs.Instancia.AbrirAba(typeof(Lorlaren.UI.Desktop.Window.Email_Window), "Enviar Email - " + contexto.RelatorioSelecionado.Titulo, atributos, null);
                    }
                }));
            }
        }//DepoisExecutarComando

        private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            RelatorioFinanceiro_ViewModel contexto = (RelatorioFinanceiro_ViewModel)this.DataContext;

            // F3 reuses Button_Click with the same sender, so it opens the same listing as
            // clicking that field's button.
            if (e.Key == Key.F3)
            {
                Button_Click(sender, e);
            }
            if (e.Key == Key.Delete)
            {
                // The two combo box checks are separate ifs, so they run even when one matches.
                // The lookup fields below share one if/else-if chain, where at most one branch
                // clears a filter.
                if (sender == CmbEmpresa)
                {
                    contexto.FiltroEmpresa = null;
                }
                if (sender == CmbStatusFatura)
                {
                    contexto.FiltroFaturaStatus = null;
                }
                // Each lookup has a text box and a button. Delete on either one clears the same
                // filter.
                if (sender == TxtFormaCobranca || sender == BtnFormaCobranca)
                {
                    contexto.FiltroFormaCobranca = null;
                }
                else if (sender == TxtPessoa || sender == BtnPessoa)
                {
                    contexto.FiltroPessoa = null;
                }
                else if (sender == TxtPlanoContas || sender == BtnPlanoContas)
                {
                    contexto.FiltroPlanoContas = null;
                }
                else if (sender == TxtVenda || sender == BtnVenda)
                {
                    contexto.FiltroVenda = null;
                }
                else if (sender == TxtComissionado || sender == BtnComissionado)
                {
                    contexto.FiltroComissionado = null;
                }
                else if (sender == TxtDfe || sender == BtnDfe)
                {
                    contexto.FiltroDfe = null;
                }
                else if (sender == TxtConhecimentoTransporte || sender == BtnConhecimentoTransporte)
                {
                    contexto.FiltroConhecimentoTransporte = null;
                }
                else if (sender == TxtContaCaixa || sender == BtnContaCaixa)
                {
                    contexto.FiltroContaCaixa = null;
                }
                else if (sender == TxtGrupoPessoa || sender == BtnGrupoPessoa)
                {
                    contexto.FiltroGrupoPessoa = null;
                }
            }//Delete
        }//TextBox_KeyDown

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            RelatorioFinanceiro_ViewModel contexto = (RelatorioFinanceiro_ViewModel)this.DataContext;

            // Only senders listed here open a picker. Any other control that calls this does
            // nothing.
            if (sender == TxtFormaCobranca || sender == BtnFormaCobranca)
            {
                FormaCobrancaListagem_Window janela = new FormaCobrancaListagem_Window();
                // ShowDialog blocks until the listing closes, so Tag is read only after the user
                // has finished.
                janela.ShowDialog();

                // A null Tag means nothing was picked. The current filter is then kept, not
                // cleared; only Delete clears it.
                if (janela.Tag != null)
                {
                    contexto.FiltroFormaCobranca = (Core.Model.FormaCobranca)janela.Tag;
                }
            }
            else if (sender == TxtPessoa || sender == BtnPessoa)
            {
                PessoaListagem_Window janela = new PessoaListagem_Window();
                janela.ShowDialog();

                if (janela.Tag != null)
                {
                    contexto.FiltroPessoa = (Core.Model.Pessoa)janela.Tag;
                }
            }
            else if (sender == TxtGrupoPessoa || sender == BtnGrupoPessoa)
            {
                GrupoPessoaListagem_Window janela = new GrupoPessoaListagem_Window();
                janela.ShowDialog();

                if (janela.Tag != null)
                {
                    contexto.FiltroGrupoPessoa = (Core.Model.GrupoPessoa)janela.Tag;
                }
            }
            else if (sender == TxtPlanoContas || sender == BtnPlanoContas)
            {
                PlanoContaListagem_Window janela = new PlanoContaListagem_Window();
                janela.ShowDialog();

                if (janela.Tag != null)
                {
                    contexto.FiltroPlanoContas = (Core.Model.PlanoConta)janela.Tag;
                }
            }
            else if (sender == TxtComissionado || sender == BtnComissionado)
            {
                PessoaListagem_Window janela = new PessoaListagem_Window();
                // Uses the same person listing as FiltroPessoa, but limits the search to
                // salespeople or representatives before it opens.
                janela._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.VendedorOuRepresentante;

                janela.ShowDialog();

                if (janela.Tag != null)
                {
                    contexto.FiltroComissionado = (Core.Model.Pessoa)janela.Tag;
                }
            }
            else if (sender == TxtVenda || sender == BtnVenda)
            {
                VendaListagem_Window janela = new VendaListagem_Window();
                janela.ShowDialog();

                if (janela.Tag != null)
                {
                    contexto.FiltroVenda = (Core.Model.Venda)janela.Tag;
                }
            }
            else if (sender == TxtDfe || sender == BtnDfe)
            {
                DfeListagem_Window janela = new DfeListagem_Window();
                // Single selection, so Tag can be cast to one Dfe.
                janela.SelecionarVarios = false;
                janela.ShowDialog();

                if (janela.Tag != null)
                {
                    contexto.FiltroDfe = (Core.Model.Dfe)janela.Tag;
                }
            }
            else if (sender == TxtConhecimentoTransporte || sender == BtnConhecimentoTransporte)
            {
                ConhecimentoListagem_Window janela = new ConhecimentoListagem_Window();
                janela.ShowDialog();

                if (janela.Tag != null)
                {
                    contexto.FiltroConhecimentoTransporte = (Core.Model.ConhecimentoTransporte)janela.Tag;
                }
            }
            else if (sender == TxtContaCaixa || sender == BtnContaCaixa)
            {
                ContaListagem_Window janela = new ContaListagem_Window();
                janela.ShowDialog();

                if (janela.Tag != null)
                {
                    contexto.FiltroContaCaixa = (Core.Model.Conta)janela.Tag;
                }
            }
        }//Button_Click

        private void BtnImprimirExcel_Click(object sender, RoutedEventArgs e)
        {
            // Runs synchronously on the UI dispatcher at Background priority.
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                string arquivo = FuncoesDesktop.SalvarArquivo("xlsx");
                // A cancelled save dialog gives an empty or null path, and the export is then
                // skipped.
                if (arquivo == String.Empty || arquivo == null)
                {
                    return;
                }

                (DataContext as RelatorioFinanceiro_ViewModel).ExportarExcelCommand.Execute(arquivo);
            }));
        }//BtnImprimirExcel_Click
    }//RelatorioFinanceiro_Window
}//Lorlaren.UI.Desktop.Window
