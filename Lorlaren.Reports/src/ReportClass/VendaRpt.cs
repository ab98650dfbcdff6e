/*
 * Prints sale-related reports by binding business objects to named data sources of a report
 * template and handing the prepared report to the inherited Executar. Every method follows the
 * same sequence: take a fresh report from GetReport inside a using block, register and enable each
 * data source under the name the template uses, load the template, and run it. Templates are first
 * looked up as .frx files in the locally configured reports folder, so a file placed there
 * replaces the layout embedded in the assembly resources. Single objects are wrapped in
 * one-element arrays so they register as one-row sources, while listings pass their lists
 * unchanged.
 */
using Lorlaren.Business;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using System.Collections.Generic;
using System.IO;

namespace Lorlaren.Reports.ReportClass
{
    /// <summary>
    /// Holds no state of its own. The only state it touches is the inherited IsImpressaoTermica
    /// flag: the single-sale prints and the stock listing set it before building the report, and
    /// the other listings do not set it.
    /// </summary>
    public sealed class VendaRpt : ReportBase
    {
        /// <summary>
        /// Prints the full-page sale document from the rptvenda_A4 template, with the given sale as
        /// the only row of the Venda source.
        /// </summary>
        public void Imprimir(Venda venda)
        {
            // The flag is set before GetReport is called, so it is already in place when GetReport
            // and Executar run.
            IsImpressaoTermica = false;
            using (var report = GetReport())
            {
                // RegisterData takes a collection, so the one sale goes in as a single-element
                // array. The name Venda is how the template refers to this source.
                report.RegisterData(new[] { venda }, "Venda");
                // Enabled is switched on right after registration so the template can use the
                // source. Every method here repeats this step for each name it registers.
                report.GetDataSource("Venda").Enabled = true;

                // Carrega os relatorios
                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptvenda_A4.frx")))
                {
                    // A template in the configured reports folder takes precedence over the
                    // built-in one. The same full path is built twice, once for the check and once
                    // for the load. If PathReports is null, Path.Combine throws before anything is
                    // loaded.
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptvenda_A4.frx"));
                }
                else
                {
                    // This is the fallback when no file is found: the layout compiled into the
                    // assembly resources is read through an in-memory stream.
                    report.Load(new MemoryStream(Properties.Resources.rptvenda_A4));
                }
                // Executar runs the prepared report. The using block disposes the report as soon
                // as Executar returns, so nothing may keep the instance beyond that call.
                Executar(report);

            }
        }


        /// <summary>
        /// The sale printed for a delivery run: the run goes in as its own one-row source beside
        /// the sale.
        /// </summary>
        public void Imprimir(Venda venda, RomaneioEntrega romaneio)
        {
            IsImpressaoTermica = false;
            using (var report = GetReport())
            {
                report.RegisterData(new[] { venda }, "Venda");
                report.GetDataSource("Venda").Enabled = true;
                report.RegisterData(new[] { romaneio }, "RomaneioEntrega");
                report.GetDataSource("RomaneioEntrega").Enabled = true;

                // This overload uses the same template file and the same fallback as the sale-only
                // overload, so both calls share one layout.
                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptvenda_A4.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptvenda_A4.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Properties.Resources.rptvenda_A4));
                }
                Executar(report);
            }
        }

        /// <summary>
        /// Prints the sale with the rptvenda_tag layout. Here the thermal flag is set to true,
        /// unlike the full-page sale print.
        /// </summary>
        public void ImprimirTag(Venda venda)
        {
            IsImpressaoTermica = true;
            using (var report = GetReport())
            {
                report.RegisterData(new[] { venda }, "Venda");
                report.GetDataSource("Venda").Enabled = true;

                // Carrega os relatorios
                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptvenda_tag.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptvenda_tag.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Properties.Resources.rptvenda_tag));
                }
                Executar(report);

            }
        }

        /// <summary>
        /// Follows the same flow as ImprimirTag, also with the thermal flag on, but loads
        /// rptvenda_retirada.
        /// </summary>
        public void ImprimirRetirada(Venda venda)
        {
            IsImpressaoTermica = true;
            using (var report = GetReport())
            {
                report.RegisterData(new[] { venda }, "Venda");
                report.GetDataSource("Venda").Enabled = true;

                // Carrega os relatorios
                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptvenda_retirada.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptvenda_retirada.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Properties.Resources.rptvenda_retirada));

                }

                Executar(report);

            }
        }

        /// <summary>
        /// Lists sales and returns together from two separate sources, Vendas and Devolucoes, and
        /// passes the analitico choice to the template as the Analitico parameter. It does not set
        /// IsImpressaoTermica.
        /// </summary>
        public void Listagem(List<Venda> vendas, List<Devolucao> devolucoes, bool analitico)
        {
            using (var report = GetReport())
            {
                report.RegisterData(vendas, "Vendas");
                report.GetDataSource("Vendas").Enabled = true;

                // Both lists are registered whole. An empty list produces a source with no rows
                // rather than being skipped.
                report.RegisterData(devolucoes, "Devolucoes");
                report.GetDataSource("Devolucoes").Enabled = true;

                // Carrega os relatorios
                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptVendaListagem_A4.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptVendaListagem_A4.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Properties.Resources.rptVendaListagem_A4));
                }

                // The parameter is set after Load, once the template that uses Analitico is in
                // place, and before Executar runs the report.
                report.SetParameterValue("Analitico", analitico);

                Executar(report);

            }
        }

        /// <summary>
        /// Uses the same two sources as Listagem but loads rptVendaListagem2_A4 and passes no
        /// Analitico parameter.
        /// </summary>
        public void Listagem2(List<Venda> vendas, List<Devolucao> devolucoes)
        {
            using (var report = GetReport())
            {
                report.RegisterData(vendas, "Vendas");
                report.GetDataSource("Vendas").Enabled = true;

                report.RegisterData(devolucoes, "Devolucoes");
                report.GetDataSource("Devolucoes").Enabled = true;

                // Carrega os relatorios
                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptVendaListagem2_A4.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptVendaListagem2_A4.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Properties.Resources.rptVendaListagem2_A4));
                }

                Executar(report);

            }
        }

        /// <summary>
        /// The rows arrive already grouped by the caller. This method does no grouping itself and
        /// only binds the list under RelatorioVendaAgrupada.
        /// </summary>
        public void VendasAgrupadas(List<RelatorioVendaAgrupada> listaAgrupada)
        {
            using (var report = GetReport())
            {
                report.RegisterData(listaAgrupada, "RelatorioVendaAgrupada");
                report.GetDataSource("RelatorioVendaAgrupada").Enabled = true;

                // Carrega os relatorios
                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptVendaAgrupado_A4.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptVendaAgrupado_A4.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Properties.Resources.rptVendaAgrupado_A4));
                }
                Executar(report);

            }
        }

        /// <summary>
        /// Binds the same source name and row type as VendasAgrupadas, so either template can take
        /// the same list. Only the template file differs.
        /// </summary>
        public void VendasAgrupadas2(List<RelatorioVendaAgrupada> listaAgrupada)
        {
            using (var report = GetReport())
            {
                report.RegisterData(listaAgrupada, "RelatorioVendaAgrupada");
                report.GetDataSource("RelatorioVendaAgrupada").Enabled = true;

                // Carrega os relatorios
                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptVendaAgrupado2_A4.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptVendaAgrupado2_A4.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Properties.Resources.rptVendaAgrupado2_A4));
                }
                Executar(report);

            }
        }

        /// <summary>
        /// Binds the caller's list under VendaAnaliseDoisPeriodos and prints it with
        /// rptVendaAnalise_A4. No rows are computed here.
        /// </summary>
        public void VendasAnalise(List<VendaAnaliseDoisPeriodos> lista)
        {
            using (var report = GetReport())
            {
                report.RegisterData(lista, "VendaAnaliseDoisPeriodos");
                report.GetDataSource("VendaAnaliseDoisPeriodos").Enabled = true;

                // Carrega os relatorios
                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptVendaAnalise_A4.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptVendaAnalise_A4.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Properties.Resources.rptVendaAnalise_A4));
                }
                Executar(report);

            }
        }

        public void VendasFormaCobranca(List<VendaFormaCobranca> vendas)
        {
            using (var report = GetReport())
            {
                // The source is named Vendas, as in Listagem, but its rows here are
                // VendaFormaCobranca objects. The two templates that read a source by that name
                // therefore see different row types.
                report.RegisterData(vendas, "Vendas");
                report.GetDataSource("Vendas").Enabled = true;

                // Carrega os relatorios
                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptVendaFormaCobranca_A4.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptVendaFormaCobranca_A4.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Properties.Resources.rptVendaFormaCobranca_A4));
                }

                Executar(report);

            }
        }

        public void ListagemParceirosXDias(List<RelatorioParceiro> parceiros)
        {
            using (var report = GetReport())
            {
                // The source name ParceirosVenda differs from the element type RelatorioParceiro.
                // The template finds the data by the registered name, not by the type.
                report.RegisterData(parceiros, "ParceirosVenda");
                report.GetDataSource("ParceirosVenda").Enabled = true;

                // Carrega os relatorios
                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptVenda_ParceirosXDias.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptVenda_ParceirosXDias.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Properties.Resources.rptVenda_ParceirosXDias));
                }
                Executar(report);

            }
        }

        /// <summary>
        /// Prints the ItemEstoqueAbaixoMinimo rows under the source name Itens. Unlike the other
        /// listings in this class, it sets the thermal flag to false first.
        /// </summary>
        public void ListagemEstatisticaEstoqueProdutosXMeses(List<ItemEstoqueAbaixoMinimo> lista)
        {
            IsImpressaoTermica = false;
            using (var report = GetReport())
            {
                report.RegisterData(lista, "Itens");
                report.GetDataSource("Itens").Enabled = true;

                // Carrega os relatorios
                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptEstatisticaEstoqueProdutosXMeses_A4.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptEstatisticaEstoqueProdutosXMeses_A4.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Properties.Resources.rptEstatisticaEstoqueProdutosXMeses_A4));
                }
                Executar(report);

            }
        }
    }
}
