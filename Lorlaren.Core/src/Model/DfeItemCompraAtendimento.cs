/*
 * Records how a received document item fulfils a purchase order line: which DfeItem and
 * CompraPedidoItem are matched, the quantity delivered, and the Deposito and Lote it goes to. A
 * quantity entered through QuantidadeAtendimentoProxy is rounded up to the product's
 * MultiploVenda. IsAtendimentoParcial compares the quantity with the pending balance of a
 * VendaItem, which comes from an explicit override or, failing that, from the order line. Setters
 * of these inputs therefore also notify the derived names.
 */
namespace Lorlaren.Core.Model
{
    public sealed class DfeItemCompraAtendimento : ModelBase
    {
        private DfeItem dfeItem;
        private CompraPedidoItem pedidoCompraItem;
        private decimal quantidadeAtendimento;
        private Deposito deposito;
        private string lote;
        private VendaItem vendaItemProxy;

        public DfeItem DfeItem
        {
            get => dfeItem;
            set
            {
                if (object.Equals(dfeItem, value))
                {
                    return;
                }

                dfeItem = value;
                Lorlaren_NotifyPropertyChanged(nameof(Dfe));
                Lorlaren_NotifyPropertyChanged(nameof(DfeItem));
            }
        }

        public Dfe Dfe
        {
            get => DfeItem?.Dfe;
        }

        public CompraPedidoItem PedidoCompraItem
        {
            get => pedidoCompraItem;
            set
            {
                if (object.Equals(pedidoCompraItem, value))
                {
                    return;
                }

                pedidoCompraItem = value;
                // The order line feeds the VendaItemProxy fallback, so both derived values may
                // change with it.
                Lorlaren_NotifyPropertyChanged(nameof(VendaItemProxy));
                Lorlaren_NotifyPropertyChanged(nameof(IsAtendimentoParcial));
                Lorlaren_NotifyPropertyChanged(nameof(PedidoCompraItem));
            }
        }

        public decimal QuantidadeAtendimento
        {
            get => quantidadeAtendimento;
            set
            {
                if (decimal.Equals(quantidadeAtendimento, value))
                {
                    return;
                }

                quantidadeAtendimento = value;
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeAtendimentoProxy));
                Lorlaren_NotifyPropertyChanged(nameof(IsAtendimentoParcial));
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeAtendimento));
            }
        }

        public Deposito Deposito
        {
            get => deposito;
            set
            {
                if (object.Equals(deposito, value))
                {
                    return;
                }

                deposito = value;
                Lorlaren_NotifyPropertyChanged(nameof(Deposito));
            }
        }

        public string Lote
        {
            get => lote;
            set
            {
                if (string.Equals(lote, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                lote = value;
                Lorlaren_NotifyPropertyChanged(nameof(Lote));
            }
        }

        public decimal QuantidadeAtendimentoProxy
        {
            get => QuantidadeAtendimento;
            set
            {
                if (decimal.Equals(QuantidadeAtendimentoProxy, value))
                {
                    return;
                }

                // Rounds up to the next multiple. With MultiploVenda 6, a value of 10 leaves
                // remainder 4, Truncate(10 / 6) is 1, and (1 + 1) * 6 gives 12; a value of 12 is
                // kept. DfeItem and its Produto must be set first, and a zero MultiploVenda throws
                // DivideByZeroException.
                if ((value % DfeItem.Produto.MultiploVenda) != decimal.Zero)
                {
                    QuantidadeAtendimento = (decimal.Truncate(value / DfeItem.Produto.MultiploVenda) + 1) * DfeItem.Produto.MultiploVenda;
                }
                else
                {
                    QuantidadeAtendimento = value;
                }
                // Raised even when the rounded result equals the stored quantity, because the
                // check above compares the unrounded input.
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeAtendimentoProxy));
            }
        }

        /// <summary>
        /// Backing slot for an explicitly chosen VendaItem. Null means VendaItemProxy falls back to
        /// the order line's item.
        /// </summary>
        public VendaItem _VendaItemProxy
        {
            get => vendaItemProxy;
            set
            {
                if (object.Equals(vendaItemProxy, value))
                {
                    return;
                }

                vendaItemProxy = value;
                Lorlaren_NotifyPropertyChanged(nameof(VendaItemProxy));
                Lorlaren_NotifyPropertyChanged(nameof(IsAtendimentoParcial));
                Lorlaren_NotifyPropertyChanged(nameof(_VendaItemProxy));
            }
        }

        public VendaItem VendaItemProxy
        {
            get
            {
                return _VendaItemProxy ?? PedidoCompraItem?.VendaItem;
            }
            set
            {
                // Compares with the effective value. Assigning the fallback item stores nothing,
                // and assigning null while the order line has a VendaItem leaves the getter still
                // returning that item.
                if (object.Equals(VendaItemProxy, value))
                {
                    return;
                }

                _VendaItemProxy = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsAtendimentoParcial));
                Lorlaren_NotifyPropertyChanged(nameof(VendaItemProxy));
            }
        }

        public bool IsAtendimentoParcial
        {
            // With SaldoEntregaPendente 10 and quantity 6 this is true. With no VendaItem the
            // bound is 0, so it is false for any non-negative quantity.
            get => QuantidadeAtendimento < (VendaItemProxy?.SaldoEntregaPendente ?? 0);
        }

        public DfeItemCompraAtendimento()
        {
            // Only the Lote assignment changes state here. The other fields already hold null or
            // zero, so their setters return early without notifying.
            DfeItem = null;
            PedidoCompraItem = null;
            VendaItemProxy = null;
            QuantidadeAtendimento = decimal.Zero;
            Deposito = null;
            Lote = string.Empty;
        }
    }
}
