using Lorlaren.Tools;

using System;

namespace Lorlaren.Core.Model {
    /// <summary>
    /// One record per average-cost recalculation of a product: stock and cost before, the incoming
    /// quantity and its unit cost, and stock and cost after.
    /// </summary>
    [Serializable]
    /// <summary>
    /// Modelo interno utilizado por produtos que tiveram o custo recalculado por estoque médio.
    /// </summary>
    public sealed class ProdutoCustoMedio : ModelBase {
        private long id;
        /// <summary>
        /// Obtém/define o código do custo médio.
        /// </summary>
        public long Id {
            get { return this.id; }

            set {
                // Each setter returns early on an equal value, so assigning the current value
                // raises no change notification.
                if (this.id == value) return;
                this.id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

        private Produto produto;
        /// <summary>
        /// Obtém/define o produto que teve o estoque médio atualizado.
        /// </summary>
        public Produto Produto {
            get { return produto; }
            set {
                // Object.Equals treats two nulls as equal and otherwise defers to Produto's own
                // Equals. With plain reference equality, another instance holding the same data
                // still counts as a change.
                if (Object.Equals(this.produto, value)) return;
                this.produto = value;
                Lorlaren_NotifyPropertyChanged(nameof(Produto));
            }
        }

        private DateTimeOffset dataHora;
        /// <summary>
        /// Obtém/define a data e hora em que foi atualizado o estoque médio.
        /// </summary>
        public DateTimeOffset DataHora {
            get { return this.dataHora; }

            set {
                // DateTimeOffset equality compares the UTC instant, so the same moment under a
                // different offset is treated as unchanged and the new offset is not stored.
                if (DateTimeOffset.Equals(this.dataHora, value)) return;
                this.dataHora = value;
                Lorlaren_NotifyPropertyChanged(nameof(DataHora));
            }
        }

        private decimal estoqueAnterior;
        /// <summary>
        /// Obtém/define o estoque do produto antes da entrada que gerou o recálculo feito.
        /// </summary>
        public decimal EstoqueAnterior {
            get { return this.estoqueAnterior; }

            set {
                // Decimal equality ignores scale: 1.0 and 1.00 are equal, so the stored scale
                // stays as first assigned.
                if (Decimal.Equals(this.estoqueAnterior, value)) return;
                this.estoqueAnterior = value;
                Lorlaren_NotifyPropertyChanged(nameof(EstoqueAnterior));
            }
        }

        private decimal custoAnterior;
        /// <summary>
        /// Custo do produto antes do recálculo do estoque médio.
        /// </summary>
        public decimal CustoAnterior {
            get { return this.custoAnterior; }

            set {
                if (Decimal.Equals(this.custoAnterior, value)) return;
                this.custoAnterior = value;
                Lorlaren_NotifyPropertyChanged(nameof(CustoAnterior));
            }
        }

        private decimal quantidadeEntrada;
        /// <summary>
        /// Obtém/define a quantidade recebida que atualizou o estoque médio.
        /// </summary>
        public decimal QuantidadeEntrada {
            get { return this.quantidadeEntrada; }

            set {
                if (Decimal.Equals(this.quantidadeEntrada, value)) return;
                this.quantidadeEntrada = value;
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeEntrada));
            }
        }

        private decimal custoEntrada;
        /// <summary>
        /// Obtém/define o custo unitário calculado para a entrada.
        /// </summary>
        public decimal CustoEntrada {
            get { return this.custoEntrada; }

            set {
                if (Decimal.Equals(this.custoEntrada, value)) return;
                this.custoEntrada = value;
                Lorlaren_NotifyPropertyChanged(nameof(CustoEntrada));
            }
        }

        private decimal estoqueFinal;
        /// <summary>
        /// Obtém/define o estoque do produto logo após a atualização do estoque médio.
        /// </summary>
        public decimal EstoqueFinal {
            get { return this.estoqueFinal; }

            set {
                if (Decimal.Equals(this.estoqueFinal, value)) return;
                this.estoqueFinal = value;
                Lorlaren_NotifyPropertyChanged(nameof(EstoqueFinal));
            }
        }

        private decimal custoFinal;
        /// <summary>
        /// Custo do produto depois da atualização do estoque médio.
        /// </summary>
        public decimal CustoFinal {
            get { return this.custoFinal; }

            set {
                if (Decimal.Equals(this.custoFinal, value)) return;
                this.custoFinal = value;
                Lorlaren_NotifyPropertyChanged(nameof(CustoFinal));
            }
        }

        private string descricao;
        /// <summary>
        /// Obtém/define descrição, normalmente da forma INCLUSÃO NA NF 123.
        /// </summary>
        public string Descricao {
            get { return this.descricao; }

            set {
                // Ordinal comparison is case-sensitive, and null differs from an empty string.
                if (String.Equals(this.descricao, value, StringComparison.Ordinal)) return;
                this.descricao = value;
                Lorlaren_NotifyPropertyChanged(nameof(Descricao));
            }
        }

        /// <summary>
        /// Cria uma nova instância de ProdutoCustoMedio.
        /// </summary>
        public ProdutoCustoMedio() {
            // Only DataHora and Descricao differ from the field defaults, so constructing an
            // instance raises exactly those two notifications; the other assignments are no-ops.
            this.Id = default;
            this.Produto = null;
            // DateTime.Now converts to a DateTimeOffset carrying the machine's local offset.
            this.DataHora = DateTime.Now;
            this.EstoqueAnterior = Decimal.Zero;
            this.CustoAnterior = Decimal.Zero;
            this.QuantidadeEntrada = Decimal.Zero;
            this.CustoEntrada = Decimal.Zero;
            this.EstoqueFinal = Decimal.Zero;
            this.CustoFinal = Decimal.Zero;
            this.Descricao = String.Empty;
        }
    }
}
