/*
 * Keeps the goods tax totals of one document as independent decimal amounts, plus a link to the
 * owning Dfe through which DfeTotal is reached. Each setter compares the new value with the stored
 * one and returns early when they match. Otherwise it stores the value first and then calls
 * Lorlaren_NotifyPropertyChanged from ModelBase, so listeners see the new value when the notice
 * arrives. No setter reads another property, so the setters may run in any order. Dfe has to be
 * assigned before DfeTotal can return anything.
 */
namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Goods tax totals of a document. Each setter raises only its own name. No total here is
    /// derived from another, and no setter checks sign or range.
    /// </summary>
    public sealed class DfeTotalIcms : ModelBase
    {
        /// <summary>
        /// Link to the owning document and the only reference field here. Its setter compares with
        /// object.Equals, so if the Dfe type overrides Equals, that override decides what counts as
        /// a change.
        /// </summary>
        private Dfe dfe;
        /// <summary>
        /// Each amount field is read and written only through its matching property, so every write
        /// in this class passes the equality guard.
        /// </summary>
        private decimal produtosValor;
        private decimal freteValor;
        private decimal seguroValor;
        private decimal descontoValor;
        private decimal outrosValor;
        private decimal icmsBaseCalculo;
        private decimal icmsValor;
        private decimal icmsValorDesonerado;
        private decimal icmsStBaseCalculo;
        private decimal icmsStValor;
        private decimal iiValor;
        private decimal ipiValor;
        private decimal pisValor;
        private decimal cofinsValor;
        private decimal fcpValor;
        private decimal fcpStValor;
        private decimal fcpUfDestValor;
        private decimal fcpStRetidoValor;
        private decimal ipiDevolValor;
        private decimal icmsUfRemetenteValor;
        private decimal icmsUfDestValor;
        private decimal tributosValor;
        private decimal totalValor;

        #region Propriedades
        public Dfe Dfe
        {
            get => dfe;
            set
            {
                // Dfe is not part of any value here. The DfeTotal notice exists because DfeTotal
                // reads Dfe.Totais.
                if (Equals(dfe, value)) return;
                // The field is updated before either notice, so a handler that reads DfeTotal
                // during the first notice already gets the new document's Totais.
                dfe = value;
                Lorlaren_NotifyPropertyChanged(nameof(DfeTotal));
                // Dfe is announced last, so by the time a Dfe listener runs, DfeTotal listeners
                // have already been told.
                Lorlaren_NotifyPropertyChanged(nameof(Dfe));
            }
        }

        public decimal ProdutosValor
        {
            get => produtosValor;
            set
            {
                // decimal.Equals compares numeric value and ignores scale. If 10.0m is stored,
                // setting 10.00m keeps 10.0m and raises no notice, so any output that depends on
                // scale shows the first scale set.
                if (decimal.Equals(produtosValor, value)) return;
                // Negative zero also compares equal to zero, so assigning -0.0m to a fresh
                // instance keeps 0m and raises nothing.
                produtosValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(ProdutosValor));
            }
        }

        public decimal FreteValor
        {
            get => freteValor;
            set
            {
                if (decimal.Equals(freteValor, value)) return;
                freteValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(FreteValor));
            }
        }

        public decimal SeguroValor
        {
            get => seguroValor;
            set
            {
                if (decimal.Equals(seguroValor, value)) return;
                seguroValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(SeguroValor));
            }
        }

        public decimal DescontoValor
        {
            get => descontoValor;
            set
            {
                if (decimal.Equals(descontoValor, value)) return;
                descontoValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(DescontoValor));
            }
        }

        public decimal OutrosValor
        {
            get => outrosValor;
            set
            {
                if (decimal.Equals(outrosValor, value)) return;
                outrosValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(OutrosValor));
            }
        }

        /// <summary>
        /// Base and value are stored separately. Changing the base never recalculates IcmsValor,
        /// and the reverse holds too.
        /// </summary>
        public decimal IcmsBaseCalculo
        {
            get => icmsBaseCalculo;
            set
            {
                if (decimal.Equals(icmsBaseCalculo, value)) return;
                icmsBaseCalculo = value;
                Lorlaren_NotifyPropertyChanged(nameof(IcmsBaseCalculo));
            }
        }

        public decimal IcmsValor
        {
            get => icmsValor;
            set
            {
                // The guard stops a repeated write of the same total from raising IcmsValor again.
                // For example, a recalculation that gives 37.80m a second time raises nothing.
                if (decimal.Equals(icmsValor, value)) return;
                icmsValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IcmsValor));
            }
        }

        public decimal IcmsValorDesonerado
        {
            get => icmsValorDesonerado;
            set
            {
                // The relieved amount is its own field. Setting it to 4m leaves IcmsValor and
                // IcmsBaseCalculo unchanged and raises only IcmsValorDesonerado.
                if (decimal.Equals(icmsValorDesonerado, value)) return;
                icmsValorDesonerado = value;
                Lorlaren_NotifyPropertyChanged(nameof(IcmsValorDesonerado));
            }
        }

        /// <summary>
        /// The ST base and ST value are independent fields, just like the plain ICMS pair.
        /// </summary>
        public decimal IcmsStBaseCalculo
        {
            get => icmsStBaseCalculo;
            set
            {
                if (decimal.Equals(icmsStBaseCalculo, value)) return;
                icmsStBaseCalculo = value;
                Lorlaren_NotifyPropertyChanged(nameof(IcmsStBaseCalculo));
            }
        }

        public decimal IcmsStValor
        {
            get => icmsStValor;
            set
            {
                if (decimal.Equals(icmsStValor, value)) return;
                icmsStValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IcmsStValor));
            }
        }

        public decimal IiValor
        {
            get => iiValor;
            set
            {
                if (decimal.Equals(iiValor, value)) return;
                iiValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IiValor));
            }
        }

        public decimal IpiValor
        {
            get => ipiValor;
            set
            {
                if (decimal.Equals(ipiValor, value)) return;
                ipiValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IpiValor));
            }
        }

        public decimal PisValor
        {
            get => pisValor;
            set
            {
                // These PisValor and CofinsValor amounts are fields of this class, apart from the
                // same-named amounts in DfeTotalIssqn. Each class stores and announces its own.
                if (decimal.Equals(pisValor, value)) return;
                pisValor = value;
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
                Lorlaren_NotifyPropertyChanged(nameof(CofinsValor));
            }
        }

        public decimal FcpValor
        {
            get => fcpValor;
            set
            {
                // FcpValor, FcpStValor, FcpUfDestValor and FcpStRetidoValor are four separate
                // fields, and writing one never raises a notice for the others.
                if (decimal.Equals(fcpValor, value)) return;
                fcpValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(FcpValor));
            }
        }

        public decimal FcpStValor
        {
            get => fcpStValor;
            set
            {
                if (decimal.Equals(fcpStValor, value)) return;
                fcpStValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(FcpStValor));
            }
        }

        public decimal FcpUfDestValor
        {
            get => fcpUfDestValor;
            set
            {
                if (decimal.Equals(fcpUfDestValor, value)) return;
                fcpUfDestValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(FcpUfDestValor));
            }
        }

        public decimal FcpStRetidoValor
        {
            get => fcpStRetidoValor;
            set
            {
                if (decimal.Equals(fcpStRetidoValor, value)) return;
                fcpStRetidoValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(FcpStRetidoValor));
            }
        }

        public decimal IpiDevolValor
        {
            get => ipiDevolValor;
            set
            {
                // IpiDevolValor is kept apart from IpiValor, and neither setter reads or adjusts
                // the other.
                if (decimal.Equals(ipiDevolValor, value)) return;
                ipiDevolValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IpiDevolValor));
            }
        }

        public decimal IcmsUfRemetenteValor
        {
            get => icmsUfRemetenteValor;
            set
            {
                // The sender and destination state amounts are not linked in code. Each is stored
                // and announced on its own, and nothing checks their sum.
                if (decimal.Equals(icmsUfRemetenteValor, value)) return;
                icmsUfRemetenteValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IcmsUfRemetenteValor));
            }
        }

        public decimal IcmsUfDestValor
        {
            get => icmsUfDestValor;
            set
            {
                if (decimal.Equals(icmsUfDestValor, value)) return;
                icmsUfDestValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IcmsUfDestValor));
            }
        }

        /// <summary>
        /// TributosValor is stored as given and is not summed from the other tax fields.
        /// </summary>
        public decimal TributosValor
        {
            get => tributosValor;
            set
            {
                if (decimal.Equals(tributosValor, value)) return;
                tributosValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(TributosValor));
            }
        }

        /// <summary>
        /// TotalValor is stored, not computed. Changing ProdutosValor, FreteValor, DescontoValor or
        /// any tax does not change it, so the caller must keep it consistent.
        /// </summary>
        public decimal TotalValor
        {
            get => totalValor;
            set
            {
                // Setting TotalValor to the value it already holds raises nothing, so listeners
                // cannot treat a TotalValor notice as a sign that the totals were recomputed.
                if (decimal.Equals(totalValor, value)) return;
                totalValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(TotalValor));
            }
        }
        #endregion

        #region Propriedades auxiliares
        /// <summary>
        /// Null while Dfe is null, or when Dfe has no Totais.
        /// </summary>
        public Core.Model.DfeTotal DfeTotal => Dfe?.Totais;
        #endregion
        #region Construtor
        /// <summary>
        /// Every field already starts at zero, so each assignment returns early and raises nothing.
        /// They only spell out the defaults.
        /// </summary>
        public DfeTotalIcms()
        {
            // The constructor never links a document, so DfeTotal stays null until a caller
            // assigns Dfe. That assignment then raises DfeTotal and Dfe.
            Dfe = null;

            ProdutosValor = 0m;
            FreteValor = 0m;
            SeguroValor = 0m;
            DescontoValor = 0m;
            OutrosValor = 0m;
            IcmsBaseCalculo = 0m;
            IcmsValor = 0m;
            IcmsValorDesonerado = 0m;
            IcmsStBaseCalculo = 0m;
            IcmsStValor = 0m;
            IiValor = 0m;
            IpiValor = 0m;
            PisValor = 0m;
            CofinsValor = 0m;
            FcpValor = 0m;
            FcpStValor = 0m;
            FcpUfDestValor = 0m;
            FcpStRetidoValor = 0m;
            IpiDevolValor = 0m;
            IcmsUfRemetenteValor = 0m;
            IcmsUfDestValor = 0m;
            TributosValor = 0m;
            // None of these writes raises a notice, so a listener attached right after
            // construction first hears from the instance on its first real change, such as
            // ProdutosValor = 100m.
            TotalValor = 0m;
        }
        #endregion
    }
}
