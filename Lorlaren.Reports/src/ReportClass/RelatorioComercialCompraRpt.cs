/*
 * Prints two reports over the same grouped purchase-note rows, differing only in the data source
 * name and the template, each loaded from the reports folder or from the embedded resources.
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
    public sealed class RelatorioComercialCompraRpt : ReportBase
    {
        public void Listagem(List<NotaTerceiroAgrupado> registros)
        {
            using (Report report = GetReport())
            {
                // The template must refer to the source NotaTerceiroAgrupado; neither method sets
                // Titulo, so the title already on the instance is passed on as it is.
                report.RegisterData(registros, "NotaTerceiroAgrupado");
                report.GetDataSource("NotaTerceiroAgrupado").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptNotaTerceiroAgrupado.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptNotaTerceiroAgrupado.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Resources.rptNotaTerceiroAgrupado));
                }

                Executar(report);
            }
        }

        public void ListagemMarca(List<NotaTerceiroAgrupado> registros)
        {
            using (Report report = GetReport())
            {
                // Same row type as Listagem but registered under the name ListagemMarca, so a
                // template reading it must use that name; the rows are not regrouped here.
                report.RegisterData(registros, "ListagemMarca");
                report.GetDataSource("ListagemMarca").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptListagemMarca.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptListagemMarca.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Resources.rptListagemMarca));
                }

                Executar(report);
            }
        }
    }
}
