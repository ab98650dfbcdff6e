/*
 * Prints a list of person credit balances. The balances are registered and enabled as the "Saldos"
 * source, and rptsaldocredito_A4 is loaded from the configured reports folder when present, or
 * from the embedded resource otherwise. Executar then runs the report.
 */
using System.Collections.Generic;
using System.IO;
using FastReport;
using FastReport.Data;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;

namespace Lorlaren.Reports.ReportClass
{
    public sealed class PessoaCreditoRpt : ReportBase
    {
        public void RelatorioSaldoCreditos(List<PessoaSaldo> saldos)
        {
            // This flag is set before GetReport is called, even though the layout loaded below is
            // rptsaldocredito_A4.
            IsImpressaoTermica = true;
            using (Report rel = GetReport())
            {
                rel.RegisterData(saldos, "Saldos");
                rel.GetDataSource("Saldos").Enabled = true;
                if (File.Exists(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptsaldocredito_A4.frx")))
                {
                    rel.Load(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptsaldocredito_A4.frx"));
                }
                else
                {
                    rel.Load(new MemoryStream(global::Lorlaren.Reports.Properties.Resources.rptsaldocredito_A4));
                }
                Executar(rel);
            }
        }
    }
}
