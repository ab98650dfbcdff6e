/*
 * Prints a list of occurrences. It sets a fixed title, registers the list as the "Ocorrencia"
 * source, loads rptocorrencia_A4 from the configured folder or from the embedded resource, and
 * runs the report through Executar.
 */
using System.Collections.Generic;
using System.IO;
using FastReport;
using FastReport.Data;
using Lorlaren.Core.Model;

namespace Lorlaren.Reports.ReportClass
{
    public sealed class OcorrenciaRpt : ReportBase
    {
        public void Imprimir(List<Ocorrencia> ocorrencias)
        {
            // The title is set before GetReport is called, and it replaces any title already set
            // on this instance.
            Titulo = "Listagem de Ocorrências";
            using (Report rel = GetReport())
            {
                rel.RegisterData(ocorrencias, "Ocorrencia");
                rel.GetDataSource("Ocorrencia").Enabled = true;
                if (File.Exists(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptocorrencia_A4.frx")))
                {
                    rel.Load(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptocorrencia_A4.frx"));
                }
                else
                {
                    rel.Load(new MemoryStream(global::Lorlaren.Reports.Properties.Resources.rptocorrencia_A4));
                }
                Executar(rel);
            }
        }
    }
}
