/*
 * Holds the identifying fields of a referenced document: Uf, AnoMes, Cnpj and Modelo as text, and
 * Serie and Numero as optional integers, with no Dfe back reference. Each setter compares against
 * the stored value, and on a change passes IsPreenchido and then its own name to
 * Lorlaren_NotifyPropertyChanged. IsPreenchido is true once any one of the six fields holds data.
 * The copy constructor reproduces another instance through the same setters.
 */
#region

using Lorlaren.Core.Model.Base;
using Lorlaren.Tools;

#endregion

namespace Lorlaren.Core.Model
{
    public sealed class DfeDoctoReferenciadoNotaFiscal : ModelBase, IObjetoPreenchido
    {
        private string _uf;

        private string _anoMes;

        private string _cnpj;

        private string _modelo;

        private int? _serie;

        private int? _numero;

        public string Uf
        {
            get { return _uf; }
            set
            {
                // Static string.Equals is ordinal and treats null and string.Empty as different,
                // so replacing null with an empty string notifies.
                if (string.Equals(_uf, value))
                    return;
                _uf = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(Uf));
            }
        }

        public string AnoMes
        {
            get { return _anoMes; }
            set
            {
                if (string.Equals(_anoMes, value))
                    return;
                _anoMes = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(AnoMes));
            }
        }

        public string Cnpj
        {
            get { return _cnpj; }
            set
            {
                if (string.Equals(_cnpj, value))
                    return;
                _cnpj = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(Cnpj));
            }
        }

        public string Modelo
        {
            get { return _modelo; }
            set
            {
                if (string.Equals(_modelo, value))
                    return;
                _modelo = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(Modelo));
            }
        }

        public int? Serie
        {
            get { return _serie; }
            set
            {
                // Both nullables are boxed and compared by object.Equals: null to null returns
                // early, and a change from null to 1 notifies.
                if (int.Equals(_serie, value))
                    return;
                _serie = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(Serie));
            }
        }

        public int? Numero
        {
            get { return _numero; }
            set
            {
                if (int.Equals(_numero, value))
                    return;
                _numero = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(Numero));
            }
        }

        /// <summary>
        /// Every field counts equally. Serie = 0 alone already makes this true, because HasValue
        /// tests presence, not size.
        /// </summary>
        public bool IsPreenchido => Funcoes.IsNotNull(Uf) ||
                                    Funcoes.IsNotNull(AnoMes) ||
                                    Funcoes.IsNotNull(Cnpj) ||
                                    Funcoes.IsNotNull(Modelo) ||
                                    Serie.HasValue ||
                                    Numero.HasValue;

        /// <summary>
        /// Serie and Numero stay at their null defaults, so only the four string setters raise
        /// notifications here.
        /// </summary>
        public DfeDoctoReferenciadoNotaFiscal()
        {
            Uf = string.Empty;
            AnoMes = string.Empty;
            Cnpj = string.Empty;
            Modelo = string.Empty;
            Serie = null;
            Numero = null;
        }

        /// <summary>
        /// notafiscal must be non-null. Strings are immutable and int? is a value type, so later
        /// changes to either object do not show in the other.
        /// </summary>
        public DfeDoctoReferenciadoNotaFiscal(
            DfeDoctoReferenciadoNotaFiscal notafiscal)
        {
            Uf = notafiscal.Uf;
            AnoMes = notafiscal.AnoMes;
            Cnpj = notafiscal.Cnpj;
            Modelo = notafiscal.Modelo;
            Serie = notafiscal.Serie;
            Numero = notafiscal.Numero;
        }
    }
}
