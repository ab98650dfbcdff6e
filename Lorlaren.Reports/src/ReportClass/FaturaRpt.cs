/*
 * Prints invoice reports in four layouts: an A4 listing, a thermal listing, an A4 grouped summary,
 * and an A4 listing with cost centers. Each method registers the collection it receives, enables
 * it, and loads the matching layout from the configured reports folder when that file exists, or
 * from the embedded resource otherwise. It then runs the report through Executar. Only the thermal
 * method changes IsImpressaoTermica; the A4 methods leave it as it stands on the instance.
 */
using System.Collections.Generic;
using System.IO;
using FastReport;
using FastReport.Data;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Reports.ReportClass
{
    public sealed class FaturaRpt : ReportBase
    {
        /// <summary>
        /// The invoices are registered as "Faturas" and printed with rptFatura_ListagemA4. The
        /// comItens argument is not read in this method.
        /// </summary>
        public void ImprimirListagemA4(IEnumerable<Fatura> faturas, bool comItens = false)
        {
            using (Report rel = GetReport())
            {
                rel.RegisterData(faturas, "Faturas");
                rel.GetDataSource("Faturas").Enabled = true;
                if (File.Exists(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptFatura_ListagemA4.frx")))
                {
                    rel.Load(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptFatura_ListagemA4.frx"));
                }
                else
                {
                    rel.Load(new MemoryStream(global::Lorlaren.Reports.Properties.Resources.rptFatura_ListagemA4));
                }
                Executar(rel);
            }
        }

        /// <summary>
        /// Takes the same "Faturas" source as the A4 listing, but uses the thermal layout
        /// rptFatura_ListagemTermica.
        /// </summary>
        public void ImprimirListagemTermica(IEnumerable<Fatura> faturas)
        {
            // This flag is set before GetReport is called.
            IsImpressaoTermica = true;
            using (Report rel = GetReport())
            {
                rel.RegisterData(faturas, "Faturas");
                rel.GetDataSource("Faturas").Enabled = true;
                if (File.Exists(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptFatura_ListagemTermica.frx")))
                {
                    rel.Load(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptFatura_ListagemTermica.frx"));
                }
                else
                {
                    rel.Load(new MemoryStream(global::Lorlaren.Reports.Properties.Resources.rptFatura_ListagemTermica));
                }
                Executar(rel);
            }
        }

        /// <summary>
        /// Takes grouped totals, not individual invoices, and exposes them as the
        /// "FaturasAgrupadas" source for the rptFaturaAgrupada_ListagemA4 layout.
        /// </summary>
        public void ImprimirAgrupadoA4(IEnumerable<FinanceiroAgrupado> agrupados)
        {
            using (Report rel = GetReport())
            {
                rel.RegisterData(agrupados, "FaturasAgrupadas");
                rel.GetDataSource("FaturasAgrupadas").Enabled = true;
                if (File.Exists(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptFaturaAgrupada_ListagemA4.frx")))
                {
                    rel.Load(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptFaturaAgrupada_ListagemA4.frx"));
                }
                else
                {
                    rel.Load(new MemoryStream(global::Lorlaren.Reports.Properties.Resources.rptFaturaAgrupada_ListagemA4));
                }
                Executar(rel);
            }
        }

        /// <summary>
        /// Uses the "Faturas" source with the rptFatura_ListagemCentroCustoA4 layout, so the
        /// cost-center breakdown depends on what that layout reads from each invoice.
        /// </summary>
        public void ImprimirListagemComCentroCusto(IEnumerable<Fatura> faturas)
        {
            using (Report rel = GetReport())
            {
                rel.RegisterData(faturas, "Faturas");
                rel.GetDataSource("Faturas").Enabled = true;
                if (File.Exists(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptFatura_ListagemCentroCustoA4.frx")))
                {
                    rel.Load(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptFatura_ListagemCentroCustoA4.frx"));
                }
                else
                {
                    rel.Load(new MemoryStream(global::Lorlaren.Reports.Properties.Resources.rptFatura_ListagemCentroCustoA4));
                }
                Executar(rel);
            }
        }
    }
}
