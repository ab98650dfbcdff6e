/*
 * Prints stock count divergences as a single report. It sets the thermal flag and the title on the
 * base class and registers the items under the name Itens. It loads
 * rptDivergenciasContagemEstoque_A4 from the reports folder when that file exists, otherwise from
 * the embedded resource, then passes the report to Executar.
 */
using System.Collections.Generic;
using System.IO;
using FastReport;
using FastReport.Data;
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Reports.Properties;

namespace Lorlaren.Reports.ReportClass
{
    public sealed class EstoqueContagemRpt : ReportBase
    {
        public void DivergenciasNaContagem(List<EstoqueContagem> itens)
        {
            IsImpressaoTermica = true;

            Titulo = "Divergências na Contagem de Estoque";

            using (Report report = GetReport())
            {
                report.RegisterData(itens, "Itens");
                report.GetDataSource("Itens").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptDivergenciasContagemEstoque_A4.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptDivergenciasContagemEstoque_A4.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Resources.rptDivergenciasContagemEstoque_A4));
                }

                Executar(report);
            }
        }
    }
}
