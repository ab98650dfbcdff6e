/*
 * Holds the service-tax totals of a Dfe as a change-notifying model that can tell whether any of
 * its values were set. Each setter returns early when the value is unchanged. Otherwise it stores
 * the value and raises Lorlaren_NotifyPropertyChanged twice: first for IsPreenchido, because that
 * flag is computed from every field except Dfe, then for the property itself. The Dfe setter
 * instead announces DfeTotal, which is read through the attached Dfe. Nothing here recomputes or
 * checks one amount against another, so each value is stored exactly as given.
 */
using System;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// IObjetoPreenchido is served by the computed IsPreenchido below; no field stores the flag.
    /// </summary>
    public sealed class DfeTotalIssqn : ModelBase, IObjetoPreenchido
    {
        private Dfe dfe;
        private DfeRegTribIssqn? codigoRegimeEspecial;
        private DateTime? dataCompetencia;
        private decimal servicoValor;
        private decimal descontoIncondicionadoValor;
        private decimal descontoCondicionadoValor;
        private decimal retencoesOutroValor;
        private decimal deducaoBaseCalculoValor;
        private decimal issqnBaseCalculo;
        private decimal issRetencaoValor;
        private decimal issValor;
        private decimal pisValor;
        private decimal cofinsValor;

        #region Propriedades
        public Dfe Dfe
        {
            get => dfe;
            set
            {
                // Equals(object, object) defers to the Dfe type's own Equals, so another Dfe that
                // it deems equal to the current one is not stored and raises nothing.
                if (Equals(dfe, value)) return;
                dfe = value;
                Lorlaren_NotifyPropertyChanged(nameof(DfeTotal));
                Lorlaren_NotifyPropertyChanged(nameof(Dfe));
            }
        }

        public DfeRegTribIssqn? CodigoRegimeEspecial
        {
            get => codigoRegimeEspecial;
            set
            {
                // Nullable.Equals treats two nulls as equal and a null against a value as unequal.
                // Clearing an already empty code therefore raises nothing, while setting any code,
                // even the enum's zero value, raises both notifications and makes IsPreenchido
                // true.
                if (Nullable.Equals(codigoRegimeEspecial, value)) return;
                codigoRegimeEspecial = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(CodigoRegimeEspecial));
            }
        }

        public DateTime? DataCompetencia
        {
            get => dataCompetencia;
            set
            {
                // DateTime equality compares ticks only, so assigning the same instant with a
                // different DateTimeKind is ignored and the stored Kind stays.
                if (Nullable.Equals(dataCompetencia, value)) return;
                dataCompetencia = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(DataCompetencia));
            }
        }

        public decimal ServicoValor
        {
            get => servicoValor;
            set
            {
                // Like every amount below, this guard uses decimal value equality: 5m and 5.00m
                // count as the same, so no notification fires and the earlier scale is kept.
                if (decimal.Equals(servicoValor, value)) return;
                servicoValor = value;
                // Raised on every real change, even when the flag itself does not flip; going from
                // 5m to 7m keeps it true but still notifies.
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(ServicoValor));
            }
        }

        public decimal DescontoIncondicionadoValor
        {
            get => descontoIncondicionadoValor;
            set
            {
                if (decimal.Equals(descontoIncondicionadoValor, value)) return;
                descontoIncondicionadoValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(DescontoIncondicionadoValor));
            }
        }

        public decimal DescontoCondicionadoValor
        {
            get => descontoCondicionadoValor;
            set
            {
                if (decimal.Equals(descontoCondicionadoValor, value)) return;
                descontoCondicionadoValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(DescontoCondicionadoValor));
            }
        }

        public decimal RetencoesOutroValor
        {
            get => retencoesOutroValor;
            set
            {
                if (decimal.Equals(retencoesOutroValor, value)) return;
                retencoesOutroValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(RetencoesOutroValor));
            }
        }

        public decimal DeducaoBaseCalculoValor
        {
            get => deducaoBaseCalculoValor;
            set
            {
                if (decimal.Equals(deducaoBaseCalculoValor, value)) return;
                deducaoBaseCalculoValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(DeducaoBaseCalculoValor));
            }
        }

        public decimal IssqnBaseCalculo
        {
            get => issqnBaseCalculo;
            set
            {
                if (decimal.Equals(issqnBaseCalculo, value)) return;
                issqnBaseCalculo = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(IssqnBaseCalculo));
            }
        }

        public decimal IssRetencaoValor
        {
            get => issRetencaoValor;
            set
            {
                if (decimal.Equals(issRetencaoValor, value)) return;
                issRetencaoValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(IssRetencaoValor));
            }
        }

        public decimal IssValor
        {
            get => issValor;
            set
            {
                if (decimal.Equals(issValor, value)) return;
                issValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(IssValor));
            }
        }

        public decimal PisValor
        {
            get => pisValor;
            set
            {
                if (decimal.Equals(pisValor, value)) return;
                pisValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(PisValor));
            }
        }

        public decimal CofinsValor
        {
            get => cofinsValor;
            set
            {
                if (decimal.Equals(cofinsValor, value)) return;
                cofinsValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(CofinsValor));
            }
        }
        #endregion

        #region Propriedades auxiliares
        /// <summary>
        /// Null while no Dfe is attached; read through Dfe on each access rather than cached.
        /// </summary>
        public Core.Model.DfeTotal DfeTotal => Dfe?.Totais;

        /// <summary>
        /// Uses != 0, so negative amounts count as filled. A new instance reports false. Only when
        /// the code and date are null and all amounts are zero is the result false.
        /// </summary>
        public bool IsPreenchido => CodigoRegimeEspecial != null || DataCompetencia != null || ServicoValor != 0 || DescontoIncondicionadoValor != 0 || DescontoCondicionadoValor != 0 || RetencoesOutroValor != 0 || DeducaoBaseCalculoValor != 0 || IssqnBaseCalculo != 0 || IssRetencaoValor != 0 || IssValor != 0 || PisValor != 0 || CofinsValor != 0;
        #endregion
        #region Construtor
        /// <summary>
        /// Every assignment here matches the field's default (null or 0m), so each setter returns
        /// at its equality guard and construction raises no notifications.
        /// </summary>
        public DfeTotalIssqn()
        {
            Dfe = null;

            CodigoRegimeEspecial = null;
            DataCompetencia = null;
            ServicoValor = 0m;
            DescontoIncondicionadoValor = 0m;
            DescontoCondicionadoValor = 0m;
            RetencoesOutroValor = 0m;
            DeducaoBaseCalculoValor = 0m;
            IssqnBaseCalculo = 0m;
            IssRetencaoValor = 0m;
            IssValor = 0m;
            PisValor = 0m;
            CofinsValor = 0m;
        }
        #endregion
    }
}
