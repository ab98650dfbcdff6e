/*
 * Lists the bank slips (boletos) issued through the API for a bank account and runs the follow-up
 * work after each batch command of Conta_ViewModel. OnInitialized attaches the view model and
 * subscribes AntesExecutarComando and DepoisExecutarComando, which bracket each command. The first
 * handler can cancel the command through ComandoCancelado. The second reads the list of
 * FaturaBoleto left in Tag and, per command, regenerates and stores PDFs, writes them to a chosen
 * folder, or writes them to a temp folder and opens an e-mail tab. The button handlers do the same
 * PDF work for the single selected boleto, and the grid handlers only toggle each item's
 * IsDestacadoProxy flag.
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
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using static Lorlaren.Business.FaturaBoletoBll;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para ContaEmissoesBoletoApiListagem_Window.xaml
    /// </summary>
    public partial class ContaEmissoesBoletoApiListagem_Window : MetroWindow, IPantherWindow
    {
        #region Construtores

        /// <summary>
        /// Only builds the XAML tree; DataContext stays null until OnInitialized runs, which is why
        /// several handlers below check it for null.
        /// </summary>
        public ContaEmissoesBoletoApiListagem_Window()
        {
            InitializeComponent();
        }

        #endregion Construtores

        #region IPantherWindow Members

        /// <summary>
        /// Each call creates a fresh view model and subscribes both handlers to it. The last tab
        /// tag becomes the initial account filter only when it is a Conta; otherwise the filter
        /// keeps the view model's default.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            DataContext = new Conta_ViewModel();
            (DataContext as Conta_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (DataContext as Conta_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            //----------------------------------
            // CASO EXISTA TAG CARREGADA
            //----------------------------------
            Conta conta = PantherTabs.Instancia.LastTag as Conta;
            // An account whose FormaEmissaoBoleto is anything but Api is ignored, so the filter
            // never starts on an account this listing does not cover.
            if (conta != null && conta.FormaEmissaoBoleto == FormaEmissaoBoleto.Api)
            {
                (DataContext as Conta_ViewModel).ContaApiFiltro = conta;
            }
        }

        /// <summary>
        /// Implemented only to satisfy IPantherWindow; this window does no key handling at tab
        /// level.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Closing another tab triggers nothing here.
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Neither property is read anywhere in this file.
        /// </summary>
        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        #endregion IPantherWindow Members

        #region Comandos Executado

        /// <summary>
        /// Runs before a command and only sets ComandoCancelado, which DepoisExecutarComando checks
        /// first. A command that matches neither case below leaves the flag as it was.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            // A direct cast, so a sender of any other type throws InvalidCastException instead of
            // being skipped.
            Conta_ViewModel contexto = (Conta_ViewModel)sender;

            //----------------------------------
            // CONSULTAR BOLETOS 
            //----------------------------------
            if (contexto.ComandoExecutado == contexto.ConsultarBoletoApiCommand)
            {
                // For the query command Tag is expected to hold the number of selected boletos; a
                // Tag of any other type skips the prompt entirely.
                if (contexto.Tag is int)
                {
                    int selecao = (int)contexto.Tag;

                    // The limit is strict: 50 selected boletos run without asking, 51 show the
                    // prompt.
                    if (selecao > 50)
                    {
                        // Only a No answer cancels; Yes leaves ComandoCancelado false and the
                        // query goes ahead.
                        contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("A T E N Ç Ã O" + Environment.NewLine +
                                                                            "Foram selecionados mais de 50 boletos." + Environment.NewLine +
                                                                            "Este processo poderá demorar, deseja continuar?", "A T E N Ç Ã O - Consultar Boletos",
                                                                            MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No;
                    }
                }
            }

            //----------------------------------
            // ENVIAR POR E-MAIL PDF DOS BOLETOS 
            //----------------------------------
            if (contexto.ComandoExecutado == contexto.EnviarEmailPdfBoletosApiCommand)
            {
                // The pattern needs Tag to be a bool and also true, so a false value or a Tag of
                // any other type sends the e-mail without asking.
                if (contexto.Tag is bool isApenasPessoaDiferente && isApenasPessoaDiferente)
                {
                    // As in the query case, only No cancels the e-mail command.
                    contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("A T E N Ç Ã O" + Environment.NewLine +
                                                                            "Foram selecionados boletos para diferentes pessoas, deseja continuar?", "A T E N Ç Ã O - Enviar Boletos via E-Mail",
                                                                            MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No;
                }
            }
        }

        /// <summary>
        /// Steps run in a fixed order: stop if cancelled, stop with a message if the command
        /// failed, show query warnings, then do the batch PDF work for the listed commands.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            Conta_ViewModel contexto = (Conta_ViewModel)sender;

            //----------------------------------
            // CASO O USUARIO TENHA CANCELADO
            //----------------------------------
            if (contexto.ComandoCancelado) { return; }

            //----------------------------------
            // COMANDOS NAO SUCESSIVOS
            //----------------------------------
            else if (!contexto.Sucesso)
            {
                // A failed command shows RespostaComando and returns, so no PDF or e-mail step
                // runs on a failed result.
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            //----------------------------------
            //CONSULTAR BOLETOS
            //----------------------------------
            if (contexto.ComandoExecutado == contexto.ConsultarBoletoApiCommand && Funcoes.IsNotNull(contexto.AvisosComando))
            {
                // Query warnings are shown only when AvisosComando passes Funcoes.IsNotNull.
                // Execution then continues, so the PDF step still runs after the warnings are
                // shown.
                LorlarenMessageBox.LorlarenBox.Show(contexto.AvisosComando, "Avisos - Consultar Boletos", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            //----------------------------------
            // COMANDOS SUCESSIVOS
            //----------------------------------
            if (Funcoes.IsIn<ICommand>(contexto.ComandoExecutado, contexto.ConsultarBoletoApiCommand, contexto.DescontarBoletoApiCommand, contexto.EstornarDescontoBoletoApiCommand, contexto.GerarPdfPendentesCommand, contexto.ExportarPdfBoletosApiCommand, contexto.EnviarEmailPdfBoletosApiCommand))
            {
                // The batch step needs the view model to have left a List<FaturaBoleto> in Tag.
                // For anything else the as-cast gives null and the whole block is skipped
                // silently.
                List<FaturaBoleto> boletos = contexto.Tag as List<FaturaBoleto>;
                if (boletos != null)
                {
                    // Every return inside this try still passes through the finally, so IsBusy is
                    // cleared on early exits as well.
                    try
                    {
                        // Dispatcher.Invoke waits until the delegate has run on the UI thread, so
                        // the busy flag is set before any file or database work starts.
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                        {
                            contexto.IsBusy = true;
                        }));

                        // pasta stays empty for the query, discount, reversal and pending
                        // commands. Only export and e-mail fill it, and only those two add paths
                        // to anexos.
                        string pasta = string.Empty;
                        List<string> anexos = new List<string>();

                        //----------------------------------
                        //EXPORTAR BOLETOS
                        //----------------------------------
                        if (contexto.ComandoExecutado == contexto.ExportarPdfBoletosApiCommand)
                        {
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                            {
                                // The folder dialog runs on the UI thread. A cancelled dialog or a
                                // path that does not exist ends the command before any boleto is
                                // processed.
                                pasta = FuncoesDesktop.SelecionarDiretorio();
                            }));

                            if (Funcoes.IsNull(pasta) || !Directory.Exists(pasta))
                            {
                                return;
                            }
                        }

                        //----------------------------------
                        //ENVIAR EMAIL
                        //----------------------------------
                        if (contexto.ComandoExecutado == contexto.EnviarEmailPdfBoletosApiCommand)
                        {
                            // Attachments for e-mail go to a temp folder under the application
                            // base directory, which is created the first time it is needed.
                            pasta = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp"));
                            if (!Directory.Exists(pasta))
                            {
                                Directory.CreateDirectory(pasta);
                            }
                        }

                        //----------------------------------
                        // LOOP
                        //----------------------------------
                        int contagem = 1;
                        // contagem is one-based and goes up at the end of every iteration,
                        // whichever branch ran. With three boletos the text reads "1 de 3", then
                        // "2 de 3", then "3 de 3".
                        foreach (FaturaBoleto boleto in boletos)
                        {
                            //----------------------------------
                            //PENDENTES ou CONSULTAR BOLETOS
                            //----------------------------------
                            if (Funcoes.IsIn<ICommand>(contexto.ComandoExecutado, contexto.GerarPdfPendentesCommand, contexto.ConsultarBoletoApiCommand))
                            {
                                // Only the query and pending commands regenerate PDFs in this
                                // branch. The discount and reversal commands go through the loop
                                // without touching any boleto.
                                contexto.TextoAguardar = string.Format("Gerando PDFs {0} de {1}...", contagem, boletos.Count);
                                using (BoletoRpt boletoRpt = new BoletoRpt())
                                {
                                    using (Conexao cx = new Conexao())
                                    {
                                        // Reloading the invoice and saving the PDF share one
                                        // transaction that is committed per boleto. An exception
                                        // before Commit jumps to the catch and ends the loop,
                                        // while boletos already processed stay committed.
                                        cx.StartTransaction();
                                        //INFORMAÇOES
                                        boleto.Fatura = new FaturaDal(cx).Carregar(boleto.Fatura.Id);
                                        //INFORMAÇOES
                                        Empresa empresa = new EmpresaDal(cx).Carregar(boleto.Fatura.IdEmpresa, CargaBusca.Completa);
                                        // IdEmpresa and Pessoa.Id come from the Fatura just
                                        // reloaded, not from the one the list item held before.
                                        Pessoa pessoa = new PessoaDal(cx).Carregar(boleto.Fatura.Pessoa.Id, CargaBusca.Completa);

                                        // The new PDF replaces boleto.Arquivo in memory and is
                                        // then stored against the invoice id, so the export or
                                        // e-mail steps that follow use the same bytes.
                                        boleto.Arquivo = boletoRpt.GerarPdf(boleto, empresa, pessoa);
                                        new FaturaBoletoDal(cx).SalvarArquivo(boleto.Fatura.Id, boleto.Arquivo);
                                        cx.Commit();
                                    }
                                }
                            }

                            //----------------------------------
                            //EXPORTAR BOLETO
                            //----------------------------------
                            if (Funcoes.IsIn<ICommand>(contexto.ComandoExecutado, contexto.ExportarPdfBoletosApiCommand, contexto.EnviarEmailPdfBoletosApiCommand))
                            {
                                // For export and e-mail a PDF is regenerated only when the boleto
                                // has a ContaApi with a bank number other than 748. With a null
                                // ContaApi or bank 748 the stored Arquivo is used as it is. Unlike
                                // the branch above, this one neither reloads the Fatura nor opens
                                // a transaction.
                                if (boleto.ContaApi != null && boleto.ContaApi.BancoNumero != 748)
                                {
                                    contexto.TextoAguardar = string.Format("Gerando PDFs {0} de {1}...", contagem, boletos.Count);
                                    using (BoletoRpt boletoRpt = new BoletoRpt())
                                    {
                                        using (Conexao cx = new Conexao())
                                        {
                                            //INFORMAÇOES
                                            Empresa empresa = new EmpresaDal(cx).Carregar(boleto.Fatura.IdEmpresa, CargaBusca.Completa);
                                            //INFORMAÇOES
                                            Pessoa pessoa = new PessoaDal(cx).Carregar(boleto.Fatura.Pessoa.Id, CargaBusca.Completa);

                                            boleto.Arquivo = boletoRpt.GerarPdf(boleto, empresa, pessoa);
                                            new FaturaBoletoDal(cx).SalvarArquivo(boleto.Fatura.Id, boleto.Arquivo);
                                        }
                                    }
                                }

                                // A boleto that still has no Arquivo is skipped without a message;
                                // it is only reported if every boleto is skipped.
                                if (boleto.Arquivo != null)
                                {
                                    //VAI EXPORTAR COMO PDF PARA A PASTA ESCOLHIDA
                                    string pdfFullPath = Path.Combine(pasta, NomeBoleto(boleto) + ".pdf");
                                    // Any file with the same name is deleted first, so a second
                                    // export to the same folder overwrites the earlier PDFs.
                                    if (File.Exists(pdfFullPath)) { File.Delete(pdfFullPath); }

                                    File.WriteAllBytes(pdfFullPath, boleto.Arquivo);
                                    anexos.Add(pdfFullPath);
                                }
                            }

                            // Incremented outside both branches, so the progress numbers stay in
                            // line with the list position.
                            contagem++;
                        }

                        //----------------------------------
                        // EXPORTAR 
                        //----------------------------------
                        if (Funcoes.IsIn<ICommand>(contexto.ComandoExecutado, contexto.ExportarPdfBoletosApiCommand, contexto.EnviarEmailPdfBoletosApiCommand) && anexos.Count == 0)
                        {
                            // Limited to export and e-mail because for the other commands anexos
                            // is always empty. Returning here means no folder is opened and no
                            // e-mail tab appears.
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                            {
                                LorlarenMessageBox.LorlarenBox.Show("Nenhum dos boletos selecionados possui arquivo para gerar o PDF.", "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }));

                            return;
                        }

                        //----------------------------------
                        //ABRIR PASTA
                        //----------------------------------
                        if (contexto.ComandoExecutado == contexto.ExportarPdfBoletosApiCommand)
                        {
                            // Opens the chosen folder through the shell so the user sees the
                            // exported files.
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                            {
                                ProcessStartInfo procInfo = new ProcessStartInfo() { FileName = pasta, UseShellExecute = true };
                                Process.Start(procInfo);
                            }));
                        }

                        //----------------------------------
                        //ABRIR ENVIO DE EMAIL
                        //----------------------------------
                        if (contexto.ComandoExecutado == contexto.EnviarEmailPdfBoletosApiCommand)
                        {
                            // The subject uses the trade name of the company in the current
                            // session. Anexos holds the full paths written to the temp folder.
                            Email_Window.AtributosEnvioEmail atrr = new Email_Window.AtributosEnvioEmail();
                            atrr.Assunto = "[" + Sessao.Current.Acesso.Empresa.NomeFantasia + "]  Boleto Bancário";
                            atrr.Anexos = anexos;

                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                            {
                                // The tab is opened on the UI thread, with atrr passed as its tag.
                                PantherTabs.Instancia.AbrirAba(typeof(Email_Window), "Enviar Email -  Boleto Bancário", atrr);
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged before the message is shown. Processing stops at
                        // the first failing boleto.
                        Funcoes.GravarLog(ex);
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                        {
                            LorlarenMessageBox.LorlarenBox.Show(ex.Message, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }));
                    }
                    finally
                    {
                        // Set directly rather than through the dispatcher, and reached after
                        // success, early return or exception alike.
                        contexto.IsBusy = false;
                    }
                }
            }
        }

        #endregion Comandos Executado

        #region Geral

        /// <summary>
        /// Marks the key as handled first and then releases it for every case except Delete and F3
        /// on TxtConta, so only those two are swallowed.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;

            //----------------------------------
            //Delete
            //----------------------------------
            if (e.Key == Key.Delete)
            {
                // Delete on the account box clears the account filter instead of editing the text.
                if (sender == TxtConta)
                {
                    (DataContext as Conta_ViewModel).ContaApiFiltro = null;
                }
                else
                {
                    // Delete in any other text box keeps its normal editing behaviour.
                    e.Handled = false;
                }
            }

            //----------------------------------
            //F3
            //----------------------------------
            else if (e.Key == Key.F3)
            {
                if (sender == TxtConta)
                {
                    // F3 reuses the lookup button's handler with TxtConta as sender. KeyEventArgs
                    // derives from RoutedEventArgs, so it can be passed directly.
                    Button_Click(TxtConta, e);
                }
                else
                {
                    // F3 in other text boxes is left for other handlers.
                    e.Handled = false;
                }
            }

            //----------------------------------
            //Outra
            //----------------------------------
            else
            {
                // Every other key reaches the text box as usual.
                e.Handled = false;
            }
        }

        /// <summary>
        /// Opens the account lookup modally, restricted to the Api form, and reads the choice from
        /// the dialog's Tag after it closes.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Conta_ViewModel contexto = (Conta_ViewModel)this.DataContext;
            // Guards the case where DataContext has not yet been set by OnInitialized.
            if (contexto == null) return;

            ContaListagem_Window child = null;

            //----------------------------
            //Conta
            //-----------------------------
            if (sender == TxtConta || sender == BtnConta)
            {
                child = new ContaListagem_Window();
                child._FormaEmissaoBoleto = FormaEmissaoBoleto.Api;
                // Blocks until the lookup closes; a null or non-Conta Tag means nothing was
                // chosen, and the filter stays unchanged.
                child.ShowDialog();
                Conta contaSelecionado = child.Tag as Conta;
                if (contaSelecionado != null)
                {
                    using (Conexao cx = new Conexao())
                    {
                        // The chosen account is reloaded with a full load before it becomes the
                        // filter, instead of using the lookup's row object.
                        contexto.ContaApiFiltro = new ContaDal(cx).Carregar(contaSelecionado.Id, CargaBusca.Completa);
                    }
                }
            }
        }

        #endregion Geral

        #region Botoes

        /// <summary>
        /// Handles the selected boleto in this order: reload its invoice, company and person; make
        /// sure a PDF is stored; ask for the report action; then carry it out.
        /// </summary>
        private void BtnRelatorio_Click(object sender, RoutedEventArgs e)
        {
            Conta_ViewModel contexto = (Conta_ViewModel)this.DataContext;
            // Unlike Button_Click, DataContext is cast without a null check, so this assumes
            // OnInitialized has already run.
            if (contexto.BoletoApiSelecionado == null) return;

            //----------------------------------
            //PDF
            //----------------------------------
            Empresa empresa;
            Pessoa pessoa;
            using (Conexao cx = new Conexao())
            {
                //INFORMAÇOES
                contexto.BoletoApiSelecionado.Fatura = new FaturaDal(cx).Carregar(contexto.BoletoApiSelecionado.Fatura.Id);
                // Company and person are loaded once here and reused for both the PDF and the
                // report below.
                empresa = new EmpresaDal(cx).Carregar(contexto.BoletoApiSelecionado.Fatura.IdEmpresa, CargaBusca.Completa);
                pessoa = new PessoaDal(cx).Carregar(contexto.BoletoApiSelecionado.Fatura.Pessoa.Id, CargaBusca.Completa);
            }
            // With ContaApi null, the ?. expression yields null, which is not equal to 748, so the
            // PDF is regenerated. Only a bank-748 boleto that already has a file keeps it.
            if (contexto.BoletoApiSelecionado.Arquivo == null || contexto.BoletoApiSelecionado.ContaApi?.BancoNumero != 748)
            {
                using (Conexao cx = new Conexao())
                {
                    // Replaces the selected boleto with a fresh copy from the database. The
                    // condition is then checked again, so a file stored meanwhile for a bank-748
                    // boleto is kept.
                    contexto.BoletoApiSelecionado = new FaturaBoletoDal(cx).Carregar(contexto.BoletoApiSelecionado.Fatura);
                    if (contexto.BoletoApiSelecionado.Arquivo == null || contexto.BoletoApiSelecionado.ContaApi?.BancoNumero != 748)
                    {
                        using (BoletoRpt boletoRpt = new BoletoRpt())
                        {
                            // The regenerated PDF is saved against the invoice id using the
                            // company and person loaded above.
                            contexto.BoletoApiSelecionado.Arquivo = boletoRpt.GerarPdf(contexto.BoletoApiSelecionado, empresa, pessoa);
                            new FaturaBoletoDal(cx).SalvarArquivo(contexto.BoletoApiSelecionado.Fatura.Id, contexto.BoletoApiSelecionado.Arquivo);
                        }
                    }
                }
            }

            //----------------------------------
            //IMPRIMIR
            //----------------------------------
            AcaoRelatorio acaoRelatorio = FuncoesDesktop.GetAcaoRelatorio();
            // Nenhuma ends the click here, but any PDF regenerated above has already been saved.
            if (acaoRelatorio == AcaoRelatorio.Nenhuma) { return; }

            using (BoletoRpt rel = new BoletoRpt())
            {
                rel.Acao = acaoRelatorio;

                using (Conexao cx = new Conexao())
                {
                    switch (rel.Acao)
                    {
                        //----------------------------------
                        //PREVIEW
                        //----------------------------------
                        case AcaoRelatorio.Visualizar:
                            // Imprimir prepares the report, and the viewer tab opens the file at
                            // PathPrepared.
                            rel.Imprimir(contexto.BoletoApiSelecionado, empresa, pessoa);
                            PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), " Boleto Bancário - Impressão", rel.PathPrepared);
                            break;

                        //----------------------------------
                        //EXPORTAR
                        //----------------------------------
                        case AcaoRelatorio.ExportarPdf:
                            // An empty result from the save dialog means it was cancelled, so
                            // nothing is exported or opened.
                            rel.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                            if (Funcoes.IsNull(rel.PathExportar)) { break; }
                            rel.Imprimir(contexto.BoletoApiSelecionado, empresa, pessoa);
                            ProcessStartInfo procInfo = new ProcessStartInfo()
                            {
                                FileName = rel.PathExportar,
                                UseShellExecute = true
                            };
                            // Opens the exported PDF with the program the shell associates with
                            // it.
                            Process.Start(procInfo);
                            break;

                        //----------------------------------
                        //DIRETO NA IMPRESSORA
                        //----------------------------------
                        case AcaoRelatorio.Imprimir:
                            // Sends the report straight to the printer and opens nothing.
                            rel.Imprimir(contexto.BoletoApiSelecionado, empresa, pessoa);
                            break;
                        // E-mail does not run the report: it writes the stored Arquivo, made sure
                        // of above, to the temp folder and attaches that single file.
                        case AcaoRelatorio.EnviarEmail:
                            string pasta = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp"));
                            if (!Directory.Exists(pasta))
                            {
                                Directory.CreateDirectory(pasta);
                            }

                            rel.PathExportar = Path.Combine(pasta, NomeBoleto(contexto.BoletoApiSelecionado) + ".pdf");

                            // Deleting first lets the same boleto be e-mailed again without a
                            // clash with the earlier temp file.
                            if (File.Exists(rel.PathExportar)) { File.Delete(rel.PathExportar); }
                            File.WriteAllBytes(rel.PathExportar, contexto.BoletoApiSelecionado.Arquivo);

                            Email_Window.AtributosEnvioEmail atrr = new Email_Window.AtributosEnvioEmail();
                            atrr.Assunto = "[" + Sessao.Current.Acesso.Empresa.NomeFantasia + "]  Boleto Bancário";
                            atrr.Anexos = new List<string>() { rel.PathExportar };
                            // Uses the same subject format as the batch e-mail path in
                            // DepoisExecutarComando.
                            PantherTabs.Instancia.AbrirAba(typeof(Email_Window), "Enviar Email -  Boleto Bancário", atrr);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the invoice held by the selected row in a modal window, without reloading it
        /// first.
        /// </summary>
        private void BtnFaturaDetalhes_Click(object sender, RoutedEventArgs e)
        {
            var contexto = (Conta_ViewModel)this.DataContext;
            if (contexto.BoletoApiSelecionado == null) return;

            FaturaDetalhes_Window modalDia = new FaturaDetalhes_Window();
            modalDia.Tag = contexto.BoletoApiSelecionado.Fatura;
            modalDia.ShowDialog();
        }

        /// <summary>
        /// Reloads the selected boleto, asks for a folder, makes sure a PDF exists under the same
        /// bank-748 rule, writes it, then opens it.
        /// </summary>
        private void BtnFaturaBoletoSalvar_Click(object sender, RoutedEventArgs e)
        {
            var contexto = (Conta_ViewModel)this.DataContext;
            if (contexto.BoletoApiSelecionado == null) return;

            //----------------------------------
            // INFORMAÇOES
            //----------------------------------
            using (Conexao cx = new Conexao())
            {
                // The reload happens before the folder prompt, so the selection is replaced even
                // if the user then cancels.
                contexto.BoletoApiSelecionado = new FaturaBoletoDal(cx).Carregar(contexto.BoletoApiSelecionado.Fatura);
            }

            string pasta = FuncoesDesktop.SelecionarDiretorio();
            // Cancelling the folder dialog, or picking a path that does not exist, ends the click
            // without writing anything.
            if (Funcoes.IsNull(pasta) || !Directory.Exists(pasta)) { return; }
            string pdfFullPath = Path.Combine(pasta, NomeBoleto(contexto.BoletoApiSelecionado) + ".pdf");
            if (File.Exists(pdfFullPath)) { File.Delete(pdfFullPath); }

            //----------------------------------
            // PDF
            //----------------------------------
            if (contexto.BoletoApiSelecionado.Arquivo == null || contexto.BoletoApiSelecionado.ContaApi?.BancoNumero != 748)
            {
                // Same regeneration as BtnRelatorio_Click, except that the invoice, company and
                // person are loaded only when regeneration is needed.
                using (BoletoRpt boletoRpt = new BoletoRpt())
                {
                    using (Conexao cx = new Conexao())
                    {
                        //INFORMAÇOES
                        contexto.BoletoApiSelecionado.Fatura = new FaturaDal(cx).Carregar(contexto.BoletoApiSelecionado.Fatura.Id);
                        Empresa empresa = new EmpresaDal(cx).Carregar(contexto.BoletoApiSelecionado.Fatura.IdEmpresa, CargaBusca.Completa);
                        Pessoa pessoa = new PessoaDal(cx).Carregar(contexto.BoletoApiSelecionado.Fatura.Pessoa.Id, CargaBusca.Completa);

                        contexto.BoletoApiSelecionado.Arquivo = boletoRpt.GerarPdf(contexto.BoletoApiSelecionado, empresa, pessoa);
                        new FaturaBoletoDal(cx).SalvarArquivo(contexto.BoletoApiSelecionado.Fatura.Id, contexto.BoletoApiSelecionado.Arquivo);
                    }
                }
            }

            // Writes whichever bytes are now in Arquivo, stored or just regenerated, to the chosen
            // path.
            File.WriteAllBytes(pdfFullPath, contexto.BoletoApiSelecionado.Arquivo);
            if (File.Exists(pdfFullPath))
            {
                // Opens the file only after confirming the write produced it.
                Process.Start(pdfFullPath);
            }
        }

        #endregion Botoes

        #region Grids

        /// <summary>
        /// Handles the select-all boxes of the three lists: every item of the matching list takes
        /// the box's checked state. Clicks are ignored while a batch command is running.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            Conta_ViewModel contexto = this.DataContext as Conta_ViewModel;
            if (contexto == null) { return; }
            if (contexto.IsBusy == true) { return; }

            if (sender == ChbSelecaoEmitidos && contexto.Emitidos.Count() > 0)
            {
                // Empty lists are skipped by the Count check. The cast to bool needs IsChecked to
                // have a value.
                contexto.Emitidos.ForEach(f => f.IsDestacadoProxy = (bool)(sender as CheckBox).IsChecked);
            }
            else if (sender == ChbSelecaoDescontados && contexto.Descontados.Count() > 0)
            {
                contexto.Descontados.ForEach(f => f.IsDestacadoProxy = (bool)(sender as CheckBox).IsChecked);
            }
            else if (sender == ChbSelecaoLiquidados && contexto.Liquidados.Count() > 0)
            {
                contexto.Liquidados.ForEach(f => f.IsDestacadoProxy = (bool)(sender as CheckBox).IsChecked);
            }
        }

        /// <summary>
        /// Space toggles the highlight flag of the selected boleto. It does nothing while busy or
        /// when no row is selected, and the key is not marked handled.
        /// </summary>
        private void DataGrid_KeyDown(object sender, KeyEventArgs e)
        {
            Conta_ViewModel contexto = (Conta_ViewModel)this.DataContext;
            if (contexto == null) { return; }
            if (contexto.IsBusy == true) { return; }
            if (e.Key == Key.Space && contexto.BoletoApiSelecionado != null)
            {
                contexto.BoletoApiSelecionado.IsDestacadoProxy = !contexto.BoletoApiSelecionado.IsDestacadoProxy;
            }
        }

        #endregion Grids
    }
}
