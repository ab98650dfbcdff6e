/*
 * Shows the details of a fatura held in a Fatura_ViewModel and connects its buttons to reports,
 * boleto files and confirmation dialogs. The hosting window must call OnInitialized after setting
 * the DataContext. That call subscribes the before-command and after-command handlers to the view
 * model. The before handler asks for confirmation and can cancel the deletion of a baixa through
 * ComandoCancelado, and the after handler reports a failed deletion. The print handlers ask for an
 * AcaoRelatorio and fill a report, then open a viewer tab or an email tab with the exported PDF
 * attached. The boleto handlers reload the stored file, generate and save it with BoletoRpt when
 * needed, and write it to the session temp folder.
 */
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interação lógica para FaturaDetalhes_UserControl.xaml
    /// </summary>
    public partial class FaturaDetalhes_UserControl : UserControl
    {
        private readonly object boleto;

        public FaturaDetalhes_UserControl()
        {
            InitializeComponent();            
        }

        /// <summary>
        /// FaturaDetalhes_Window calls this after assigning its DataContext, so DataContext must
        /// already be a Fatura_ViewModel when it runs. Each call adds another subscription, so
        /// calling it twice would show every dialog twice.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            (this.DataContext as Fatura_ViewModel).AntesExecutarComando += this.AntesExecutarComando;
            (this.DataContext as Fatura_ViewModel).DepoisExecutarComando += this.DepoisExecutarComando;
        }

        /// <summary>
        /// Runs before the view model executes a command and acts only on ExcluirBaixaComamnd.
        /// Cancellation is signalled by setting ComandoCancelado on the view model, not by
        /// throwing.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var contexto = (Fatura_ViewModel)sender;

            if (contexto.ComandoExecutado == contexto.ExcluirBaixaComamnd)
            {
                if (contexto.BaixaSelecionada == null)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registros para excluir", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    // With no baixa selected the command is cancelled without asking for
                    // confirmation.
                    contexto.ComandoCancelado = true;
                    return;
                }

                MessageBoxResult result = LorlarenMessageBox.LorlarenBox.Show(
                    "Deseja excluir esta baixa?" + Environment.NewLine + "CUIDADO. A exclusão desta baixa apaga a movimentação original, logo todas as baixas ligadas a esta movimentação também serão excluídas."
                    , "Excluir/Estornar Baixa", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                // Any answer other than Yes cancels the deletion.
                contexto.ComandoCancelado = result != MessageBoxResult.Yes;
            }
        }

        /// <summary>
        /// Runs after a command and, for the baixa deletion only, stays silent when the user
        /// cancelled and shows RespostaComando as a warning when Sucesso is false. A successful
        /// deletion shows nothing here.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = (Fatura_ViewModel)sender;

            if (contexto.ComandoExecutado == contexto.ExcluirBaixaComamnd)
            {
                if (contexto.ComandoCancelado)
                {
                    return;
                }

                if (contexto.Sucesso == false)
                {
                    LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }                
            }
        }

        /// <summary>
        /// Prints the venda linked to the selected fatura in the way the user picks. Nenhuma ends
        /// the handler, and ExportarPdf asks for a save path and stops if none is chosen.
        /// EnviarEmail builds the file name from the venda's type description and Id, for example
        /// "&lt;description&gt;_57" for venda 57.
        /// </summary>
        private void BtnImprimirVenda_Click(object sender, RoutedEventArgs e)
        {
            Fatura_ViewModel contexto = ((Fatura_ViewModel)this.DataContext);
            AcaoRelatorio acao = FuncoesDesktop.GetAcaoRelatorio();
            if (acao == AcaoRelatorio.Nenhuma)
            {
                return;
            }

            using (VendaRpt rel = new VendaRpt())
            {
                if (acao == AcaoRelatorio.ExportarPdf)
                {
                    rel.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                    if (Funcoes.IsNull(rel.PathExportar)) return;
                }
                else if (acao == AcaoRelatorio.EnviarEmail)
                {
                    rel.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail($"{contexto.FaturaSelecionada.VendaProxy.Tipo.GetEnumDescription()}_{contexto.FaturaSelecionada.VendaProxy.Id}");
                }

                rel.SetarParametro("NomeReduzido", false);
                rel.Acao = acao;
                // Imprimir runs after PathExportar, the parameter and Acao are set, so the report
                // already knows where and how to output.
                rel.Imprimir(contexto.FaturaSelecionada.VendaProxy);

                // The viewer tab receives the prepared report path, while the email branch
                // attaches the exported PDF at PathExportar.
                if (rel.Acao == AcaoRelatorio.Visualizar)
                {
                    PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), contexto.FaturaSelecionada.VendaProxy.Tipo.GetEnumDescription() + " - Impressão", rel.PathPrepared);
                }
                else if (acao == AcaoRelatorio.EnviarEmail)
                {
                    Email_Window.AtributosEnvioEmail atributosEnvioEmail = new Email_Window.AtributosEnvioEmail();

                    atributosEnvioEmail.Destinatario = contexto.FaturaSelecionada.VendaProxy.Cliente.Email;
                    // With the N0 format the Id gets the current culture's group separator and no
                    // decimals, so venda 1234 appears as "N. 1.234" under a Brazilian culture.
                    atributosEnvioEmail.Assunto = "[" + Sessao.Current.Acesso.Empresa.NomeFantasia + "] " + contexto.FaturaSelecionada.VendaProxy.Tipo.GetEnumDescription() + " N. " + contexto.FaturaSelecionada.VendaProxy.Id.ToString("N0");
                    atributosEnvioEmail.Anexos = new List<string>() { rel.PathExportar };

                    PantherTabs.Instancia.AbrirAba(typeof(Email_Window), "Enviar Email - " + contexto.FaturaSelecionada.VendaProxy.Tipo.GetEnumDescription() + " N. " + contexto.FaturaSelecionada.VendaProxy.Id.ToString("N0"), atributosEnvioEmail);
                }
            }
        }

        /// <summary>
        /// Both negotiation grids are cleared first, so an empty selection leaves them empty. When
        /// nothing is selected but rows exist, the first row is selected, which can raise this
        /// handler again. Both runs then fill the grids from that same row.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {            
            GradeNegociacaoAntes.ItemsSource = null;
            GradeNegociacaoDepois.ItemsSource = null;

            if (((DataGrid)sender).SelectedItem == null && ((DataGrid)sender).Items.Count > 0)
            {
                ((DataGrid)sender).SelectedItem = ((DataGrid)sender).Items[0];
            }

            NegociacaoFatura negociacaoFatura = (NegociacaoFatura)((DataGrid)sender).SelectedItem;
            if (negociacaoFatura == null)
            {
                return;
            }

            // Each row's Negociacao supplies the faturas as they were before the negotiation and
            // after it.
            GradeNegociacaoAntes.ItemsSource = negociacaoFatura.Negociacao.FaturasAntes;
            GradeNegociacaoDepois.ItemsSource = negociacaoFatura.Negociacao.FaturasDepois;
        }

        /// <summary>
        /// Opens a modal detail window for the fatura of the selected row in the "before" grid, so
        /// a row must be selected. Tag must be set before ShowDialog because the window reads the
        /// fatura from Tag when it initializes.
        /// </summary>
        private void BtnVerDetalhesFaturaAntes_Click(object sender, RoutedEventArgs e)
        {
            Fatura fatura = ((NegociacaoFatura)GradeNegociacaoAntes.SelectedItem).Fatura;

            FaturaDetalhes_Window detalhes_Window = new FaturaDetalhes_Window();
            detalhes_Window.Tag = fatura;

            detalhes_Window.ShowDialog();
        }

        /// <summary>
        /// Same as the "before" button, but takes the fatura from the row selected in the "after"
        /// grid.
        /// </summary>
        private void BtnVerDetalhesFaturaDepois_Click(object sender, RoutedEventArgs e)
        {
            Fatura fatura = ((NegociacaoFatura)GradeNegociacaoDepois.SelectedItem).Fatura;

            FaturaDetalhes_Window detalhes_Window = new FaturaDetalhes_Window();
            detalhes_Window.Tag = fatura;

            detalhes_Window.ShowDialog();
        }

        /// <summary>
        /// Prints the receipt of the selected baixa straight to Imprimir without asking the user
        /// for an action. It does nothing while the view model is busy.
        /// </summary>
        private void BtnImprimirRecibo_Click(object sender, RoutedEventArgs e)
        {
            Fatura_ViewModel contexto = this.DataContext as Fatura_ViewModel;
            if (contexto.IsBusy)
            {
                return;
            }

            // An Id of 0 is treated the same as having no baixa, so only a baixa with an Id can be
            // printed.
            if (contexto.BaixaSelecionada == null || contexto.BaixaSelecionada.Id == 0)
            {
                LorlarenMessageBox.LorlarenBox.Show("Nenhuma baixa selecionada para impressão", "Comando não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            AcaoRelatorio acao = AcaoRelatorio.Imprimir;

            using (FaturaBaixaRpt rel = new FaturaBaixaRpt())
            {
                rel.Acao = acao;
                rel.ImprimirRecibo(contexto.BaixaSelecionada);
            }
        }

        /// <summary>
        /// Prints the list of baixas of the selected fatura with the action the user picks, then
        /// opens a viewer tab or an email tab as in the venda print.
        /// </summary>
        private void BtnImprimirBaixa_Click(object sender, RoutedEventArgs e)
        {
            Fatura_ViewModel contexto = this.DataContext as Fatura_ViewModel;
            if (contexto.IsBusy)
            {
                return;
            }

            if (contexto.FaturaSelecionada == null || contexto.FaturaSelecionada.Id == 0)
            {
                LorlarenMessageBox.LorlarenBox.Show("Nenhuma fatura selecionada para impressão", "Comando não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            AcaoRelatorio acao = FuncoesDesktop.GetAcaoRelatorio();
            if (acao == AcaoRelatorio.Nenhuma)
            {
                return;
            }

            // Sets each baixa's Fatura to the selected fatura before the listing is printed, so
            // every baixa points to the same instance.
            foreach (FaturaBaixa baixa in contexto.FaturaSelecionada.Baixas)
            {
                baixa.Fatura = contexto.FaturaSelecionada;
            }

            using (FaturaBaixaRpt rel = new FaturaBaixaRpt())
            {
                if (acao == AcaoRelatorio.ExportarPdf)
                {
                    rel.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                    if (Funcoes.IsNull(rel.PathExportar)) return;
                }
                else if (acao == AcaoRelatorio.EnviarEmail)
                {
                    // For fatura 1500 under a Brazilian culture the file name part is "Baixas da
                    // Fatura 1.500".
                    rel.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail($"Baixas da Fatura {contexto.FaturaSelecionada.Id:N0}");
                }

                rel.SetarParametro("ExibirDescricao", true);
                rel.Acao = acao;
                rel.ImprimirListagem(contexto.FaturaSelecionada.Baixas);

                if (rel.Acao == AcaoRelatorio.Visualizar)
                {
                    PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), $"Baixas da Fatura {contexto.FaturaSelecionada.Id:N0}- Impressão", rel.PathPrepared);
                }
                else if (acao == AcaoRelatorio.EnviarEmail)
                {
                    Email_Window.AtributosEnvioEmail atributosEnvioEmail = new Email_Window.AtributosEnvioEmail();
                    atributosEnvioEmail.Destinatario = contexto.FaturaSelecionada.Pessoa.Email;
                    atributosEnvioEmail.Assunto = $"[{Sessao.Current.Acesso.Empresa.NomeFantasia}] Baixas da Fatura {contexto.FaturaSelecionada.Id:N0}";
                    atributosEnvioEmail.Anexos = new List<string>() { rel.PathExportar };

                    PantherTabs.Instancia.AbrirAba(typeof(Email_Window), $"Enviar Email - Baixas da Fatura {contexto.FaturaSelecionada.Id:N0}", atributosEnvioEmail);
                }
            }
        }

        /// <summary>
        /// Writes the selected fatura's boleto to "&lt;NomeBoleto&gt;.pdf" in the session temp
        /// folder and opens it. It first reloads the stored file from FaturaBoletoDal. When no file
        /// is stored, or the bank number differs from 748, and the boleto has a ContaApi, it
        /// regenerates the PDF and saves it.
        /// </summary>
        private void BtnFaturaBoletoSalvar_Click(object sender, RoutedEventArgs e)
        {
            Fatura_ViewModel contexto = (Fatura_ViewModel)this.DataContext;
            if (contexto == null || contexto.IsBusy)
            {
                return;
            }

            if (contexto.FaturaSelecionada == null)
            {
                return;
            }

            var boleto = contexto.FaturaSelecionada.Boleto;
            using (Conexao cx = new Conexao())
            {
                // The file is reloaded from the database here and is not taken from the in-memory
                // boleto.
                boleto.Arquivo = new FaturaBoletoDal(cx).Carregar(boleto.Fatura).Arquivo;
            }

            string path = System.IO.Path.Combine(Sessao.Current.Temp, FaturaBoletoBll.NomeBoleto(boleto) + ".pdf");

            // se for registrado pelo Lorlaren
            if (boleto.ContaApi != null)
            {
                // Regeneration runs only for boletos with a ContaApi. A boleto without a ContaApi
                // and without a stored file is not written, and nothing opens.
                if (boleto.Arquivo == null || boleto.ContaApi.BancoNumero != 748)
                {
                    //gera o arquivo
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        using (BoletoRpt rel = new BoletoRpt())
                        using (Conexao cx = new Conexao())
                        {
                            var empresa = new EmpresaDal(cx).Carregar(contexto.FaturaSelecionada.IdEmpresa, CargaBusca.Completa);
                            var pessoa = new PessoaDal(cx).Carregar(contexto.FaturaSelecionada.Pessoa.Id, CargaBusca.Completa);
                            boleto.Arquivo = rel.GerarPdf(boleto, empresa, pessoa);
                            // The generated file is saved, so the next reload finds it in the
                            // database.
                            new FaturaBoletoDal(cx).SalvarArquivo(boleto.Fatura.Id, boleto.Arquivo);
                        }
                    }));
                }
            }

            if (boleto.Arquivo != null)
            {
                if (boleto.ContaRemessa != null)
                {
                    // When ContaRemessa is set, the stored bytes are converted from HTML to PDF
                    // before writing. Otherwise they are written as they are.
                    byte[] buffer = FuncoesDesktop.BoletoHtmlToPdf(boleto.Arquivo);
                    // File.WriteAllBytes overwrites any earlier file with the same name in the
                    // temp folder.
                    File.WriteAllBytes(path, buffer);
                }
                else
                {
                    File.WriteAllBytes(path, boleto.Arquivo);
                }

                // Process.Start is given the file path itself.
                Process.Start(path);
            }
        }

        /// <summary>
        /// Brings the selected fatura's boleto flags in line with having a boleto. Each step
        /// updates the database through FaturaDal and the in-memory fatura, so the screen matches
        /// without reloading. It finally regenerates a missing file for boletos with a ContaApi.
        /// </summary>
        private void BtnFaturaBoletoCorrigirIncongruencias_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is Fatura_ViewModel contexto)
            {
                if (contexto == null || contexto.IsBusy)
                {
                    return;
                }

                if (contexto.FaturaSelecionada == null)
                {
                    return;
                }

                var boleto = contexto.FaturaSelecionada.Boleto;

                // se nao for boleto, continua
                if (boleto == null)
                {
                    // A fatura without a boleto is left unchanged and no message is shown.
                    return;
                }

                // se o boleto não foi marcado como emitido
                if (!contexto.FaturaSelecionada.BoletoEmitido && boleto != null)
                {
                    using (Conexao cx = new Conexao())
                    {
                        // Marks the boleto as emitted in the database before the status step
                        // below.
                        new FaturaDal(cx).EmitirBoleto(contexto.FaturaSelecionada.Id, true);
                        contexto.FaturaSelecionada.BoletoEmitido = true;
                    }
                }

                //se o boleto esta "não emitido" mas esta emitido o boleto ou tem um boleto anexado a fatura
                if (contexto.FaturaSelecionada.BoletoStatus == BoletoStatus.SemBoleto && (boleto != null || contexto.FaturaSelecionada.BoletoEmitido))
                {
                    using (Conexao cx = new Conexao())
                    {
                        new FaturaDal(cx).AlterarStatusBoleto(contexto.FaturaSelecionada.Id, BoletoStatus.Emitido);
                        contexto.FaturaSelecionada.BoletoStatus = BoletoStatus.Emitido;
                    }
                }
                using (Conexao cx = new Conexao())
                {
                    boleto.Arquivo = new FaturaBoletoDal(cx).Carregar(boleto.Fatura).Arquivo;
                }

                // se for registrado pelo Lorlaren
                if (boleto.Arquivo == null && boleto.ContaApi != null)
                {
                    //gera o arquivo
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        using (BoletoRpt rel = new BoletoRpt())
                        using (Conexao cx = new Conexao())
                        {
                            var empresa = new EmpresaDal(cx).Carregar(contexto.FaturaSelecionada.IdEmpresa, CargaBusca.Completa);
                            var pessoa = new PessoaDal(cx).Carregar(contexto.FaturaSelecionada.Pessoa.Id, CargaBusca.Completa);
                            boleto.Arquivo = rel.GerarPdf(boleto, empresa, pessoa);
                            new FaturaBoletoDal(cx).SalvarArquivo(boleto.Fatura.Id, boleto.Arquivo);
                        }
                    }));
                }

                // The success message appears whether or not any step changed something.
                LorlarenMessageBox.LorlarenBox.Show("Problemas corrigidos com sucesso", "Processo finalizado", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            return;
        }
    }
}
