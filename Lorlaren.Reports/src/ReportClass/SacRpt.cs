/*
 * Prints a single customer-service record on an A4 template from the reports folder or the
 * embedded resources.
 */
using FastReport;
using FastReport.Data;
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Reports.Properties;
using System.IO;

namespace Lorlaren.Reports.ReportClass
{
    public sealed class SacRpt : ReportBase
    {
        public void Imprimir(Sac sac)
        {
            // IsImpressaoTermica and Titulo are left as the instance holds them, so a fresh
            // instance previews on the A4 printer unless Acao or the designer setting says
            // otherwise.
            using (Report report = GetReport())
            {
                report.RegisterData(new[] { sac }, "Sac");
                report.GetDataSource("Sac").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptSac_A4.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptSac_A4.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Resources.rptSac_A4));
                }

                Executar(report);
            }
        }
    }
}
