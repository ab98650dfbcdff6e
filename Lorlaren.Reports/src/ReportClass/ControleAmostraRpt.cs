/*
 * Prints sample-control listings from a list of products in three layouts, and every method
 * follows the same steps. It takes a report from the base class, exposes the list as the
 * "Amostras" data source, loads a layout and hands the report to Executar. A layout file in the
 * configured reports folder is used ahead of the copy compiled into the assembly, so a layout can
 * be replaced on disk without rebuilding. The three methods differ only in the layout name they
 * load.
 */
using Lorlaren.Core.Model;
using System.Collections.Generic;
using System.IO;
using FastReport;
using FastReport.Data;

namespace Lorlaren.Reports.ReportClass
{
    public sealed class ControleAmostraRpt : ReportBase
    {
        public void Imprimir(List<Produto> amostras)
        {
            using (Report rel = GetReport())
            {
                // The list is passed as given, with no sorting or filtering, so any grouping or
                // ordering must come from the layout.
                rel.RegisterData(amostras, "Amostras");
                // Data sources registered in FastReport start disabled, so this step is what lets
                // the layout's bands read the list.
                rel.GetDataSource("Amostras").Enabled = true;
                // The configured folder is combined with the layout name. If that file exists it
                // is loaded, and otherwise the resource bytes compiled into the assembly are read
                // through a memory stream.
                if (File.Exists(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptControleAmostra_A4.frx")))
                {
                    rel.Load(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptControleAmostra_A4.frx"));
                }
                else
                {
                    rel.Load(new MemoryStream(Properties.Resources.rptControleAmostra_A4));
                }
                // Executar runs inside the using block, so the report is disposed as soon as it
                // returns or throws.
                Executar(rel);
            }
        }

        /// <summary>
        /// Follows the same steps as Imprimir but with the rptControleAmostraManual_A4 layout.
        /// </summary>
        public void ImprimirModeloManual(List<Produto> amostras)
        {
            using (Report rel = GetReport())
            {
                rel.RegisterData(amostras, "Amostras");
                rel.GetDataSource("Amostras").Enabled = true;
                if (File.Exists(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptControleAmostraManual_A4.frx")))
                {
                    rel.Load(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptControleAmostraManual_A4.frx"));
                }
                else
                {
                    rel.Load(new MemoryStream(Properties.Resources.rptControleAmostraManual_A4));
                }
                Executar(rel);
            }
        }
        /// <summary>
        /// Follows the same steps with the rptControleAmostraManualAgrupado_A4 layout.
        /// </summary>
        public void ImprimirModeloManualAgrupado(List<Produto> amostras)
        {
            using (Report rel = GetReport())
            {
                rel.RegisterData(amostras, "Amostras");
                rel.GetDataSource("Amostras").Enabled = true;
                if (File.Exists(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptControleAmostraManualAgrupado_A4.frx")))
                {
                    rel.Load(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptControleAmostraManualAgrupado_A4.frx"));
                }
                else
                {
                    rel.Load(new MemoryStream(Properties.Resources.rptControleAmostraManualAgrupado_A4));
                }
                Executar(rel);
            }
        }
    }
}
