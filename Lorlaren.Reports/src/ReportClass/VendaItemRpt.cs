/*
 * Prints sale items either as an A4 listing or as a list of pending deliveries, both from the same
 * VendaItem source, each with a template from the reports folder or the embedded resources.
 */
using FastReport;
using FastReport.Data;
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Reports.Properties;
using System.Collections.Generic;
using System.IO;

namespace Lorlaren.Reports.ReportClass
{
    public class VendaItemRpt : ReportBase
    {
        public void ImprimirListagemA4(IEnumerable<VendaItem> vendaItens)
        {
            // Both methods force the non-thermal path, so Executar uses the A4 printer and, with
            // Acao unset, shows a preview.
            IsImpressaoTermica = false;

            using (Report report = GetReport())
            {
                // Any IEnumerable is accepted and registered as given, without being copied into a
                // list here.
                report.RegisterData(vendaItens, "VendaItem");
                report.GetDataSource("VendaItem").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptvendaItem_A4.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptvendaItem_A4.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Resources.rptvendaItem_A4));
                }

                // Titulo is not set, so the title already on the instance is passed to Executar.
                Executar(report);
            }
        }

        public void ImprimirEntregasPendentes(IEnumerable<VendaItem> vendaItens)
        {
            IsImpressaoTermica = false;

            using (Report report = GetReport())
            {
                report.RegisterData(vendaItens, "VendaItem");
                report.GetDataSource("VendaItem").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptEntregaPendente_A4.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptEntregaPendente_A4.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Resources.rptEntregaPendente_A4));
                }

                Executar(report);
            }
        }
    }
}
