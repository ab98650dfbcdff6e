/*
 * Prints either one purchase order or a list of them. Each method registers its data under the
 * CompraPedido source and loads its layout from the reports folder when present, or from the
 * embedded resource otherwise. It then hands the report to Executar.
 */
using System.Collections.Generic;
using System.IO;
using FastReport;
using FastReport.Utils;
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Reports.Properties;

namespace Lorlaren.Reports.ReportClass
{
    public sealed class CompraPedidoRpt : ReportBase
    {
        public void Imprimir(CompraPedido pedido)
        {
            // D3 pads the company id to three digits and N0 groups the order id. For example,
            // IdEmpresa 7 and Id 1234 give "Pedido de Compra 007/1,234" under en-US formatting.
            SetarParametro("Titulo", $"Pedido de Compra {pedido.IdEmpresa:D3}/{pedido.Id:N0}");

            using (var report = GetReport())
            {
                report.RegisterData(new[] { pedido }, "CompraPedido");
                report.GetDataSource("CompraPedido").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptCompraPedido_A4.frx")))
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptCompraPedido_A4.frx"));
                else
                    report.Load(new MemoryStream(Resources.rptCompraPedido_A4));

                Executar(report);
            }
        }

        public void Listagem(List<CompraPedido> pedidos)
        {
            using (var report = GetReport())
            {
                report.RegisterData(pedidos, "CompraPedido");
                report.GetDataSource("CompraPedido").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptCompraPedidoListagem_A4.frx")))
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptCompraPedidoListagem_A4.frx"));
                else
                    report.Load(new MemoryStream(Resources.rptCompraPedidoListagem_A4));

                Executar(report);
            }
        }
    }
}
