/*
 * Holds one CFOP table row keyed by its int Numero, with a name, a description and whether it
 * moves stock. Setters skip equal values and otherwise call Lorlaren_NotifyPropertyChanged.
 */
using System;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Not sealed, so it can be subclassed.
    /// </summary>
    public class TabelaCfop : ModelBase
    {
        #region Properties

        /// <summary>
        /// ID CFOP
        /// </summary>
        public int Numero { get => _numero; set { if (_numero == value) return; _numero = value; Lorlaren_NotifyPropertyChanged(nameof(Numero)); } }

        /// <summary>
        /// Nome/Titulo do CFOP
        /// </summary>
        public string Nome { get => _nome; set { if (string.Equals(_nome, value, StringComparison.Ordinal)) return; _nome = value; Lorlaren_NotifyPropertyChanged(nameof(Nome)); } }

        /// <summary>
        /// Descrição do CFOP
        /// </summary>
        public string Descricao { get => _descricao; set { if (string.Equals(Descricao, value, StringComparison.Ordinal)) return; _descricao = value; Lorlaren_NotifyPropertyChanged(nameof(Descricao)); } }

        /// <summary>
        /// Movimenta Estoque?
        /// </summary>
        public bool IsMovimentaEstoque { get => _isMovimentaEstoque; set { if (_isMovimentaEstoque == value) return; _isMovimentaEstoque = value; Lorlaren_NotifyPropertyChanged(nameof(IsMovimentaEstoque)); } }

        #endregion

        #region Initializers

        public TabelaCfop()
        {
            // Numero 0 and IsMovimentaEstoque false match the field defaults and raise nothing;
            // Nome and Descricao go from null to empty and notify.
            Numero = 0;
            Nome = string.Empty;
            Descricao = string.Empty;
            IsMovimentaEstoque = false;
        }

        #endregion

        #region Fields

        /// <summary>
        /// The CFOP number itself is the key; there is no separate Id.
        /// </summary>
        private int _numero;
        private string _nome;
        private string _descricao;
        private bool _isMovimentaEstoque;

        #endregion
    }
}
