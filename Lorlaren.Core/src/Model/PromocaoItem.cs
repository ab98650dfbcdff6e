using Lorlaren.Tools;

using System;

namespace Lorlaren.Core.Model {
    /// <summary>
    /// Unlike the other models, this class is not sealed.
    /// </summary>
    [Serializable]
    /// <summary>
    /// Modelo de dados que representa um produto com valor/preço diferenciado.
    /// </summary>
    public class PromocaoItem : ModelBase {
        private Promocao promocao;
        /// <summary>
        /// Obtém/define a promoção à qual o ítem pertence.
        /// </summary>
        public Promocao Promocao {
            get { return promocao; }

            set {
                // Setting Promocao here does not add the item to that promotion's Itens; both
                // sides are kept separately.
                if (Object.Equals(this.promocao, value)) return;
                this.promocao = value;
                Lorlaren_NotifyPropertyChanged(nameof(Promocao));
            }
        }

        private Produto produto;
        /// <summary>
        /// Obtém/define o produto que têm promoção.
        /// </summary>
        public Produto Produto {
            get { return produto; }

            set {
                if (Object.Equals(this.produto, value)) return;
                this.produto = value;
                Lorlaren_NotifyPropertyChanged(nameof(Produto));
            }
        }

        private decimal valor;
        /// <summary>
        /// Obtém/define o valor unitário diferenciado do produto na promoção.
        /// </summary>
        public decimal Valor {
            get { return this.valor; }

            set {
                if (Decimal.Equals(this.valor, value)) return;
                this.valor = value;
                Lorlaren_NotifyPropertyChanged(nameof(Valor));
            }
        }

        private bool somenteComEstoque;
        /// <summary>
        /// Quando verdadeiro, a promoção somente é permitida caso a empresa tenha estoque do produto.
        /// </summary>
        public bool SomenteComEstoque {
            get { return somenteComEstoque; }

            set {
                if (this.somenteComEstoque == value) return;
                this.somenteComEstoque = value;
                Lorlaren_NotifyPropertyChanged(nameof(SomenteComEstoque));
            }
        }

        /// <summary>
        /// Cria uma nova instância de PromocaoItem.
        /// </summary>
        public PromocaoItem() {
            // Each new item builds its own placeholder Promocao, which in turn builds an empty
            // Itens list and dates for today. Items share no promotion until Promocao is assigned.
            this.Promocao = new Promocao();
            this.Produto = new Produto();
            this.Valor = Decimal.Zero;
            this.SomenteComEstoque = false;
        }
    }
}
