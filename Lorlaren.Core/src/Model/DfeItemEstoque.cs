/*
 * Represents one stock placement for a received document item: a Deposito, Lote and Quantidade
 * tied to a DfeItem, plus an Id. Quantities entered through QuantidadeProxy are rounded up to the
 * product's MultiploVenda before being stored in Quantidade. A copy constructor builds a second
 * entry from an existing one. Each setter ignores equal values and otherwise notifies by name.
 */
namespace Lorlaren.Core.Model
{
    public sealed class DfeItemEstoque : ModelBase
    {
        private DfeItem dfeItem;
        private long id;
        private Deposito deposito;
        private string lote;
        private decimal quantidade;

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

        public long Id
        {
            get => id;
            set
            {
                if (id == value)
                {
                    return;
                }

                id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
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

        public decimal Quantidade
        {
            get => quantidade;
            set
            {
                if (decimal.Equals(quantidade, value))
                {
                    return;
                }

                quantidade = value;
                // QuantidadeProxy mirrors this field, so its listeners are notified too.
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeProxy));
                Lorlaren_NotifyPropertyChanged(nameof(Quantidade));
            }
        }

        public decimal QuantidadeProxy
        {
            get => Quantidade;
            set
            {
                if (decimal.Equals(QuantidadeProxy, value))
                {
                    return;
                }

                // Rounds up to the next multiple. With MultiploVenda 0.5, a value of 1.2 leaves
                // 0.2, Truncate(2.4) is 2, and 3 * 0.5 stores 1.5. Needs DfeItem.Produto set
                // first, and a zero multiple throws DivideByZeroException.
                if ((value % DfeItem.Produto.MultiploVenda) != decimal.Zero)
                {
                    Quantidade = (decimal.Truncate(value / DfeItem.Produto.MultiploVenda) + 1) * DfeItem.Produto.MultiploVenda;
                }
                else
                {
                    Quantidade = value;
                }
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeProxy));
            }
        }

        /// <summary>
        /// The item may be null here, but QuantidadeProxy then cannot be set without a
        /// NullReferenceException.
        /// </summary>
        public DfeItemEstoque(DfeItem item = null)
        {
            DfeItem = item;
            Id = 0;
            // A new Deposito is created rather than left null. The Id and Quantidade assignments
            // are no-ops on a fresh object.
            Deposito = new Deposito();
            Lote = string.Empty;
            Quantidade = 0;
        }

        /// <summary>
        /// Copies field by field. DfeItem and Deposito are the same object references as in
        /// estoque, so changes made inside them show through both entries. A null estoque throws.
        /// </summary>
        public DfeItemEstoque(DfeItemEstoque estoque)
        {
            DfeItem = estoque.DfeItem;
            Id = estoque.Id;
            Deposito = estoque.Deposito;
            Lote = estoque.Lote;
            Quantidade = estoque.Quantidade;
        }
    }
}
