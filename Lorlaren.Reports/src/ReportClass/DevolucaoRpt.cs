/*
 * Prints returns: a single return, a list with an analytic switch, and two grouped summaries. Each
 * method registers its input under a fixed data source name and enables it. It then loads the
 * matching A4 template from PathReports when that file exists, or from the embedded resource
 * otherwise. Executar runs the report inside a using block that disposes it afterwards. Only
 * Listagem sets a template parameter.
 */
namespace Lorlaren.Reports.ReportClass
{
    using System.Collections.Generic;
    using System.IO;

    using FastReport;

    using Lorlaren.Business;
    using Lorlaren.Core.Dal;
    using Lorlaren.Core.Model;
    using Lorlaren.Reports.Properties;

    /// <summary>
    /// Classe que imprime a devolução.
    /// </summary>
    public sealed class DevolucaoRpt : ReportBase
    {
        #region Public Methods

        public void Imprimir(Devolucao devolucao)
        {
            using (Report relBase = this.GetReport())
            {
                relBase.RegisterData(new[] { devolucao }, "Devolucao");
                // The return was wrapped in a one-element array, so the Devolucao source has a
                // single row.
                relBase.GetDataSource("Devolucao").Enabled = true;

                // A template with this name in PathReports replaces the embedded rptdevolucao_A4
                // resource.
                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptdevolucao_A4.frx")))
                {
                    relBase.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptdevolucao_A4.frx"));
                }
                else
                {
                    relBase.Load(new MemoryStream(Resources.rptdevolucao_A4));
                }

                this.Executar(relBase);
            }
        }

        public void Listagem(List<Devolucao> devolucoes, bool analitico)
        {
            using (Report relBase = this.GetReport())
            {
                // One row per return. An empty list is not rejected, so the template still loads
                // and runs.
                relBase.RegisterData(devolucoes, "Devolucoes");
                relBase.GetDataSource("Devolucoes").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptDevolucaoListagem_A4.frx")))
                {
                    relBase.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptDevolucaoListagem_A4.frx"));
                }
                else
                {
                    relBase.Load(new MemoryStream(Resources.rptDevolucaoListagem_A4));
                }

                // Set after Load, so the flag lands on the template that will run. The template
                // decides what the bool changes in the output.
                relBase.SetParameterValue("Analitico", analitico);

                this.Executar(relBase);
            }
        }

        /// <summary>
        /// Registers the grouped rows under the RelatorioVendaAgrupada source name, which the
        /// grouped template must use.
        /// </summary>
        public void DevolucoesAgrupadas(List<RelatorioVendaAgrupada> listaAgrupada)
        {
            using (Report relBase = this.GetReport())
            {
                relBase.RegisterData(listaAgrupada, "RelatorioVendaAgrupada");
                relBase.GetDataSource("RelatorioVendaAgrupada").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptDevolucaoAgrupado_A4.frx")))
                {
                    relBase.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptDevolucaoAgrupado_A4.frx"));
                }
                else
                {
                    relBase.Load(new MemoryStream(Resources.rptDevolucaoAgrupado_A4));
                }

                this.Executar(relBase);
            }
        }

        /// <summary>
        /// Registers the same RelatorioVendaAgrupada source as DevolucoesAgrupadas. The only
        /// difference is the template file and resource it loads, rptDevolucaoAgrupado2_A4.
        /// </summary>
        public void DevolucoesAgrupadas2(List<RelatorioVendaAgrupada> listaAgrupada)
        {
            using (Report relBase = this.GetReport())
            {
                relBase.RegisterData(listaAgrupada, "RelatorioVendaAgrupada");
                relBase.GetDataSource("RelatorioVendaAgrupada").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptDevolucaoAgrupado2_A4.frx")))
                {
                    relBase.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptDevolucaoAgrupado2_A4.frx"));
                }
                else
                {
                    relBase.Load(new MemoryStream(Resources.rptDevolucaoAgrupado2_A4));
                }

                this.Executar(relBase);
            }
        }
        #endregion Public Methods
    }
}
