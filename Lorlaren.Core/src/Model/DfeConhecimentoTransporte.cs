/*
 * Links a Dfe to a ConhecimentoTransporte with two decimal amounts, Valor and Estimado. Each is
 * stored behind a setter that passes its name to Lorlaren_NotifyPropertyChanged only when the new
 * value differs. The class has no IsPreenchido, so no setter here announces one.
 */
using Lorlaren.Core.Model.Base;

namespace Lorlaren.Core.Model
{
    public sealed class DfeConhecimentoTransporte : ModelBase
    {
        private Dfe _dfe;

        private ConhecimentoTransporte _conhecimento;

        private decimal _valor;

        private decimal _estimado;

        public Dfe Dfe
        {
            get { return _dfe; }
            set
            {
                if (Equals(_dfe, value))
                    return;
                _dfe = value;
                Lorlaren_NotifyPropertyChanged(nameof(Dfe));
            }
        }

        public ConhecimentoTransporte Conhecimento
        {
            get { return _conhecimento; }
            set
            {
                // object.Equals uses ConhecimentoTransporte's own Equals if it overrides it, and
                // otherwise reference identity.
                if (Equals(_conhecimento, value))
                    return;
                _conhecimento = value;
                Lorlaren_NotifyPropertyChanged(nameof(Conhecimento));
            }
        }

        public decimal Valor
        {
            get { return _valor; }
            set
            {
                if (decimal.Equals(_valor, value))
                    return;
                _valor = value;
                Lorlaren_NotifyPropertyChanged(nameof(Valor));
            }
        }

        public decimal Estimado
        {
            get { return _estimado; }
            set
            {
                if (decimal.Equals(_estimado, value))
                    return;
                _estimado = value;
                Lorlaren_NotifyPropertyChanged(nameof(Estimado));
            }
        }

        /// <summary>
        /// All four values equal their field defaults, so each of these setters returns early
        /// without notifying.
        /// </summary>
        public DfeConhecimentoTransporte()
        {
            Dfe = null;
            Conhecimento = null;
            Valor = 0.0m;
            Estimado = 0.0m;
        }
    }
}
