/*
 * Links one colorant Produto to a SherwinWilliamsFormula and records its amount as ounce text and
 * as millilitres. Setters skip equal values and otherwise call Lorlaren_NotifyPropertyChanged.
 */
using System;

namespace Lorlaren.Core.Model
{
    public sealed class SherwinWilliamsFormulaCorante : ModelBase
    {
        /// <summary>
        /// (PK) ID da Formula
        /// </summary>
        public SherwinWilliamsFormula Formula
        {
            get => _formula;
            set
            {
                // This is only a reference back to a formula. Setting it does not add this entry
                // to that formula's Corantes list, which is kept separately.
                if (Equals(_formula, value))
                    return;
                _formula = value;

                Lorlaren_NotifyPropertyChanged(nameof(Formula));
            }
        }

        /// <summary>
        /// (PK) Corante
        /// </summary>
        public Produto Corante
        {
            get => _corante;
            set
            {
                if (Equals(_corante, value))
                    return;
                _corante = value;

                Lorlaren_NotifyPropertyChanged(nameof(Corante));
            }
        }

        /// <summary>
        /// (TAM: 50) Onças de Corante
        /// </summary>
        public string Oncas
        {
            get => _oncas;
            set
            {
                if (string.Equals(_oncas, value, StringComparison.Ordinal))
                    return;
                _oncas = value;

                Lorlaren_NotifyPropertyChanged(nameof(Oncas));
            }
        }

        /// <summary>
        /// Qtd em mililitros
        /// </summary>
        public decimal Mls
        {
            get => _mls;
            set
            {
                if (decimal.Equals(_mls, value))
                    return;
                _mls = value;

                Lorlaren_NotifyPropertyChanged(nameof(Mls));
            }
        }

        #region Initializers

        public SherwinWilliamsFormulaCorante()
        {
            // Creates a fresh, detached formula with its own empty Corantes, not the formula this
            // entry belongs to, so Formula has to be assigned to link the entry. This does not
            // recurse, because the formula constructor creates no colorants.
            Formula = new SherwinWilliamsFormula();
            Corante = new Produto();
            Oncas = string.Empty;
            Mls = 0.0m;
        }

        #endregion

        #region Fields

        private SherwinWilliamsFormula _formula;
        private Produto _corante;
        private string _oncas;
        private decimal _mls;

        #endregion
    }
}
