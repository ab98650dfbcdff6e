/*
 * Holds a company's document model, series and current number, each behind a setter that returns
 * early on an unchanged value and otherwise raises a change notification. Both constructors assign
 * through these setters, so during construction a notification fires only for a value that differs
 * from the field's zero default. The copy constructor gives an independent object, since every
 * member is a number or enum.
 */
namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Numeração de NF-e
    /// </summary>
    public sealed class DfeNumeracao : ModelBase
    {
        #region Campos

        private int _idEmpresa;
        private DfeModelo _modelo;
        private int _serie;
        private long _numero;
        #endregion

        #region Propriedades

        public int IdEmpresa {
            get => _idEmpresa;
            set
            {
                if ( _idEmpresa == value ) return;
                _idEmpresa = value;
                Lorlaren_NotifyPropertyChanged( nameof( IdEmpresa ) );
            }
        }
        
        public DfeModelo Modelo {
            get => _modelo;
            set
            {
                if ( _modelo == value ) return;
                _modelo = value;
                Lorlaren_NotifyPropertyChanged( nameof( Modelo ) );
            }
        }
        
        public int Serie {
            get => _serie;
            set
            {
                if ( _serie == value ) return;
                _serie = value;
                Lorlaren_NotifyPropertyChanged( nameof( Serie ) );
            }
        }
        
        public long Numero {
            get => _numero;
            set
            {
                if ( _numero == value ) return;
                _numero = value;
                Lorlaren_NotifyPropertyChanged( nameof( Numero ) );
            }
        }
        #endregion
        
        #region Construtor

        /// <summary>
        /// Numero starts at 0, and nothing in this class increments it. Callers must assign each
        /// new number themselves.
        /// </summary>
        public DfeNumeracao() 
        {
            // Zero equals the field's default, so this assignment and Numero = 0 raise no
            // notification.
            IdEmpresa = 0;
            // This notifies only if NFe is not the enum's zero value.
            Modelo = DfeModelo.NFe;
            Serie = 1;
            Numero = 0;
        }
        
        /// <summary>
        /// Copy constructor. IdEmpresa, Serie and Numero are copied by value. A null argument
        /// throws NullReferenceException.
        /// </summary>
        public DfeNumeracao( DfeNumeracao numeracao ) 
        {
            IdEmpresa = numeracao.IdEmpresa;
            // Modelo is an enum, so it is copied by value like the other three.
            Modelo = numeracao.Modelo;
            Serie = numeracao.Serie;
            Numero = numeracao.Numero;
        }
        #endregion
    }
}
