using Lorlaren.Tools;

using System;

namespace Lorlaren.Core.Model {
    /// <summary>
    /// Pairs one pending-return quantity with its client and product.
    /// </summary>
    [Serializable]
    /// <summary>
    /// Modelo de dados que representa o cliente e o produto de um item de RideItemPendenteDevolucao para repassar dados para uso privado no DAO business.
    /// </summary>
    public sealed class DevolucaoPendenteItem : ModelBase {
        private Pessoa cliente;
        /// <summary>
        /// Obtém/define o cliente de um determinado RideItemPendenteDevolucao.
        /// </summary>
        public Pessoa Cliente {
            get { return this.cliente; }

            set {
                if (Object.Equals(this.cliente, value)) return;
                this.cliente = value;
                Lorlaren_NotifyPropertyChanged(nameof(Cliente));
            }
        }

        private Produto produto;
        /// <summary>
        /// Obtém/define o produto de um determinado RideItemPendenteDevolução.
        /// </summary>
        public Produto Produto {
            get { return this.produto; }

            set {
                if (Object.Equals(this.produto, value)) return;
                this.produto = value;
                Lorlaren_NotifyPropertyChanged(nameof(Produto));
            }
        }

        private decimal quantidade;
        /// <summary>
        /// Obtém/define a quantidade de um determinado RideItemPendenteDevolução.
        /// </summary>
        public decimal Quantidade {
            get { return this.quantidade; }

            set {
                if (Decimal.Equals(this.quantidade, value)) return;
                this.quantidade = value;
                Lorlaren_NotifyPropertyChanged(nameof(Quantidade));
            }
        }

        /// <summary>
        /// Cria uma instância de DevolucaoPendenteItem.
        /// </summary>
        public DevolucaoPendenteItem() {
            // Cliente and Produto start as empty non-null instances, so readers need no null check
            // on a new item. Only Quantidade starts equal to its field default and raises nothing.
            this.Cliente = new Pessoa();
            this.Produto = new Produto();
            this.Quantidade = Decimal.Zero;
        }
    }
}
