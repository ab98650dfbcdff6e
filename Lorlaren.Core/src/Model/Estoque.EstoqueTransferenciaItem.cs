/*
 * Holds one line of a stock transfer: product, lote, quantity and unit value, plus a reference
 * back to its transfer. Total is derived from quantity and unit value, which is why both setters
 * also notify Total. A copy constructor duplicates a line.
 */
using System;
using System.Data.Common;
using Npgsql;
using Lorlaren.Tools;
using Newtonsoft.Json;

namespace Lorlaren.Core.Model
{
    public sealed class EstoqueTransferenciaItem : ModelBase
    {
        private long _Id;
        private EstoqueTransferencia _Transferencia;
        private Produto _Produto;
        private string _Lote;
        private decimal _Quantidade;
        private decimal _ValorUnitario;

        #region Propriedades
        public long Id
        {
            get { return _Id; }
            set
            {
                if (_Id == value) return;
                _Id = value;
                Lorlaren_NotifyPropertyChanged("Id");
            }
        }
        public EstoqueTransferencia Transferencia
        {
            get { return _Transferencia; }
            set
            {
                if (Equals(_Transferencia, value)) return;
                _Transferencia = value;
                Lorlaren_NotifyPropertyChanged("Transferencia");
            }
        }

        public Produto Produto
        {
            get { return _Produto; }
            set
            {
                if (Equals(_Produto, value)) return;
                _Produto = value;
                Lorlaren_NotifyPropertyChanged("Produto");
            }
        }
        public string Lote
        {
            get { return _Lote; }
            set
            {
                if (string.Equals(_Lote, value, StringComparison.Ordinal)) return;
                _Lote = value;
                Lorlaren_NotifyPropertyChanged("Lote");
            }
        }
        public decimal Quantidade
        {
            get { return _Quantidade; }
            set
            {
                if (decimal.Equals(_Quantidade, value)) return;
                _Quantidade = value;
                // Total has no field of its own. It is recomputed from Quantidade and
                // ValorUnitario, so both setters announce it.
                Lorlaren_NotifyPropertyChanged("Total");
                Lorlaren_NotifyPropertyChanged("Quantidade");
            }
        }
        public decimal ValorUnitario
        {
            get { return _ValorUnitario; }
            set
            {
                if (decimal.Equals(_ValorUnitario, value)) return;
                _ValorUnitario = value;
                Lorlaren_NotifyPropertyChanged("Total");
                Lorlaren_NotifyPropertyChanged("ValorUnitario");
            }
        }
        public decimal Total
        {
            // Passes the product and 2 to Funcoes.Arredondar. Example: 3 × 4.335 gives 13.005
            // before that call. EstoqueTransferencia.Total sums these results.
            get { return Funcoes.Arredondar(Quantidade * ValorUnitario, 2); }
        }

        public EstoqueTransferenciaItem()
        {
            Id = 0;
            Transferencia = null;
            Produto = null;
            Lote = string.Empty;
            Quantidade = 0;
            ValorUnitario = 0;
        }
        /// <summary>
        /// A null item throws on the first read. The new line shares the same Transferencia
        /// reference but gets its own Produto built through Produto's copy constructor. The
        /// remaining values are plain value or string copies.
        /// </summary>
        public EstoqueTransferenciaItem(EstoqueTransferenciaItem item)
        {
            Id = item.Id;
            Transferencia = item.Transferencia;
            Produto = new Produto(item.Produto);
            Lote = item.Lote;
            Quantidade = item.Quantidade;
            ValorUnitario = item.ValorUnitario;
        }
        #endregion
    }
}
