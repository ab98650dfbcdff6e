/*
 * Prints a list of log entries with the RptLog layout. The layout is taken from the configured
 * reports folder when that file exists, or from the embedded resource otherwise, and then run
 * through Executar.
 */
using Lorlaren.Core.Model;
using System.Collections.Generic;
using System.IO;
using FastReport;
using FastReport.Data;

namespace Lorlaren.Reports.ReportClass
{
    public sealed class LogRpt : ReportBase
    {
        public void Imprimir(List<Log> logs)
        {
            using (Report rel = GetReport())
            {
                // The log list is registered under the name "Inventarios", so the RptLog layout
                // has to bind its bands to that source name.
                rel.RegisterData(logs, "Inventarios");
                rel.GetDataSource("Inventarios").Enabled = true;
                if (File.Exists(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "RptLog.frx")))
                {
                    rel.Load(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "RptLog.frx"));
                }
                else
                {
                    rel.Load(new MemoryStream(Properties.Resources.RptLog));
                }
                Executar(rel);
            }
        }
    }
}
