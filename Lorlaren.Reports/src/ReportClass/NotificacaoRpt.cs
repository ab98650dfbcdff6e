/*
 * Prints a list of notifications. The list is registered and enabled as the "Notificacoes" source,
 * and rptNotificacaoCentral is loaded from the reports folder or from the embedded resource before
 * Executar runs it.
 */
using Lorlaren.Core.Model;
using System.Collections.Generic;
using System.IO;
using FastReport;
using FastReport.Data;

namespace Lorlaren.Reports.ReportClass
{
    public sealed class NotificacaoRpt : ReportBase
    {
        public void Imprimir(List<Notificacao> notificacoes)
        {
            using (Report rel = GetReport())
            {
                // The source name has to match the name the rptNotificacaoCentral layout reads
                // from.
                rel.RegisterData(notificacoes, "Notificacoes");
                rel.GetDataSource("Notificacoes").Enabled = true;
                if (File.Exists(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptNotificacaoCentral.frx")))
                {
                    rel.Load(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptNotificacaoCentral.frx"));
                }
                else
                {
                    rel.Load(new MemoryStream(Properties.Resources.rptNotificacaoCentral));
                }
                Executar(rel);
            }
        }
    }
}
