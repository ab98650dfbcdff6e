/*
 * Prints a single stock transfer. The transfer's Id is placed into the "Titulo" parameter, and the
 * transfer is wrapped in a one-item list so it can be registered as the "EstoqueTransferencia"
 * source. The layout is then loaded and run the same way as in the other report classes.
 */
using System.Collections.Generic;
using System.IO;
using FastReport;
using FastReport.Data;
using Lorlaren.Core.Model;

namespace Lorlaren.Reports.ReportClass
{
    public sealed class EstoqueTransferenciaRpt : ReportBase
    {
        public void Imprimir(EstoqueTransferencia transferencia)
        {
            // The N0 format adds group separators and no decimals under the current culture; for
            // example, Id 12345 prints as "12.345" under pt-BR. This is set before GetReport is
            // called.
            SetarParametro("Titulo", $"Transferência de Estoque {transferencia.Id:N0}");

            // RegisterData takes a collection, so the one transfer becomes a source with exactly
            // one row.
            List<EstoqueTransferencia> lista = new List<EstoqueTransferencia>()
            {
                transferencia
            };
            using (Report rel = GetReport())
            {
                rel.RegisterData(lista, "EstoqueTransferencia");
                rel.GetDataSource("EstoqueTransferencia").Enabled = true;
                if (File.Exists(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptEstoqueTransferencia_A4.frx")))
                {
                    rel.Load(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptEstoqueTransferencia_A4.frx"));
                }
                else
                {
                    rel.Load(new MemoryStream(global::Lorlaren.Reports.Properties.Resources.rptEstoqueTransferencia_A4));
                }
                Executar(rel);
            }
        }
    }
}
