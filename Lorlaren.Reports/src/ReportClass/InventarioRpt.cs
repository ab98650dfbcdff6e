/*
 * Prints a list of inventories. The list is registered as "Inventarios", and rptInventario is
 * loaded from the configured folder when present, or from the embedded resource otherwise.
 * Executar then runs the report.
 */
using Lorlaren.Core.Model;
using System.Collections.Generic;
using System.IO;
using FastReport;
using FastReport.Data;

namespace Lorlaren.Reports.ReportClass
{
    public sealed class InventarioRpt : ReportBase
    {
        public void Imprimir(List<Inventario> inventarios)
        {
            using (Report rel = GetReport())
            {
                // Registration and enabling happen before the layout is loaded.
                rel.RegisterData(inventarios, "Inventarios");
                rel.GetDataSource("Inventarios").Enabled = true;
                if (File.Exists(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptInventario.frx")))
                {
                    rel.Load(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptInventario.frx"));
                }
                else
                {
                    rel.Load(new MemoryStream(Properties.Resources.rptInventario));
                }
                Executar(rel);
            }
        }
    }
}
