using Lorlaren.Tools;

using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Model {
    [Serializable]
    /// <summary>
    /// Modelo de dados que representa uma promoção/preço diferenciado que pode ser aplicado em produtos.
    /// </summary>
    public sealed class Promocao : ModelBase {
        private int id;
        /// <summary>
        /// Obtém/define o código da promoção.
        /// </summary>
        public int Id {
            get { return this.id; }

            set {
                if (this.id == value) return;
                this.id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

        private String nome;
        /// <summary>
        /// Obtém/define o nome ou identificação da promoção.
        /// </summary>
        public String Nome {
            get { return this.nome; }

            set {
                if (String.Equals(this.nome, value, StringComparison.Ordinal)) return;
                this.nome = value;
                Lorlaren_NotifyPropertyChanged(nameof(Nome));
            }
        }

        private DateTime inicio;
        /// <summary>
        /// Obtém/define a data de início da validade da promoção.
        /// Observação: utiliza IsValida.
        /// </summary>
        public DateTime Inicio {
            get { return this.inicio; }

            set {
                if (DateTime.Equals(this.inicio, value)) return;
                this.inicio = value;
                // IsValida is computed from Inicio and Fim, so its notification is raised along
                // with theirs.
                Lorlaren_NotifyPropertyChanged(nameof(IsValida));
                Lorlaren_NotifyPropertyChanged(nameof(Inicio));
            }
        }

        private DateTime fim;
        /// <summary>
        /// Obtém/define a data de fim da validade da promoção.
        /// Observação: utiliza IsValida.
        /// </summary>
        public DateTime Fim {
            get { return this.fim; }

            set {
                if (DateTime.Equals(this.fim, value)) return;
                this.fim = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsValida));
                Lorlaren_NotifyPropertyChanged(nameof(Fim));
            }
        }

        /// <summary>
        /// Obtém/se se a promoção é válida.
        /// Observação: utiliza os dados internos de validade.
        /// </summary>
        public bool IsValida {
            // Compares dates only, with both ends inclusive: Inicio on day 1 and Fim on day 10 is
            // valid through all of day 10. It is read against DateTime.Today each time, so it
            // flips at midnight without a notification, and Fim before Inicio is never valid.
            get { return this.Inicio.Date <= DateTime.Today.Date && this.Fim.Date >= DateTime.Today.Date; }
        }

        private List<PromocaoItem> itens;
        /// <summary>
        /// Obtém/define os itens que estão em promoção.
        /// </summary>
        public List<PromocaoItem> Itens {
            get { return itens; }

            set {
                // The list is compared by reference; adding or removing items in the current list
                // raises no notification.
                if (Object.Equals(this.itens, value)) return;
                this.itens = value;
                Lorlaren_NotifyPropertyChanged(nameof(Itens));
            }
        }

        /// <summary>
        /// Cria uma nova instância de Promoção.
        /// </summary>
        public Promocao() {
            this.Id = 0;
            this.Nome = String.Empty;
            // A new promotion covers only today and is valid at once.
            this.Inicio = DateTime.Today;
            this.Fim = DateTime.Today;
            this.Itens = new List<PromocaoItem>();
        }
    }
}
