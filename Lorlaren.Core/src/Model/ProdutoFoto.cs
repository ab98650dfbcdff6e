using Lorlaren.Tools;

using System;

namespace Lorlaren.Core.Model {
    [Serializable]
    /// <summary>
    /// Modelo de dados que representa a foto de um produto.
    /// </summary>
    public sealed class ProdutoFoto : ModelBase {
        private long id;
        /// <summary>
        /// Obtém/define o código da foto do produto.
        /// </summary>
        public long Id {
            get { return this.id; }

            set {
                if (this.id == value) return;
                this.id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

        private long idProduto;
        /// <summary>
        /// Obtém/define o código do produto.
        /// </summary>
        public long ProdutoId {
            get { return this.idProduto; }

            set {
                if (this.idProduto == value) return;
                this.idProduto = value;
                Lorlaren_NotifyPropertyChanged(nameof(ProdutoId));
            }
        }

        private Byte[] foto;
        /// <summary>
        /// Obtém/define a foto do produto.
        /// </summary>
        public Byte[] Foto {
            get { return foto; }

            set {
                // Byte arrays compare by reference. A new array with identical bytes still
                // notifies, and changing bytes inside the current array notifies nothing.
                if (Object.Equals(this.foto, value)) return;
                this.foto = value;
                Lorlaren_NotifyPropertyChanged(nameof(Foto));
            }
        }

        /// <summary>
        /// Nothing here keeps IsCapa unique among the photos of one ProdutoId.
        /// </summary>
        private bool isCapa;
        /// <summary>
        /// Obtém/define se a foto é a imagem do produto.
        /// </summary>
        public bool IsCapa {
            get { return isCapa; }

            set {
                if (this.isCapa == value) return;
                this.isCapa = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsCapa));
            }
        }

        /// <summary>
        /// Cria uma nova instância.
        /// </summary>
        public ProdutoFoto() {
            // Every value equals its field default, so construction raises no notification.
            this.Id = 0;
            this.ProdutoId = 0;
            this.Foto = null;
            this.IsCapa = false;
        }
    }
}
