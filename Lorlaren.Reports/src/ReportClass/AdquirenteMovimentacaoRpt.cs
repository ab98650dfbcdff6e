/*
 * Prints a list of acquirer movements on the thermal-print path. The list is registered as the
 * AdquirenteMovimentacao data source. The layout comes from the configured reports folder when
 * that file exists, and from the embedded resource otherwise. The report is then passed to
 * Executar.
 */
using System.Collections.Generic;
using System.IO;
using FastReport;
using FastReport.Utils;
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Core.Dal;
using Lorlaren.Reports.Properties;

namespace Lorlaren.Reports.ReportClass
{
    public sealed class AdquirenteMovimentacaoRpt : ReportBase
    {
        public void ImprimirMovimentacoes(List<AdquirenteMovimentacao> movimentacoes)
        {
            IsImpressaoTermica = true;
            using (var report = GetReport())
            {
                report.RegisterData(movimentacoes, "AdquirenteMovimentacao");
                report.GetDataSource("AdquirenteMovimentacao").Enabled = true;

                // A layout file placed in PathReports takes priority over the built-in resource,
                // so the layout can be changed without rebuilding.
                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptAdquirenteMovimentacao_A4.frx")))
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptAdquirenteMovimentacao_A4.frx"));
                else
                    report.Load(new MemoryStream(Resources.rptAdquirenteMovimentacao_A4));

                Executar(report);
            }
        }
    }
}
