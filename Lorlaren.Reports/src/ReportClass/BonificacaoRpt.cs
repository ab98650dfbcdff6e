/*
 * Prints either one bonus or a list of bonuses. Both methods register their data under the same
 * source name, Bonificacao. Each then loads its own layout from the reports folder when the file
 * exists, or from the embedded resource otherwise, and hands the report to Executar.
 */
using System.Collections.Generic;
using System.IO;
using FastReport;
using FastReport.Utils;
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Reports.Properties;

namespace Lorlaren.Reports.ReportClass
{
    public sealed class BonificacaoRpt : ReportBase
    {
        public void Imprimir(Bonificacao bonificacao)
        {
            // The title parameter is set before the report object is created. N0 formats the id
            // with group separators and no decimals.
            SetarParametro("Titulo", $"Bonificação {bonificacao.Id:N0}");

            using (var report = GetReport())
            {
                report.RegisterData(new[] { bonificacao }, "Bonificacao");
                report.GetDataSource("Bonificacao").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptBonificacao_A4.frx")))
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptBonificacao_A4.frx"));
                else
                    report.Load(new MemoryStream(Resources.rptBonificacao_A4));

                Executar(report);
            }
        }

        public void Listagem(List<Bonificacao> bonificacoes)
        {
            using (var report = GetReport())
            {
                // The list is registered without a count check, so an empty list reaches the
                // listing layout as a source with no rows.
                report.RegisterData(bonificacoes, "Bonificacao");
                report.GetDataSource("Bonificacao").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptBonificacaoListagem_A4.frx")))
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptBonificacaoListagem_A4.frx"));
                else
                    report.Load(new MemoryStream(Resources.rptBonificacaoListagem_A4));

                Executar(report);
            }
        }
    }
}
