using System;
using PropertyChanged;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Informações relativas à marca do produto.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class Marca : ModelBase
    {
        #region Constructors

        /// <summary>
        /// Cria uma nova instância da classe <see cref="Marca"/>.
        /// </summary>
        public Marca()
        {
            // Nome starts empty rather than null, so bindings and string operations on a new brand
            // see a non-null name.
            Id = 0;
            Nome = String.Empty;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Chave fonte para classe <see cref="Marca"/>.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Represente nome referente a marca.
        /// </summary>
        public string Nome { get; set; }

        #endregion Properties
    }
}
