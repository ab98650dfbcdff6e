/*
 * Prints one promotion on an A4 template, with a parameter telling the layout whether to show the
 * promotion description instead of the name.
 */
using FastReport;
using FastReport.Data;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports.Properties;
using System.IO;

namespace Lorlaren.Reports.ReportClass
{
    public sealed class PromocaoRpt : ReportBase
    {
        public void Imprimir(Promocao promocao, bool trocaNomePorDescricaoPromocao = false)
        {
            // Forces the non-thermal path in Executar, so the A4 printer is used and, with Acao
            // unset, a preview is shown.
            IsImpressaoTermica = false;

            using (Report report = GetReport())
            {
                report.RegisterData(new[] { promocao }, "Promocao");

                // The flag reaches the report as the text SIM or NÃO; it is only queued here and
                // applied in Executar after the template is loaded.
                SetarParametro("MudaDescricao", trocaNomePorDescricaoPromocao ? "SIM" : "NÃO");

                report.GetDataSource("Promocao").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptPromocao_A4.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptPromocao_A4.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Resources.rptPromocao_A4));
                }

                Executar(report);
            }
        }
    }
}
