/*
 * Groups the payment data of a fiscal document: the owning Dfe, a list of payment details and the
 * change amount. IsPreenchido tells whether any of that payment data is present. Setters notify
 * through ModelBase only on a real change, and the two that feed IsPreenchido announce it as well.
 */
using System.Collections.Generic;
using System.Linq;
using Lorlaren.Tools;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Documento Fiscal Eletrônico - Pagamento 
    /// </summary>
    public sealed class DfePagamento : ModelBase, IObjetoPreenchido
    {
        #region Campos

        private Dfe _dfe;
        private List<DfePagamentoDetalhe> _detalhes;
        private decimal _troco;
        #endregion

        #region Propriedades

        /// <summary>
        /// Nota fiscal na qual esse pagamento pertence
        /// </summary>
        public Dfe Dfe {
            get => _dfe;
            set
            {
                if ( Equals( _dfe, value ) ) return;
                _dfe = value;
                Lorlaren_NotifyPropertyChanged( nameof( Dfe ) );
            }
        }

        /// <summary>
        /// Detalhes de cada pagamento
        /// </summary>
        public List<DfePagamentoDetalhe> Detalhes {
            get => _detalhes;
            set
            {
                if ( Equals( _detalhes, value ) ) return;
                _detalhes = value;
                // IsPreenchido reads Detalhes, so its notification is raised before the list's
                // own.
                Lorlaren_NotifyPropertyChanged( nameof( IsPreenchido ) );
                Lorlaren_NotifyPropertyChanged( nameof( Detalhes ) );
            }
        }

        /// <summary>
        /// Troco
        /// </summary>
        public decimal Troco {
            get => _troco;
            set
            {
                if ( _troco == value ) return;
                _troco = value;
                Lorlaren_NotifyPropertyChanged( nameof( IsPreenchido ) );
                Lorlaren_NotifyPropertyChanged( nameof( Troco ) );
            }
        }

        /// <summary>
        /// True when Detalhes has at least one entry or Troco is above zero; a negative Troco
        /// counts as empty. It relies on Detalhes not being null, which is how the constructor
        /// leaves it. Adding items to the list raises no IsPreenchido notification.
        /// </summary>
        public bool IsPreenchido => Detalhes.Any() || Troco > 0;
        #endregion
        
        #region Construtor

        public DfePagamento()
        {
            Dfe = default;
            Detalhes = new List<DfePagamentoDetalhe>();
            Troco = 0.0M;
        }
        #endregion
    } 
}
