/*
 * Holds one weapon record tied to a purchase document item as bindable properties. Each setter
 * compares the new value with the stored one and returns early when they are equal. Otherwise it
 * stores the value and raises the base class's change notification under the property's own name.
 */
using System;

namespace Lorlaren.Core.Model
{
    public sealed class DfeItemArmamento : ModelBase
    {
        private long _id;
        private DfeItem _dfeItem;
        private DfeTipoArma _tipo;
        private string _numeroSerie;
        private string _numeroCano;
        private string _descricao;

        public long Id
        {
            get => _id;
            set
            {
                if (_id == value)
                    return;

                _id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

        /// <summary>
        /// Referência da DFe de compra
        /// </summary>
        public DfeItem DfeItem
        {
            get => _dfeItem;
            set
            {
                // Static object.Equals treats two nulls as equal and otherwise defers to the
                // stored item's Equals. Replacing the item with an equal but distinct instance
                // therefore keeps the old reference and raises nothing.
                if (Equals(_dfeItem, value))
                    return;

                _dfeItem = value;
                Lorlaren_NotifyPropertyChanged(nameof(DfeItem));
            }
        }

        public DfeTipoArma Tipo
        {
            get => _tipo;
            set
            {
                if (_tipo == value)
                    return;

                _tipo = value;
                Lorlaren_NotifyPropertyChanged(nameof(Tipo));
            }
        }

        public string NumeroSerie
        {
            get => _numeroSerie;
            set
            {
                // The comparison is ordinal, so a change only in letter case, such as "ab" to
                // "AB", still counts as a new value and notifies.
                if (string.Equals(_numeroSerie, value, StringComparison.Ordinal))
                    return;

                _numeroSerie = value;
                Lorlaren_NotifyPropertyChanged(nameof(NumeroSerie));
            }
        }

        public string NumeroCano
        {
            get => _numeroCano;
            set
            {
                if (string.Equals(_numeroCano, value, StringComparison.Ordinal))
                    return;

                _numeroCano = value;
                Lorlaren_NotifyPropertyChanged(nameof(NumeroCano));
            }
        }

        public string Descricao
        {
            get => _descricao;
            set
            {
                if (string.Equals(_descricao, value, StringComparison.Ordinal))
                    return;

                _descricao = value;
                Lorlaren_NotifyPropertyChanged(nameof(Descricao));
            }
        }


        public DfeItemArmamento()
        {
            // The constructor goes through the setters, so assignments equal to the field defaults
            // (0 and null) raise nothing. Each string property moves from null to empty, which
            // does notify.
            Id = 0;
            DfeItem = null;
            Tipo = DfeTipoArma.UsoPermitido;
            NumeroSerie = string.Empty;
            NumeroCano = string.Empty;
            Descricao = string.Empty;
        }
    }
}
