/*
 * Prints the grouped sales-result report for a period. The rows are registered as the "Registro"
 * source, and rptgerencial_vendaagrupado_A4 is loaded from the reports folder or from the embedded
 * resource before Executar runs it.
 */
using Lorlaren.Reports.ViewModel;
using System.Collections.Generic;
using System.IO;

namespace Lorlaren.Reports.ReportClass
{
    public sealed class GerancialRpt : ReportBase
    {
        public void RelatorioResultadoVenda(List<RelatorioResultadoVendaPeriodo> lista)
        {
            using (FastReport.Report rel = GetReport())
            {
                // The rows are passed unchanged, so any totals or grouping in the printout come
                // from the layout.
                rel.RegisterData(lista, "Registro");
                rel.GetDataSource("Registro").Enabled = true;
                if (File.Exists(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptgerencial_vendaagrupado_A4.frx")))
                {
                    rel.Load(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptgerencial_vendaagrupado_A4.frx"));
                }
                else
                {
                    rel.Load(new MemoryStream(Properties.Resources.rptgerencial_vendaagrupado_A4));
                }
                Executar(rel);
            }
        }
    }
}
