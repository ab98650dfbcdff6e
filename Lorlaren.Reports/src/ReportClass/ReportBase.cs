/*
 * Holds the shared settings and the single execution path for all reports. A derived class sets
 * Titulo, IsImpressaoTermica, Acao or queued parameters, obtains a report from GetReport with the
 * company and logged-in user already registered, loads its template and calls Executar. Executar
 * applies the parameters, picks printer and dialog from the local print configuration, then opens
 * the designer, previews into a temporary prepared file, prints or exports a PDF according to
 * Acao. SalvarPdf writes a PDF into a caller's stream instead of a file.
 */
using FastReport;
using FastReport.Export.Pdf;
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.IO;

namespace Lorlaren.Reports.ReportClass
{
    public abstract class ReportBase : IDisposable
    {
        /// <summary>
        /// Nenhuma means not chosen yet; Executar replaces it on first use and keeps the
        /// replacement on the instance for later calls.
        /// </summary>
        public AcaoRelatorio Acao { get; set; }

        internal bool IsImpressaoTermica { get; set; }

        public string Titulo { get; set; }

        /// <summary>
        /// Parameters accumulate across SetarParametro calls and are never cleared, so they apply
        /// to every later Executar on the same instance.
        /// </summary>
        private List<ParametroReport> Parametros { get; set; }

        public string PathExportar { get; set; }

        /// <summary>
        /// Set by the Visualizar branch of Executar to the prepared-report file it wrote; the other
        /// actions leave it unchanged.
        /// </summary>
        public string PathPrepared { get; set; }

        public event System.EventHandler<EventArgs> OnExecutar;

        public ReportBase()
        {
            this.Parametros = new List<ParametroReport>();

            this.IsImpressaoTermica = false;

            this.Acao = AcaoRelatorio.Nenhuma;

            this.Titulo = string.Empty;
        }

        /// <summary>
        /// Holds no resources; each report is disposed by the using block of whoever called
        /// GetReport.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Appends without checking names; a name added twice is set twice in order by Executar, so
        /// the last value wins.
        /// </summary>
        public void SetarParametro(string nome, object valor)
        {
            this.Parametros.Add(new ParametroReport { Nome = nome, Valor = valor });
        }

        /// <summary>
        /// The caller owns the returned report and must dispose it.
        /// </summary>
        public Report GetReport()
        {
            Report report = new Report();

            report.RegisterData(new[] { Lorlaren.Business.Sessao.Current.Acesso.Empresa }, "Empresa");
            report.GetDataSource("Empresa").Enabled = true;

            report.RegisterData(new[] { Lorlaren.Business.Sessao.Current.Acesso.Usuario }, "UsuarioLogado");
            report.GetDataSource("UsuarioLogado").Enabled = true;

            return report;
        }

        internal void Executar(Report report)
        {
            report.SetParameterValue("Desenvolvedor", "Desenvolvido por Exemplo Softwares");

            if (!this.Titulo.IsNull())
            {
                report.SetParameterValue("Titulo", this.Titulo);
            }

            // Queued parameters are applied after Titulo, so a queued parameter named Titulo
            // overrides the property.
            foreach (var item in this.Parametros)
            {
                report.SetParameterValue(item.Nome, item.Valor);
            }

            // The print dialog is suppressed only for thermal jobs with a thermal printer
            // configured; all other jobs follow ExibirSetup.
            if (this.IsImpressaoTermica && ConfiguracaoLocal.Current.ConfiguracaoImpressao.ImpressoraTermica.IsNotNull())
            {
                report.PrintSettings.ShowDialog = false;
            }
            else
            {
                report.PrintSettings.ShowDialog = ConfiguracaoLocal.Current.ConfiguracaoImpressao.ExibirSetup;
            }

            report.PrintSettings.Printer = this.IsImpressaoTermica ? ConfiguracaoLocal.Current.ConfiguracaoImpressao.ImpressoraTermica : ConfiguracaoLocal.Current.ConfiguracaoImpressao.ImpressoraA4;

            // When AbrirDesigner is on, the designer opens and Acao is neither defaulted nor acted
            // on.
            if (ConfiguracaoLocal.Current.ConfiguracaoImpressao.AbrirDesigner)
            {
                report.Design(true);
            }
            else
            {
                if (this.Acao == AcaoRelatorio.Nenhuma)
                {
                    // Thermal jobs print straight away and anything else is previewed; a new
                    // instance with IsImpressaoTermica false ends with Acao Visualizar and a
                    // prepared file path.
                    this.Acao = this.IsImpressaoTermica ? AcaoRelatorio.Imprimir : AcaoRelatorio.Visualizar;
                }

                switch (this.Acao)
                {
                    case AcaoRelatorio.Cancelar:
                        break;

                    case AcaoRelatorio.Design:
                        report.Design(true);
                        break;

                    case AcaoRelatorio.Visualizar:
                        // The prepared output goes to a file named after a fresh Guid with the fpx
                        // extension in the session temp folder, so repeated previews never
                        // overwrite each other.
                        PathPrepared = System.IO.Path.Combine(Sessao.Current.Temp, string.Format("{0}.{1}", Guid.NewGuid(), "fpx"));
                        report.Prepare();
                        report.SavePrepared(this.PathPrepared);

                        break;

                    case AcaoRelatorio.Imprimir:
                        report.Print();
                        break;

                    // E-mail shares the PDF export; the file goes to PathExportar, which the
                    // caller must set beforehand.
                    case AcaoRelatorio.ExportarPdf:
                    case AcaoRelatorio.EnviarEmail:
                        report.Prepare();

                        var pdfExport = new PDFExport
                        {
                            Creator = "Exemplo Softwares",
                            Author = Lorlaren.Business.Sessao.Current.Acesso.Empresa.RazaoSocial
                        };

                        report.Export(pdfExport, this.PathExportar);
                        break;
                }
            }
        }

        public void SalvarPdf(MemoryStream stream, Report report)
        {
            // Prepare runs only when needed, so a report that is already prepared is exported as
            // it stands.
            if (!report.IsPrepared)
            {
                report.Prepare();
            }

            report.Export(new PDFExport { Creator = "Exemplo Softwares", Author = Lorlaren.Business.Sessao.Current.Acesso.Empresa.RazaoSocial, TextInCurves = false, ShowProgress = false, ShowPrintDialog = false, HideWindowUI = false, HideToolbar = false }, stream);
        }

        private sealed class ParametroReport
        {
            public string Nome { get; set; }
            public object Valor { get; set; }
        }
    }
}
