/*
 * Plain holder of a document string, a date defaulting to today and an amount tied to a
 * CompraPedido; its auto-properties raise no change notifications, and the constructor attaches a
 * fresh empty CompraPedido.
 */
using System;

namespace Lorlaren.Core.Model
{
    public sealed class CompraPedidoFatura
    {
        #region Properties

        public long Id { get; set; }

        public CompraPedido Pedido { get; set; }

        public string Documento { get; set; }

        public DateTime Vencimento { get; set; }

        public decimal Valor { get; set; }

        #endregion

        public CompraPedidoFatura()
        {
            Id = 0;
            Pedido = new CompraPedido();
            Documento = string.Empty;
            Vencimento = DateTime.Today;
            Valor = 0;
        }
    }
}
