/*
 * Builds delivery listings through ReportBase: each method takes a prepared list, binds it to a
 * report from GetReport, loads a layout and passes the report to Executar. The layout is read from
 * a file of a fixed name in the configured reports folder if one exists, and otherwise from an
 * embedded resource. Each report is disposed when its method returns.
 */
using FastReport;
using FastReport.Data;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Reports.Properties;
using System.Collections.Generic;
using System.IO;

namespace Lorlaren.Reports.ReportClass
{
    /// <summary>
    /// Delivery listings. Every method sets the thermal flag and registers its list under the name
    /// "Entrega", which the layouts bind to.
    /// </summary>
    public class EntregaRpt : ReportBase
    {
        public void Listagem(List<RelatorioEntregaRealizada> entregas)
        {
            // Set before GetReport and left set on the instance for later calls.
            IsImpressaoTermica = true;

            using (Report report = GetReport())
            {
                // RegisterData takes the whole list, so an empty list still loads the layout and
                // runs the report with no rows.
                report.RegisterData(entregas, "Entrega");
                report.GetDataSource("Entrega").Enabled = true;

                // A layout file in the reports folder wins over the embedded resource, so each
                // listing can be customised without rebuilding.
                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptEntregas_A4.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptEntregas_A4.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Resources.rptEntregas_A4));
                }

                // Executar runs inside the using block, so it must be done with the report before
                // disposal.
                Executar(report);
            }
        }

        /// <summary>
        /// Same flow as Listagem; only the row type, the layout file name and the embedded resource
        /// differ.
        /// </summary>
        public void ListagemSemNF(List<RelatorioEntregaSemNotaFiscal> entregas)
        {
            IsImpressaoTermica = true;

            using (Report report = GetReport())
            {
                report.RegisterData(entregas, "Entrega");
                report.GetDataSource("Entrega").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptEntregasSemNotaFiscal_A4.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptEntregasSemNotaFiscal_A4.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Resources.rptEntregasSemNotaFiscal_A4));
                }

                Executar(report);
            }
        }

        /// <summary>
        /// Same flow as Listagem, with its own row type and layout.
        /// </summary>
        public void ListagemProgramadoXNaoProgramado(List<RelatorioEntregaProgramadoXNaoProgramado> entregas)
        {
            IsImpressaoTermica = true;

            using (Report report = GetReport())
            {
                report.RegisterData(entregas, "Entrega");
                report.GetDataSource("Entrega").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptEntregasProgramadoXNaoProgramado_A4.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptEntregasProgramadoXNaoProgramado_A4.frx"));
                }
                else
                {
                    // This fallback resource is named EntregasProgramadoXNaoProgramado_A4, which
                    // differs from the file name checked above.
                    report.Load(new MemoryStream(Resources.EntregasProgramadoXNaoProgramado_A4));
                }

                Executar(report);
            }
        }
    }
}
