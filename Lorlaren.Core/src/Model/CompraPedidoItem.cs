/*
 * Models one order line: quantity, unit conversion factor, two unit values, per-line discount and
 * charges, and links to a product, a sale item or occurrence, and the parent order. Stored fields
 * use setters that skip equal values and also announce the names of properties derived from them.
 * Read-only members compute the unit price, converted and pending quantities and the line total.
 * The Proxy members add rounding of quantity up to the product's MultiploVenda, a package count
 * and a client lookup. Two constructors build either a default line or a field-by-field copy.
 */
using System.Runtime.CompilerServices;

namespace Lorlaren.Core.Model
{
    public sealed class CompraPedidoItem : ModelBase
    {
        #region Properties

        private long _Id;
        public long Id
        {
            get => _Id;
            set
            {
                if (_Id == value)
                    return;

                _Id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

        private CompraPedido _Pedido;
        public CompraPedido Pedido
        {
            get => _Pedido;
            set
            {
                if (Equals(_Pedido, value))
                    return;

                _Pedido = value;
                Lorlaren_NotifyPropertyChanged(nameof(Pedido));
            }
        }

        private Produto _Produto;
        public Produto Produto
        {
            get => _Produto;
            set
            {
                if (Equals(_Produto, value))
                    return;

                _Produto = value;
                // EmbalagemProxy divides by the product's MultiploVenda, so a new product changes
                // it.
                Lorlaren_NotifyPropertyChanged(nameof(EmbalagemProxy));
                Lorlaren_NotifyPropertyChanged(nameof(Produto));
            }
        }

        private VendaItem _VendaItem;
        public VendaItem VendaItem
        {
            get => _VendaItem;
            set
            {
                if (Equals(_VendaItem, value))
                    return;

                _VendaItem = value;
                // ClienteProxy reads from VendaItem or Ocorrencia, so each of those setters
                // announces it.
                Lorlaren_NotifyPropertyChanged(nameof(ClienteProxy));
                Lorlaren_NotifyPropertyChanged(nameof(VendaItem));
            }
        }

        private Ocorrencia _Ocorrencia;
        public Ocorrencia Ocorrencia
        {
            get => _Ocorrencia;
            set
            {
                if (Equals(_Ocorrencia, value))
                    return;

                _Ocorrencia = value;
                Lorlaren_NotifyPropertyChanged(nameof(ClienteProxy));
                Lorlaren_NotifyPropertyChanged(nameof(Ocorrencia));
            }
        }

        private string _Observacao;
        public string Observacao
        {
            get => _Observacao;
            set
            {
                if (string.Equals(_Observacao, value, System.StringComparison.Ordinal))
                    return;

                _Observacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(Observacao));
            }
        }

        private UnidadeMedida _UnidadeMedida;
        public UnidadeMedida UnidadeMedida
        {
            get => _UnidadeMedida;
            set
            {
                if (Equals(_UnidadeMedida, value))
                    return;

                _UnidadeMedida = value;
                Lorlaren_NotifyPropertyChanged(nameof(UnidadeMedida));
            }
        }

        private decimal _ConversaoUnidade;
        public decimal ConversaoUnidade
        {
            get => _ConversaoUnidade;
            set
            {
                if (decimal.Equals(_ConversaoUnidade, value))
                    return;

                _ConversaoUnidade = value;
                // ConversaoUnidade feeds QuantidadeConvertida and, through it,
                // QuantidadePendenteAtendimento.
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeConvertida));
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadePendenteAtendimento));
                Lorlaren_NotifyPropertyChanged(nameof(ConversaoUnidade));
            }
        }

        private decimal _Quantidade;
        public decimal Quantidade
        {
            get => _Quantidade;
            set
            {
                if (decimal.Equals(_Quantidade, value))
                    return;

                _Quantidade = value;
                // Quantidade feeds the converted and pending quantities, the line Total,
                // QuantidadeProxy (which returns it) and EmbalagemProxy.
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeConvertida));
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadePendenteAtendimento));
                Lorlaren_NotifyPropertyChanged(nameof(Total));
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeProxy));
                Lorlaren_NotifyPropertyChanged(nameof(EmbalagemProxy));
                Lorlaren_NotifyPropertyChanged(nameof(Quantidade));
            }
        }

        private decimal _QuantidadeAtendido;
        public decimal QuantidadeAtendido
        {
            get => _QuantidadeAtendido;
            set
            {
                if (decimal.Equals(_QuantidadeAtendido, value))
                    return;

                _QuantidadeAtendido = value;
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadePendenteAtendimento));
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeAtendido));
            }
        }

        /// <summary>
        /// Stored on its own; nothing here sets it from QuantidadeAtendido or the pending quantity.
        /// </summary>
        private bool _IsAtendido;
        public bool IsAtendido
        {
            get => _IsAtendido;
            set
            {
                if (_IsAtendido == value)
                    return;

                _IsAtendido = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsAtendido));
            }
        }

        private decimal _ValorUnitario;
        public decimal ValorUnitario
        {
            get => _ValorUnitario;
            set
            {
                if (decimal.Equals(_ValorUnitario, value))
                    return;

                _ValorUnitario = value;
                Lorlaren_NotifyPropertyChanged(nameof(TotalUnitario));
                Lorlaren_NotifyPropertyChanged(nameof(Total));
                Lorlaren_NotifyPropertyChanged(nameof(ValorUnitario));
            }
        }

        private decimal _ValorUnitario2;
        public decimal ValorUnitario2
        {
            get => _ValorUnitario2;
            set
            {
                if (decimal.Equals(_ValorUnitario2, value))
                    return;

                _ValorUnitario2 = value;
                Lorlaren_NotifyPropertyChanged(nameof(TotalUnitario));
                Lorlaren_NotifyPropertyChanged(nameof(Total));
                Lorlaren_NotifyPropertyChanged(nameof(ValorUnitario2));
            }
        }

        /// <summary>
        /// Sum of both unit values: ValorUnitario 10 and ValorUnitario2 2 give 12.
        /// </summary>
        public decimal TotalUnitario => ValorUnitario + ValorUnitario2;

        /// <summary>
        /// Desconto, Adicionais, Frete, IcmsSt and Ipi each announce Total because each is a term
        /// of it.
        /// </summary>
        private decimal _Desconto;
        public decimal Desconto
        {
            get => _Desconto;
            set
            {
                if (decimal.Equals(_Desconto, value))
                    return;

                _Desconto = value;
                Lorlaren_NotifyPropertyChanged(nameof(Total));
                Lorlaren_NotifyPropertyChanged(nameof(Desconto));
            }
        }

        private decimal _Adicionais;
        public decimal Adicionais
        {
            get => _Adicionais;
            set
            {
                if (decimal.Equals(_Adicionais, value))
                    return;

                _Adicionais = value;
                Lorlaren_NotifyPropertyChanged(nameof(Total));
                Lorlaren_NotifyPropertyChanged(nameof(Adicionais));
            }
        }

        private decimal _Frete;
        public decimal Frete
        {
            get => _Frete;
            set
            {
                if (decimal.Equals(_Frete, value))
                    return;

                _Frete = value;
                Lorlaren_NotifyPropertyChanged(nameof(Total));
                Lorlaren_NotifyPropertyChanged(nameof(Frete));
            }
        }

        private decimal _IcmsSt;
        public decimal IcmsSt
        {
            get => _IcmsSt;
            set
            {
                if (decimal.Equals(_IcmsSt, value))
                    return;

                _IcmsSt = value;
                Lorlaren_NotifyPropertyChanged(nameof(Total));
                Lorlaren_NotifyPropertyChanged(nameof(IcmsSt));
            }
        }

        private decimal _Ipi;
        public decimal Ipi
        {
            get => _Ipi;
            set
            {
                if (decimal.Equals(_Ipi, value))
                    return;

                _Ipi = value;
                Lorlaren_NotifyPropertyChanged(nameof(Total));
                Lorlaren_NotifyPropertyChanged(nameof(Ipi));
            }
        }

        /// <summary>
        /// Quantity in the converted unit: 5 with ConversaoUnidade 12 gives 60.
        /// </summary>
        public decimal QuantidadeConvertida => Quantidade * ConversaoUnidade;

        /// <summary>
        /// 60 converted with 45 served leaves 15; if the served amount is larger, the result is
        /// negative.
        /// </summary>
        public decimal QuantidadePendenteAtendimento => QuantidadeConvertida - QuantidadeAtendido;

        /// <summary>
        /// Discount is subtracted and the other four terms added: Quantidade 3, TotalUnitario 12,
        /// Desconto 5, Frete 4 and the rest 0 give 36 - 5 + 4 = 35. The unconverted Quantidade is
        /// used here, not QuantidadeConvertida.
        /// </summary>
        public decimal Total => Quantidade * TotalUnitario - Desconto + Adicionais + Frete + IcmsSt + Ipi;


        public Pessoa ClienteProxy
        {
            get
            {
                // A null VendaItem makes the lifted comparison false, so control falls through; a
                // sale item with a positive Id takes precedence over the occurrence.
                if (VendaItem?.Id > 0)
                    return VendaItem?.Venda.Cliente;

                if (Ocorrencia?.Id > 0)
                    return Ocorrencia?.Pessoa;

                // Null when neither link has a positive Id.
                return default;
            }
        }

        public decimal QuantidadeProxy
        {
            // Reads Quantidade directly; rounding happens only in the setter.
            get => Quantidade;
            set
            {
                // Compared before rounding, so assigning 10 while Quantidade is 12 still proceeds:
                // rounding yields 12, Quantidade stays unchanged, and only QuantidadeProxy is
                // announced.
                if (decimal.Equals(QuantidadeProxy, value))
                    return;

                // Rounds up to the next multiple of Produto.MultiploVenda. With a multiple of 6,
                // 10 gives (long)(10 / 6) = 1, plus 1, times 6 = 12, while 12 is kept. A multiple
                // of 0 takes the value unchanged. The cast truncates toward zero, and Produto must
                // be non-null here.
                if (Produto.MultiploVenda != 0 && value % Produto.MultiploVenda != 0)
                    Quantidade = ((long)(value / Produto.MultiploVenda) + 1) * Produto.MultiploVenda;
                else
                    Quantidade = value;

                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeProxy));
            }
        }

        /// <summary>
        /// Package count: 12 with MultiploVenda 6 gives 2; a zero or negative multiple yields 0
        /// instead of dividing.
        /// </summary>
        public decimal EmbalagemProxy => Produto.MultiploVenda > 0 ? Quantidade / Produto.MultiploVenda : 0;

        /// <summary>
        /// Stored apart from Quantidade and QuantidadeAtendido; nothing here links it to them.
        /// </summary>
        private decimal _AtendendoProxy;
        public decimal AtendendoProxy
        {
            get => _AtendendoProxy;
            set
            {
                if (decimal.Equals(_AtendendoProxy, value))
                    return;

                _AtendendoProxy = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsAtendendoProxy));
                Lorlaren_NotifyPropertyChanged(nameof(AtendendoProxy));
            }
        }

        /// <summary>
        /// True only for a positive amount; 0 or a negative value reads false.
        /// </summary>
        public bool IsAtendendoProxy => AtendendoProxy > 0;

        #endregion

        /// <summary>
        /// Each assignment goes through its setter and notifies. Produto is created here so
        /// QuantidadeProxy and EmbalagemProxy can read MultiploVenda, and Pedido is a fresh
        /// CompraPedido whose Itens do not contain this line.
        /// </summary>
        public CompraPedidoItem()
        {
            Id = 0;
            Pedido = new CompraPedido();
            Produto = new Produto();
            VendaItem = default;
            Ocorrencia = default;
            Observacao = string.Empty;
            UnidadeMedida = new UnidadeMedida();
            // A factor of 1 keeps QuantidadeConvertida equal to Quantidade until a unit conversion
            // is set.
            ConversaoUnidade = 1;
            Quantidade = 0;
            QuantidadeAtendido = 0;
            IsAtendido = false;
            ValorUnitario = 0;
            ValorUnitario2 = 0;
            Desconto = 0;
            Adicionais = 0;
            Frete = 0;
            IcmsSt = 0;
            Ipi = 0;
        }

        /// <summary>
        /// Copies each stored field through the setters, and derived values recompute from them.
        /// AtendendoProxy is not copied, so the copy starts at 0 with IsAtendendoProxy false. The
        /// source must be non-null.
        /// </summary>
        public CompraPedidoItem(CompraPedidoItem item)
        {
            Id = item.Id;
            // The copy points to the same CompraPedido instance as the source, not a clone.
            Pedido = item.Pedido;
            Produto = item.Produto;
            VendaItem = item.VendaItem;
            Ocorrencia = item.Ocorrencia;
            Observacao = item.Observacao;
            UnidadeMedida = item.UnidadeMedida;
            ConversaoUnidade = item.ConversaoUnidade;
            Quantidade = item.Quantidade;
            QuantidadeAtendido = item.QuantidadeAtendido;
            IsAtendido = item.IsAtendido;
            ValorUnitario = item.ValorUnitario;
            ValorUnitario2 = item.ValorUnitario2;
            Desconto = item.Desconto;
            Adicionais = item.Adicionais;
            Frete = item.Frete;
            IcmsSt = item.IcmsSt;
            Ipi = item.Ipi;
        }
    }
}
