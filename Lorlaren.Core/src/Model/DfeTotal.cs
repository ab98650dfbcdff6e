/*
 * Holds the document totals of a DFe: the ICMS, ISSQN, federal withholding and IBS/CBS sub-totals
 * plus two loose amounts, and computes two grand totals from them on each read. Every setter skips
 * an unchanged value and otherwise raises change notifications through the base class, also for
 * any computed total that depends on the changed member, so bound views refresh both. The totals
 * read IcmsTotal and IbsCbsTotal directly, so the constructor creates both while leaving ISSQN and
 * withholdings null.
 */
using Lorlaren.Core.Resources;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Totais da NFe.
    /// </summary>
    /// <remarks>
    /// Classe de modelo.
    /// </remarks>
    public sealed class DfeTotal : ModelBase
    {
        private Dfe dfe;
        private DfeTotalIcms icmsTotal;
        private DfeTotalIssqn issqnTotal;
        private DfeTotalRetTrib retencoesTotal;
        private DfeTotalIbsCbs ibsCbsTotal;
        private decimal icmsDestacado;
        private decimal total2;

        /// <summary>
        /// NFe ao qual pertence este objeto.
        /// </summary>
        public Dfe Dfe
        {
            get => dfe;
            set
            {
                // Static object.Equals treats two nulls as equal and otherwise defers to the
                // type's Equals, so assigning the same instance again raises nothing.
                if (Equals(dfe, value))
                {
                    return;
                }

                dfe = value;
                Lorlaren_NotifyPropertyChanged(nameof(Dfe));
            }
        }

        /// <summary>
        /// Totais do ICMS.
        /// </summary>
        public DfeTotalIcms IcmsTotal
        {
            get => icmsTotal;
            set
            {
                if (Equals(icmsTotal, value))
                {
                    return;
                }

                icmsTotal = value;
                // TotalGeral and TotalGeralValor are computed from IcmsTotal, so both are
                // announced here; edits made inside the assigned object do not pass through this
                // setter.
                Lorlaren_NotifyPropertyChanged(nameof(TotalGeral));
                Lorlaren_NotifyPropertyChanged(nameof(TotalGeralValor));
                Lorlaren_NotifyPropertyChanged(nameof(IcmsTotal));
            }
        }

        /// <summary>
        /// Totais do ISSQN.
        /// </summary>
        public DfeTotalIssqn IssqnTotal
        {
            get => issqnTotal;
            set
            {
                if (Equals(issqnTotal, value))
                {
                    return;
                }

                issqnTotal = value;
                Lorlaren_NotifyPropertyChanged(nameof(IssqnTotal));
            }
        }

        /// <summary>
        /// Totais de Retenções Federais.
        /// </summary>
        public DfeTotalRetTrib RetencoesTotal
        {
            get => retencoesTotal;
            set
            {
                if (Equals(retencoesTotal, value))
                {
                    return;
                }

                retencoesTotal = value;
                Lorlaren_NotifyPropertyChanged(nameof(RetencoesTotal));
            }
        }

        /// <summary>
        /// Totais do IBS/CBS.
        /// </summary>
        public DfeTotalIbsCbs IbsCbsTotal
        {
            get => ibsCbsTotal;
            set
            {
                if (Equals(ibsCbsTotal, value))
                {
                    return;
                }

                ibsCbsTotal = value;
                // TotalGeralValor adds IbsCbsTotal.TotalIbsCbs, so replacing this object announces
                // it; TotalGeral does not use IBS/CBS and is not raised.
                Lorlaren_NotifyPropertyChanged(nameof(TotalGeralValor));
                Lorlaren_NotifyPropertyChanged(nameof(IbsCbsTotal));
            }
        }

        /// <summary>
        /// Valor total do ICMS destacado.
        /// </summary>
        public decimal IcmsDestacado
        {
            get => icmsDestacado;
            set
            {
                // Boxed decimal equality ignores scale, so assigning 5.00 over a stored 5.0
                // returns here and the old scale is kept.
                if (Equals(icmsDestacado, value))
                {
                    return;
                }

                icmsDestacado = value;
                Lorlaren_NotifyPropertyChanged(nameof(TotalGeral));
                Lorlaren_NotifyPropertyChanged(nameof(IcmsDestacado));
            }
        }

        /// <summary>
        /// Valor total 2.
        /// </summary>
        /// <remarks>Outros valores que não são IBS/CBS que não possuem TAG específica.</remarks>
        public decimal Total2
        {
            get => total2;
            set
            {
                if (Equals(total2, value))
                {
                    return;
                }

                total2 = value;
                // TotalGeral is IcmsTotal.TotalValor + Total2 + IcmsDestacado, e.g. 100 + 5 + 12 =
                // 117, while TotalGeralValor is IcmsTotal.TotalValor + TotalIbsCbs, e.g. 100 + 10
                // = 110, ignoring both loose amounts.
                Lorlaren_NotifyPropertyChanged(nameof(TotalGeral));
                Lorlaren_NotifyPropertyChanged(nameof(Total2));
            }
        }

        /// <summary>
        /// Total com impostos incluso, sem IBS/CBS.
        /// </summary>
        public decimal TotalGeral => IcmsTotal.TotalValor + Total2 + IcmsDestacado;

        /// <summary>
        /// Total geral.
        /// </summary>
        public decimal TotalGeralValor => IcmsTotal.TotalValor + IbsCbsTotal.TotalIbsCbs;

        /// <summary>
        /// Inicializa uma nova instância da classe <see cref="DfeTotal" />.
        /// </summary>
        public DfeTotal()
        {
            // Defaults go through the setters; equal values such as the null Dfe and the zero
            // amounts return early, while the two new sub-total objects raise notifications.
            Dfe = null;
            // TotalGeral dereferences IcmsTotal and TotalGeralValor also IbsCbsTotal, so both must
            // stay non-null for the totals to be read.
            IcmsTotal = new DfeTotalIcms();
            IssqnTotal = null;
            RetencoesTotal = null;
            IbsCbsTotal = new DfeTotalIbsCbs();
            IcmsDestacado = decimal.Zero;
            Total2 = decimal.Zero;
        }
    }
}
