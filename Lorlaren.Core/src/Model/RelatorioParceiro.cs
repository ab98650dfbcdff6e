using Lorlaren.Tools;

using System;

namespace Lorlaren.Core.Model {
    [Serializable]
    /// <summary>
    /// Representa um registro com dados obtidos de parceiros.
    /// </summary>
    public sealed class RelatorioParceiro : ModelBase {
        /// <summary>
        /// One row per partner with its last sale: the sale's code, the company it was made in,
        /// when, and its final value.
        /// </summary>
        private long idParceiro;
        /// <summary>
        /// Obtém/define o código do parceiro.
        /// </summary>
        public long IdParceiro {
            get { return this.idParceiro; }

            set {
                if (this.idParceiro == value) return;
                this.idParceiro = value;
                Lorlaren_NotifyPropertyChanged(nameof(IdParceiro));
            }
        }

        private String nomeParceiro;
        /// <summary>
        /// Obtém/define o nome do parceiro.
        /// </summary>
        public String NomeParceiro {
            get { return this.nomeParceiro; }

            set {
                if (String.Equals(this.nomeParceiro, value, StringComparison.Ordinal)) return;
                this.nomeParceiro = value;
                Lorlaren_NotifyPropertyChanged(nameof(NomeParceiro));
            }
        }

        private long idUltimaVenda;
        /// <summary>
        /// Obtém/define o código da última venda do parceiro.
        /// </summary>
        public long IdUltimaVenda {
            get { return this.idUltimaVenda; }

            set {
                if (this.idUltimaVenda == value) return;
                this.idUltimaVenda = value;
                Lorlaren_NotifyPropertyChanged(nameof(IdUltimaVenda));
            }
        }

        /// <summary>
        /// The company code is int while the sale code is long, as IdEmpresa is int in
        /// RomaneioEntrega.
        /// </summary>
        private int idEmpresaUltimaVenda;
        /// <summary>
        /// Obtém/define o código da empresa da última venda do parceiro.
        /// </summary>
        public int IdEmpresaUltimaVenda {
            get { return this.idEmpresaUltimaVenda; }

            set {
                if (this.idEmpresaUltimaVenda == value) return;
                this.idEmpresaUltimaVenda = value;
                Lorlaren_NotifyPropertyChanged(nameof(IdEmpresaUltimaVenda));
            }
        }

        private DateTimeOffset dataUltimaVenda;
        /// <summary>
        /// Obtém/define a data da última venda para o parceiro.
        /// </summary>
        public DateTimeOffset DataUltimaVenda {
            get { return this.dataUltimaVenda; }

            set {
                // DateTimeOffset equality compares the UTC instant, so the same moment with
                // another offset is treated as unchanged and that offset is not stored.
                if (DateTimeOffset.Equals(this.dataUltimaVenda, value)) return;
                this.dataUltimaVenda = value;
                Lorlaren_NotifyPropertyChanged(nameof(DataUltimaVenda));
            }
        }

        private decimal valorUltimaVenda;
        /// <summary>
        /// Obtém/define o valor final da última venda para o cliente/parceiro.
        /// </summary>
        public decimal ValorUltimaVenda {
            get { return this.valorUltimaVenda; }

            set {
                // Decimal equality ignores scale, so 10.0 replacing 10.00 keeps the old scale and
                // raises nothing.
                if (Decimal.Equals(this.valorUltimaVenda, value)) return;
                this.valorUltimaVenda = value;
                Lorlaren_NotifyPropertyChanged(nameof(ValorUltimaVenda));
            }
        }

        /// <summary>
        /// Cria uma nova instância de RelatorioParceiro.
        /// </summary>
        public RelatorioParceiro() {
            // Only NomeParceiro and DataUltimaVenda differ from the field defaults, so
            // construction raises those two notifications.
            this.IdParceiro = 0;
            this.NomeParceiro = String.Empty;
            this.IdUltimaVenda = 0;
            this.IdEmpresaUltimaVenda = 0;
            // Defaults to the moment of creation with the local offset, not to
            // DateTimeOffset.MinValue.
            this.DataUltimaVenda = DateTimeOffset.Now;
            this.ValorUltimaVenda = Decimal.Zero;
        }
    }
}
