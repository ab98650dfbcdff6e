/*
 * Holds the withheld-tax totals of a Dfe as a change-notifying model. Each amount setter returns
 * when the value is unchanged by decimal value equality. Otherwise it stores the value and raises
 * notifications for IsPreenchido and then for the property, since that flag is computed from all
 * seven amounts. The Dfe setter announces DfeTotal, which is read through the attached Dfe.
 */
namespace Lorlaren.Core.Model
{
    public sealed class DfeTotalRetTrib : ModelBase, IObjetoPreenchido
    {
        private Dfe dfe;
        private decimal pisRetidoValor;
        private decimal cofinsRetidoValor;
        private decimal csllRetidoValor;
        private decimal irrfBaseCalculo;
        private decimal irrfRetidoValor;
        private decimal previdenciaRetidoBaseCalculoValor;
        private decimal previdenciaRetidoValor;

        #region Propriedades
        public Dfe Dfe
        {
            get => dfe;
            set
            {
                // Dfe is compared through Equals, so the DfeTotal and Dfe notifications fire only
                // when the new value is not equal to the current one.
                if (Equals(dfe, value)) return;
                dfe = value;
                Lorlaren_NotifyPropertyChanged(nameof(DfeTotal));
                Lorlaren_NotifyPropertyChanged(nameof(Dfe));
            }
        }

        public decimal PisRetidoValor
        {
            get => pisRetidoValor;
            set
            {
                // decimal.Equals ignores scale: setting 1.50m over 1.5m is skipped.
                if (decimal.Equals(pisRetidoValor, value)) return;
                pisRetidoValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(PisRetidoValor));
            }
        }

        public decimal CofinsRetidoValor
        {
            get => cofinsRetidoValor;
            set
            {
                if (decimal.Equals(cofinsRetidoValor, value)) return;
                cofinsRetidoValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(CofinsRetidoValor));
            }
        }

        public decimal CsllRetidoValor
        {
            get => csllRetidoValor;
            set
            {
                if (decimal.Equals(csllRetidoValor, value)) return;
                csllRetidoValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(CsllRetidoValor));
            }
        }

        public decimal IrrfBaseCalculo
        {
            get => irrfBaseCalculo;
            set
            {
                // Base amounts count toward IsPreenchido just like withheld amounts: a positive
                // IrrfBaseCalculo alone makes it true, even with IrrfRetidoValor at zero.
                if (decimal.Equals(irrfBaseCalculo, value)) return;
                irrfBaseCalculo = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(IrrfBaseCalculo));
            }
        }

        public decimal IrrfRetidoValor
        {
            get => irrfRetidoValor;
            set
            {
                if (decimal.Equals(irrfRetidoValor, value)) return;
                irrfRetidoValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(IrrfRetidoValor));
            }
        }

        public decimal PrevidenciaRetidoBaseCalculoValor
        {
            get => previdenciaRetidoBaseCalculoValor;
            set
            {
                if (decimal.Equals(previdenciaRetidoBaseCalculoValor, value)) return;
                previdenciaRetidoBaseCalculoValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(PrevidenciaRetidoBaseCalculoValor));
            }
        }

        public decimal PrevidenciaRetidoValor
        {
            get => previdenciaRetidoValor;
            set
            {
                if (decimal.Equals(previdenciaRetidoValor, value)) return;
                previdenciaRetidoValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(PrevidenciaRetidoValor));
            }
        }
        #endregion

        #region Propriedades auxiliares
        /// <summary>
        /// Null while no Dfe is attached.
        /// </summary>
        public Core.Model.DfeTotal DfeTotal => Dfe?.Totais;

        /// <summary>
        /// Unlike DfeTotalIssqn, which tests != 0, this flag counts only positive amounts. With
        /// PisRetidoValor at -5m and the rest zero, it is false. A change from -5m to -3m still
        /// raises an IsPreenchido notification, although the result stays false.
        /// </summary>
        public bool IsPreenchido => PisRetidoValor > 0 || CofinsRetidoValor > 0 || CsllRetidoValor > 0 || IrrfBaseCalculo > 0 || IrrfRetidoValor > 0 || PrevidenciaRetidoBaseCalculoValor > 0 || PrevidenciaRetidoValor > 0;
        #endregion
        #region Construtor
        /// <summary>
        /// All assignments equal the field defaults, so no notification fires during construction
        /// and IsPreenchido starts false.
        /// </summary>
        public DfeTotalRetTrib()
        {
            Dfe = null;

            PisRetidoValor = 0m;
            CofinsRetidoValor = 0m;
            CsllRetidoValor = 0m;
            IrrfBaseCalculo = 0m;
            IrrfRetidoValor = 0m;
            PrevidenciaRetidoBaseCalculoValor = 0m;
            PrevidenciaRetidoValor = 0m;
        }
        #endregion
    }
}
