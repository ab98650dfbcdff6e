/*
 * Prints three documents for one delivery run: the run itself, a picking list and a summary of its
 * sales orders, each from an A4 template in the reports folder or the embedded resources. The run
 * is registered as a one-element Romaneio source, and the title is written straight to the loaded
 * report instead of through the Titulo property.
 */
using FastReport;
using FastReport.Data;
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Reports.Properties;
using System.IO;

namespace Lorlaren.Reports.ReportClass
{
    public sealed class RomaneioEntregaRpt : ReportBase
    {
        public void ImprimirRomaneio(RomaneioEntrega romaneio)
        {
            // Each method forces the non-thermal path, so Executar uses the A4 printer and, with
            // Acao unset, shows a preview.
            IsImpressaoTermica = false;

            using (Report report = GetReport())
            {
                report.RegisterData(new[] { romaneio }, "Romaneio");
                report.GetDataSource("Romaneio").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptromaneio_A4.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptromaneio_A4.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Resources.rptromaneio_A4));
                }

                // Set after Load so it lands on the loaded template; Executar sets Titulo again
                // only when the Titulo property passes its IsNull check. Id 1234 gives Romaneio de
                // Entrega 1.234 de followed by Previsao as dd/MM/yyyy under pt-BR.
                report.SetParameterValue("Titulo", string.Format("Romaneio de Entrega {0:N0} de {1:dd/MM/yyyy}", romaneio.Id, romaneio.Previsao));

                Executar(report);
            }
        }

        public void ImprimirListagemSeparacao(RomaneioEntrega romaneio)
        {
            IsImpressaoTermica = false;

            using (Report report = GetReport())
            {
                report.RegisterData(new[] { romaneio }, "Romaneio");
                report.GetDataSource("Romaneio").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptromaneioSeparacao_A4.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptromaneioSeparacao_A4.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Resources.rptromaneioSeparacao_A4));
                }

                report.SetParameterValue("Titulo", string.Format("Romaneio de Entrega {0:N0} de {1:dd/MM/yyyy}", romaneio.Id, romaneio.Previsao));

                Executar(report);
            }
        }

        public void ImprimirPedidosVenda(RomaneioEntrega romaneio)
        {
            IsImpressaoTermica = false;

            using (Report report = GetReport())
            {
                report.RegisterData(new[] { romaneio }, "Romaneio");
                report.GetDataSource("Romaneio").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptRomaneioPedidoVenda_A4.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptRomaneioPedidoVenda_A4.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Resources.rptRomaneioPedidoVenda_A4));
                }

                // This document has its own title, built from the run Id alone.
                report.SetParameterValue("Titulo", string.Format("Resumo de Propostas no. {0:N0}", romaneio.Id));

                Executar(report);
            }
        }
    }
}
