/*
 * Models one line of a customer return tied to a sale line, with product, lot, deposit, type,
 * quantity and unit value. It uses the same pattern as the other models: values are stored only
 * when changed, and names are passed to Lorlaren_NotifyPropertyChanged. Total and the two type
 * flags are computed, and their names are passed by the setters they depend on. QuantidadeProxy is
 * an entry point for the quantity that rounds the entered value up to a multiple of the product's
 * MultiploVenda before storing it in Quantidade. One constructor builds an empty line, and the
 * other copies product, lot and price from a VendaItem.
 */
using Lorlaren.Tools;

namespace Lorlaren.Core.Model
{
    public sealed class DevolucaoItem : ModelBase
    {
        private long _Id;
        private Devolucao _Devolucao;
        private VendaItem _VendaItem;
        private Produto _Produto;
        private string _Lote;
        private Deposito _Deposito;
        private TipoDevolucaoItem _Tipo;
        private decimal _Quantidade;
        private decimal _ValorUnitario;

        public long Id
        {
            get
            {
                return _Id;
            }
            set
            {
                if (_Id == value) return;
                _Id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }
        public Devolucao Devolucao
        {
            get
            {
                return _Devolucao;
            }
            set
            {
                if (Equals(_Devolucao, value)) return;
                _Devolucao = value;
                Lorlaren_NotifyPropertyChanged(nameof(Devolucao));
            }
        }
        public VendaItem VendaItem
        {
            get
            {
                return _VendaItem;
            }
            set
            {
                if (Equals(_VendaItem, value)) return;
                _VendaItem = value;
                Lorlaren_NotifyPropertyChanged(nameof(VendaItem));
            }
        }
        public Produto Produto
        {
            get
            {
                return _Produto;
            }
            set
            {
                if (Equals(_Produto, value)) return;
                _Produto = value;
                Lorlaren_NotifyPropertyChanged(nameof(Produto));
            }
        }
        public string Lote
        {
            get
            {
                return _Lote;
            }
            set
            {
                if (_Lote == value) return;
                _Lote = value;
                Lorlaren_NotifyPropertyChanged(nameof(Lote));
            }
        }
        public Deposito Deposito
        {
            get
            {
                return _Deposito;
            }
            set
            {
                if (Equals(_Deposito, value)) return;
                _Deposito = value;
                Lorlaren_NotifyPropertyChanged(nameof(Deposito));
            }
        }
        public TipoDevolucaoItem Tipo
        {
            get
            {
                return _Tipo;
            }
            set
            {
                if (_Tipo == value) return;
                _Tipo = value;
                // IsCancelamento and IsDevolucao are both compared against Tipo, so a change of
                // Tipo can flip either, and both names are passed.
                Lorlaren_NotifyPropertyChanged(nameof(IsCancelamento));
                Lorlaren_NotifyPropertyChanged(nameof(IsDevolucao));
                Lorlaren_NotifyPropertyChanged(nameof(Tipo));
            }
        }
        public decimal Quantidade
        {
            get
            {
                return _Quantidade;
            }
            set
            {
                if (_Quantidade == value) return;
                _Quantidade = value;
                Lorlaren_NotifyPropertyChanged(nameof(Total));
                // QuantidadeProxy returns Quantidade directly, so its name is passed here as well.
                // This is how a value rounded through QuantidadeProxy reaches listeners.
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeProxy));
                Lorlaren_NotifyPropertyChanged(nameof(Quantidade));
            }
        }
        public decimal ValorUnitario
        {
            get
            {
                return _ValorUnitario;
            }
            set
            {
                if (_ValorUnitario == value) return;
                _ValorUnitario = value;
                Lorlaren_NotifyPropertyChanged(nameof(Total));
                Lorlaren_NotifyPropertyChanged(nameof(ValorUnitario));
            }
        }
        /// <summary>
        /// Propriedade de apresentação: Quantidade x ValorUnitario
        /// </summary>
        public decimal Total => Funcoes.Arredondar(Quantidade * ValorUnitario, 2);
        /// <summary>
        /// Esta devolução originou um cancelamento
        /// </summary>
        public bool IsCancelamento => Tipo == TipoDevolucaoItem.Cancelamento;
        /// <summary>
        /// Esta devolução originou uma devolucao
        /// </summary>
        public bool IsDevolucao => Tipo == TipoDevolucaoItem.Devolucao;
        /// <summary>
        /// Utilizado apenas para apresentação na interface com usuário. Força também o arredondamento de múltiplo de venda do produto
        /// </summary>
        public decimal QuantidadeProxy
        {
            get
            {
                return Quantidade;
            }
            set
            {
                // The getter returns Quantidade, so an entry equal to the stored quantity does
                // nothing.
                if (QuantidadeProxy == value) return;
                // A value that is not a multiple is rounded up to the next multiple. With
                // MultiploVenda 3, an entry of 7 gives 7 % 3 = 1, then (long)(7 / 3) = 2, plus 1 =
                // 3, times 3 = 9. For negative input the cast truncates toward zero, so -7 becomes
                // -3. Produto must not be null, and a MultiploVenda of 0 makes % throw
                // DivideByZeroException.
                if (value % Produto.MultiploVenda != 0)
                    Quantidade = ((long)(value / Produto.MultiploVenda) + 1) * Produto.MultiploVenda;
                else
                    Quantidade = value;
                // This name is passed even when Quantidade did not change. For example, entering 8
                // while Quantidade is already 9: the Quantidade setter returns early, and only
                // this call tells listeners to show 9 instead of the 8 that was entered.
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeProxy));
            }
        }

        public DevolucaoItem()
        {
            Id = 0;
            // New empty Devolucao, VendaItem and Produto instances keep those properties non-null.
            // Deposito is the only reference property that starts null.
            Devolucao = new Devolucao();
            VendaItem = new VendaItem();
            Produto = new Produto();
            Lote = string.Empty;
            Deposito = null;
            // The default type is Cancelamento, so IsCancelamento starts true and IsDevolucao
            // false.
            Tipo = TipoDevolucaoItem.Cancelamento;
            Quantidade = 0;
            ValorUnitario = 0;
        }

        /// <summary>
        /// Only VendaItem, Produto, Lote and ValorUnitario are set. Id and Quantidade stay 0, and
        /// Devolucao, Deposito and Tipo keep their field defaults (null, null and the enum's
        /// default value), not the values the parameterless constructor chooses. Produto refers to
        /// the same object as the sale line's product.
        /// </summary>
        public DevolucaoItem(VendaItem item)
        {
            VendaItem = item;
            Produto = item.Produto;
            Lote = item.Lote;
            // The unit value comes from the sale line's TotalUnitario. A null item throws
            // NullReferenceException earlier, at the read of item.Produto.
            ValorUnitario = item.TotalUnitario;
        }
    }
}
