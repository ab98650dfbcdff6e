/*
 * Prints a list of stock movements. The list is registered and enabled as the
 * "EstoqueMovimentacao" source, and rptEstoqueMovimentacao_A4 is loaded from the configured
 * reports folder when that file exists, or from the embedded resource otherwise. Executar then
 * runs the report.
 */
using System.Collections.Generic;
using System.IO;
using FastReport;
using FastReport.Data;

namespace Lorlaren.Reports.ReportClass
{
    public class EstoqueMovimentacaoRpt : ReportBase
    {
        public void ImprimirMovimentacoes(List<Core.Model.EstoqueMovimentacao> movimentacoes)
        {
            // This flag is set before GetReport is called, and nothing in this method resets it
            // afterward.
            IsImpressaoTermica = true;
            using (Report rel = GetReport())
            {
                rel.RegisterData(movimentacoes, "EstoqueMovimentacao");
                rel.GetDataSource("EstoqueMovimentacao").Enabled = true;
                if (File.Exists(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptEstoqueMovimentacao_A4.frx")))
                {
                    rel.Load(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptEstoqueMovimentacao_A4.frx"));
                }
                else
                {
                    rel.Load(new MemoryStream(global::Lorlaren.Reports.Properties.Resources.rptEstoqueMovimentacao_A4));
                }
                Executar(rel);
            }
        }
    }
}
