/*
 * Holds the tax codes of one received document item for SPED: the CFOP and the ICMS, PIS, COFINS
 * and IPI CST values are copied from a DfeItem once, in the constructor, and can then be edited
 * here without touching the source item. Each setter skips a value equal to the current one,
 * comparing strings ordinally. Otherwise it passes the property name to
 * Lorlaren_NotifyPropertyChanged.
 */
namespace Lorlaren.Core.Model
{
    public sealed class DFeItemConvertidoSped : ModelBase
    {
        private DfeItem dfeItem;
        private int cfop;
        private string icmsCst;
        private string pisCst;
        private string cofinsCst;
        private string ipiCst;

        /// <summary>
        /// Read-only pass-through to the item's Dfe. It has no setter, so the DfeItem setter raises
        /// its notification as well.
        /// </summary>
        public Dfe Dfe
        {
            get => DfeItem?.Dfe;
        }

        public DfeItem DfeItem
        {
            get => dfeItem;
            set
            {
                if (object.Equals(dfeItem, value))
                {
                    return;
                }

                dfeItem = value;
                Lorlaren_NotifyPropertyChanged(nameof(Dfe));
                Lorlaren_NotifyPropertyChanged(nameof(DfeItem));
            }
        }

        public int Cfop
        {
            get => cfop;
            set
            {
                if (cfop == value)
                {
                    return;
                }

                cfop = value;
                Lorlaren_NotifyPropertyChanged(nameof(Cfop));
            }
        }

        public string IcmsCst
        {
            get => icmsCst;
            set
            {
                // Ordinal comparison means codes that differ only in case count as a change and
                // are notified.
                if (string.Equals(icmsCst, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                icmsCst = value;
                Lorlaren_NotifyPropertyChanged(nameof(IcmsCst));
            }
        }

        public string PisCst
        {
            get => pisCst;
            set
            {
                if (string.Equals(pisCst, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                pisCst = value;
                Lorlaren_NotifyPropertyChanged(nameof(PisCst));
            }
        }

        public string CofinsCst
        {
            get => cofinsCst;
            set
            {
                if (string.Equals(cofinsCst, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                cofinsCst = value;
                Lorlaren_NotifyPropertyChanged(nameof(CofinsCst));
            }
        }

        public string IpiCst
        {
            get => ipiCst;
            set
            {
                if (string.Equals(ipiCst, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                ipiCst = value;
                Lorlaren_NotifyPropertyChanged(nameof(IpiCst));
            }
        }

        /// <summary>
        /// Requires a non-null item whose Icms, Pis, Cofins and Ipi are all set. A null anywhere on
        /// these paths throws NullReferenceException before the object is complete.
        /// </summary>
        public DFeItemConvertidoSped(DfeItem item)
        {
            DfeItem = item;
            // The values copied below are snapshots: later changes on item are not pulled into
            // this object, and edits here are not written back.
            Cfop = item.Cfop;
            IcmsCst = item.Icms.IcmsCstCsonsn;
            PisCst = item.Pis.Cst;
            CofinsCst = item.Cofins.Cst;
            IpiCst = item.Ipi.Cst;
        }
    }
}
