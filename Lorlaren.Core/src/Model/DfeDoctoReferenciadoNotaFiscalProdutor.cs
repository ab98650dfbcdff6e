/*
 * Holds the fields of a referenced document: Uf, AnoMes, Cnpj, Ie and Modelo as text, plus
 * optional Serie and Numero, with no Dfe back reference. Each setter stores a value only when it
 * differs, then passes IsPreenchido followed by its own name to Lorlaren_NotifyPropertyChanged.
 * IsPreenchido reports whether any of the seven fields holds data. A copy constructor reproduces
 * another instance through those setters.
 */
#region

using Lorlaren.Core.Model.Base;
using Lorlaren.Tools;

#endregion

namespace Lorlaren.Core.Model
{
    public sealed class
        DfeDoctoReferenciadoNotaFiscalProdutor : ModelBase, IObjetoPreenchido
    {
        private string _uf;

        private string _anoMes;

        private string _cnpj;

        private string _ie;

        private string _modelo;

        private int? _serie;

        private int? _numero;

        public string Uf
        {
            get { return _uf; }
            set
            {
                // The comparison is ordinal: "ab" and "AB" differ and notify, and null and
                // string.Empty also count as different.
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

        public string Ie
        {
            get { return _ie; }
            set
            {
                // Ie is the one field here beyond those of DfeDoctoReferenciadoNotaFiscal, and it
                // counts toward IsPreenchido like the other strings.
                if (string.Equals(_ie, value))
                    return;
                _ie = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(Ie));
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
                // Compared as boxed values through object.Equals, so null to null returns early
                // and null to 0 notifies.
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
        /// Numero = 0 alone makes this true, since HasValue tests presence, not size.
        /// </summary>
        public bool IsPreenchido => Funcoes.IsNotNull(Uf) ||
                                    Funcoes.IsNotNull(AnoMes) ||
                                    Funcoes.IsNotNull(Cnpj) ||
                                    Funcoes.IsNotNull(Ie) ||
                                    Funcoes.IsNotNull(Modelo) ||
                                    Serie.HasValue ||
                                    Numero.HasValue;

        /// <summary>
        /// Each string starts at string.Empty rather than null, so the five string setters notify
        /// here. Serie and Numero match their null defaults and return early.
        /// </summary>
        public DfeDoctoReferenciadoNotaFiscalProdutor()
        {
            Uf = string.Empty;
            AnoMes = string.Empty;
            Cnpj = string.Empty;
            Ie = string.Empty;
            Modelo = string.Empty;
            Serie = null;
            Numero = null;
        }

        /// <summary>
        /// nfprodutor must be non-null. Copying through the setters raises the same notifications
        /// as manual assignment. Strings are immutable and int? is a value type, so later edits to
        /// one object leave the other unchanged.
        /// </summary>
        public DfeDoctoReferenciadoNotaFiscalProdutor(
            DfeDoctoReferenciadoNotaFiscalProdutor nfprodutor)
        {
            Uf = nfprodutor.Uf;
            AnoMes = nfprodutor.AnoMes;
            Cnpj = nfprodutor.Cnpj;
            Ie = nfprodutor.Ie;
            Modelo = nfprodutor.Modelo;
            Serie = nfprodutor.Serie;
            Numero = nfprodutor.Numero;
        }
    }
}
