using Lorlaren.Tools;

using System;

namespace Lorlaren.Core.Model {
    /// <summary>
    /// Links a product to one supplier, with the supplier's own code, its selling unit and the
    /// factors that relate that unit to the product's internal unit.
    /// </summary>
    [Serializable]
    /// <summary>
    /// Modelo de dados que representa a relação entre um produto e um fornecedor.
    /// </summary>
    public sealed class ProdutoFornecedor : ModelBase {
        private long id;
        /// <summary>
        /// Obtém/define o código do produto fornecedor.
        /// </summary>
        public long Id {
            get { return this.id; }

            set {
                if (this.id == value) return;
                this.id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

        private Produto produto;
        /// <summary>
        /// Obtém/define o produto comprado do fornecedor.
        /// </summary>
        public Produto Produto {
            get { return produto; }

            set {
                // Object.Equals counts two nulls as equal and otherwise uses the referenced type's
                // Equals, so replacing an object with another holding the same data may still
                // notify.
                if (Object.Equals(this.produto, value)) return;
                this.produto = value;
                Lorlaren_NotifyPropertyChanged(nameof(Produto));
            }
        }

        private Pessoa fornecedor;
        /// <summary>
        /// Obtém/define o fornecedor do produto.
        /// </summary>
        public Pessoa Fornecedor {
            get { return this.fornecedor; }

            set {
                if (Object.Equals(this.fornecedor, value)) return;
                this.fornecedor = value;
                Lorlaren_NotifyPropertyChanged(nameof(Fornecedor));
            }
        }

        private String codigoFornecedor;
        /// <summary>
        /// Obtém/define o código que o fornecedor dá para o produto.
        /// </summary>
        public String CodigoFornecedor {
            get { return this.codigoFornecedor; }

            set {
                // Ordinal, case-sensitive comparison: "ab12" and "AB12" are different codes here.
                if (String.Equals(this.codigoFornecedor, value, StringComparison.Ordinal)) return;
                this.codigoFornecedor = value;
                Lorlaren_NotifyPropertyChanged(nameof(CodigoFornecedor));
            }
        }

        private UnidadeMedida unidadeMedida;
        /// <summary>
        /// Obtém/define a unidade de medida que o fornecedor usa na venda.
        /// Pode ser diferente da unidade usada internamente pelo produto.
        /// </summary>
        public UnidadeMedida UnidadeMedida {
            get { return this.unidadeMedida; }

            set {
                if (Object.Equals(this.unidadeMedida, value)) return;
                this.unidadeMedida = value;
                Lorlaren_NotifyPropertyChanged(nameof(UnidadeMedida));
            }
        }

        private decimal multiploCompra;
        /// <summary>
        /// Obtém/define o múltiplo de uma unidade usada na venda.
        /// Por exemplo: Caso a UnidadeMedida seja o PCT, e o MultiploCompra = 12, significa que ao comprar/vender um PCT, o mesmo é equivalente a 12 das unidades usadas internamente pelo produto.
        /// </summary>
        public decimal MultiploCompra {
            get { return this.multiploCompra; }

            set {
                if (Decimal.Equals(this.multiploCompra, value)) return;
                this.multiploCompra = value;
                Lorlaren_NotifyPropertyChanged(nameof(MultiploCompra));
            }
        }

        private decimal conversaoUnidade;
        /// <summary>
        /// Obtém/define a conversão entra a unidade de medida do produto fornecedor, para a unidade de medida do produto no sistema.
        /// Por exemplo, caso a unidade de medida do produto na compra seja CX, e a unidade de medida dele no sistema seja UN, a ConversaoUnidade pode ser setada para o valor 12. Assim, ao fazer a compra de 3 caixas, por exemplo, o sistema entederá que trata-se de 36 unidades.
        /// </summary>
        public decimal ConversaoUnidade {
            get { return this.conversaoUnidade; }

            set {
                // The setter accepts any value, including zero or negative; no range is enforced
                // in this class.
                if (Decimal.Equals(this.conversaoUnidade, value)) return;
                this.conversaoUnidade = value;
                Lorlaren_NotifyPropertyChanged(nameof(ConversaoUnidade));
            }
        }

        /// <summary>
        /// Cria uma nova instância de ProdutoFornecedor.
        /// </summary>
        public ProdutoFornecedor() {
            // Produto, Fornecedor and UnidadeMedida start as empty non-null instances, so a new
            // link can be read through without null checks.
            this.Id = 0;
            this.Produto = new Produto();
            this.Fornecedor = new Pessoa();
            this.CodigoFornecedor = String.Empty;
            this.UnidadeMedida = new UnidadeMedida();
            // Both factors start at 1, so an unset link leaves quantities as they are: 5 of the
            // supplier's unit stay 5 internal units.
            this.MultiploCompra = Decimal.One;
            this.ConversaoUnidade = Decimal.One;
        }
    }
}
