/*
 * Stores one entry with Id, NumeroDuplicata, Vencimento and Valor, plus a back reference to its
 * Dfe. Each setter passes names to Lorlaren_NotifyPropertyChanged only when the value actually
 * changes. DfeCobranca is not stored; it is read from Dfe.DadosCobranca each time.
 */
#region

using System;
using Lorlaren.Core.Model.Base;

#endregion

namespace Lorlaren.Core.Model
{
    public sealed class DfeCobrancaDuplicata : ModelBase
    {
        private long _id;

        private Dfe _dfe;

        private string _numeroDuplicata;

        private DateTime _vencimento;

        private decimal _valor;

        public long Id
        {
            get { return _id; }
            set
            {
                if (_id == value)
                    return;
                _id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

        public Dfe Dfe
        {
            get { return _dfe; }
            set
            {
                if (Equals(_dfe, value))
                    return;
                _dfe = value;
                // DfeCobranca is derived from Dfe, so a change of Dfe announces it too, before Dfe
                // itself.
                Lorlaren_NotifyPropertyChanged(nameof(DfeCobranca));
                Lorlaren_NotifyPropertyChanged(nameof(Dfe));
            }
        }

        /// <summary>
        /// Throws NullReferenceException while Dfe is null, which is what the constructor assigns.
        /// </summary>
        public DfeCobranca DfeCobranca => Dfe.DadosCobranca;

        public string NumeroDuplicata
        {
            get { return _numeroDuplicata; }
            set
            {
                if (string.Equals(_numeroDuplicata, value))
                    return;
                _numeroDuplicata = value;
                Lorlaren_NotifyPropertyChanged(nameof(NumeroDuplicata));
            }
        }

        public DateTime Vencimento
        {
            get { return _vencimento; }
            set
            {
                if (Equals(_vencimento, value))
                    return;
                _vencimento = value;
                Lorlaren_NotifyPropertyChanged(nameof(Vencimento));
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

        public DfeCobrancaDuplicata()
        {
            Id = 0;
            Dfe = null;
            NumeroDuplicata = string.Empty;
            // DateTime.Today is the current local date at midnight. It differs from the field's
            // default(DateTime), so this setter notifies during construction.
            Vencimento = DateTime.Today;
            Valor = 0.0m;
        }
    }
}
