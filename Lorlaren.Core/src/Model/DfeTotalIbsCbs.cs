using Lorlaren.Core.Resources;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Totais do IBS/CBS.
    /// </summary>
    /// <remarks>
    /// Classe de modelo.
    /// </remarks>
    public sealed class DfeTotalIbsCbs : ModelBase
    {
        private Dfe dfe;
        private decimal ibsCbsBaseCalculo;
        private decimal ibsUfValor;
        private decimal ibsUfDifValor;
        private decimal ibsMunValor;
        private decimal ibsMunDifValor;
        private decimal cbsValor;
        private decimal cbsDifValor;
        private decimal ibsMonoValor;
        private decimal ibsMonoRetidoValor;
        private decimal ibsMonoRetencaoValor;
        private decimal cbsMonoValor;
        private decimal cbsMonoRetidoValor;
        private decimal cbsMonoRetencaoValor;

        /// <summary>
        /// Documento nota fiscal eletrônica.
        /// </summary>
        public Dfe Dfe
        {
            get => dfe;
            set
            {
                if (Equals(dfe, value))
                {
                    return;
                }

                dfe = value;
                Lorlaren_NotifyPropertyChanged(nameof(Dfe));
            }
        }

        /// <summary>
        /// Base de cálculo do IBS/CBS.
        /// </summary>
        public decimal IbsCbsBaseCalculo
        {
            get => ibsCbsBaseCalculo;
            set
            {
                // Equals compares decimals by numeric value, so 1.0 and 1.00 count as equal.
                // Setting one over the other keeps the stored scale and raises nothing.
                if (Equals(ibsCbsBaseCalculo, value))
                {
                    return;
                }

                ibsCbsBaseCalculo = value;
                Lorlaren_NotifyPropertyChanged(nameof(IbsCbsBaseCalculo));
            }
        }

        /// <summary>
        /// Valor total do IBS no âmbito de cada estado.
        /// </summary>
        public decimal IbsUfValor
        {
            get => ibsUfValor;
            set
            {
                if (Equals(ibsUfValor, value))
                {
                    return;
                }

                // IbsUfValor feeds IbsTotal and, through it, TotalIbsCbs, so both computed totals
                // are announced before the property itself. Any new field added to either sum must
                // raise them the same way.
                ibsUfValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IbsTotal));
                Lorlaren_NotifyPropertyChanged(nameof(TotalIbsCbs));
                Lorlaren_NotifyPropertyChanged(nameof(IbsUfValor));
            }
        }

        /// <summary>
        /// Valor total do IBS no âmbito de cada Estado referente ao diferimento quando houver diferença entre o valor do imposto devido na operação de aquisição e na subsequente.
        /// </summary>
        public decimal IbsUfDifValor
        {
            get => ibsUfDifValor;
            set
            {
                if (Equals(ibsUfDifValor, value))
                {
                    return;
                }

                // Deferred amounts are in neither IbsTotal nor TotalIbsCbs, so only this property
                // is announced.
                ibsUfDifValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IbsUfDifValor));
            }
        }

        /// <summary>
        /// Valor total do IBS no âmbito de cada município.
        /// </summary>
        public decimal IbsMunValor
        {
            get => ibsMunValor;
            set
            {
                if (Equals(ibsMunValor, value))
                {
                    return;
                }

                ibsMunValor = value;
                // This raises the same derived totals as IbsUfValor, because IbsTotal adds both
                // state and municipal amounts.
                Lorlaren_NotifyPropertyChanged(nameof(IbsTotal));
                Lorlaren_NotifyPropertyChanged(nameof(TotalIbsCbs));
                Lorlaren_NotifyPropertyChanged(nameof(IbsMunValor));
            }
        }

        /// <summary>
        /// Valor total do IBS no âmbito de cada município referente ao diferimento quando houver diferença entre o valor do imposto devido na operação de aquisição e na subsequente.
        /// </summary>
        public decimal IbsMunDifValor
        {
            get => ibsMunDifValor;
            set
            {
                if (Equals(ibsMunDifValor, value))
                {
                    return;
                }

                ibsMunDifValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IbsMunDifValor));
            }
        }

        /// <summary>
        /// <inheritdoc cref="Tags.vIBS"/>
        /// </summary>
        public decimal IbsTotal => IbsUfValor + IbsMunValor;

        /// <summary>
        /// Valor total da CBS.
        /// </summary>
        public decimal CbsValor
        {
            get => cbsValor;
            set
            {
                if (Equals(cbsValor, value))
                {
                    return;
                }

                cbsValor = value;
                // CbsValor adds to TotalIbsCbs directly but not to IbsTotal, so IbsTotal is not
                // raised.
                Lorlaren_NotifyPropertyChanged(nameof(TotalIbsCbs));
                Lorlaren_NotifyPropertyChanged(nameof(CbsValor));
            }
        }

        /// <summary>
        /// Valor total do CBS referente ao diferimento quando houver diferença entre o valor do imposto devido na operação de aquisição e na subsequente.
        /// </summary>
        public decimal CbsDifValor
        {
            get => cbsDifValor;
            set
            {
                if (Equals(cbsDifValor, value))
                {
                    return;
                }

                cbsDifValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(CbsDifValor));
            }
        }

        /// <summary>
        /// Valor total do IBS referente ao regime monofásico.
        /// </summary>
        public decimal IbsMonoValor
        {
            get => ibsMonoValor;
            set
            {
                if (Equals(ibsMonoValor, value))
                {
                    return;
                }

                ibsMonoValor = value;
                // Monophasic IBS is summed into TotalIbsCbs but kept out of IbsTotal. Example:
                // IbsUf 10 + IbsMun 5 gives IbsTotal 15. Adding CbsValor 20, IbsMono 2 and CbsMono
                // 3 gives TotalIbsCbs 40.
                Lorlaren_NotifyPropertyChanged(nameof(TotalIbsCbs));
                Lorlaren_NotifyPropertyChanged(nameof(IbsMonoValor));
            }
        }

        /// <summary>
        /// Valor total do IBS referente ao regime monofásico efetivamente retido anteriormente.
        /// </summary>
        public decimal IbsMonoRetidoValor
        {
            get => ibsMonoRetidoValor;
            set
            {
                if (Equals(ibsMonoRetidoValor, value))
                {
                    return;
                }

                ibsMonoRetidoValor = value;
                // Retained and re-retention amounts, for both IBS and CBS, enter no computed
                // total, so they raise only their own name.
                Lorlaren_NotifyPropertyChanged(nameof(IbsMonoRetidoValor));
            }
        }

        /// <summary>
        /// Valor total do IBS referente ao regime monofásico sujeito a nova retenção.
        /// </summary>
        public decimal IbsMonoRetencaoValor
        {
            get => ibsMonoRetencaoValor;
            set
            {
                if (Equals(ibsMonoRetencaoValor, value))
                {
                    return;
                }

                ibsMonoRetencaoValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IbsMonoRetencaoValor));
            }
        }

        /// <summary>
        /// Valor total do CBS referente ao regime monofásico.
        /// </summary>
        public decimal CbsMonoValor
        {
            get => cbsMonoValor;
            set
            {
                if (Equals(cbsMonoValor, value))
                {
                    return;
                }

                cbsMonoValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(TotalIbsCbs));
                Lorlaren_NotifyPropertyChanged(nameof(CbsMonoValor));
            }
        }

        /// <summary>
        /// Valor total do CBS referente ao regime monofásico efetivamente retido anteriormente.
        /// </summary>
        public decimal CbsMonoRetidoValor
        {
            get => cbsMonoRetidoValor;
            set
            {
                if (Equals(cbsMonoRetidoValor, value))
                {
                    return;
                }

                cbsMonoRetidoValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(CbsMonoRetidoValor));
            }
        }

        /// <summary>
        /// Valor total do CBS referente ao regime monofásico sujeito a nova retenção.
        /// </summary>
        public decimal CbsMonoRetencaoValor
        {
            get => cbsMonoRetencaoValor;
            set
            {
                if (Equals(cbsMonoRetencaoValor, value))
                {
                    return;
                }

                cbsMonoRetencaoValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(CbsMonoRetencaoValor));
            }
        }

        /// <summary>
        /// Valor total do IBS e da CBS.
        /// </summary>
        public decimal TotalIbsCbs => IbsTotal + CbsValor + IbsMonoValor + CbsMonoValor;

        /// <summary>
        /// Inicializa uma nova instância da classe <see cref="DfeTotalIbsCbs" />.
        /// </summary>
        public DfeTotalIbsCbs()
        {
            // Every field already holds its default here. These assignments therefore stop at the
            // equality checks and raise no notifications; they record the starting state.
            Dfe = null;
            IbsCbsBaseCalculo = decimal.Zero;
            IbsUfValor = decimal.Zero;
            IbsUfDifValor = decimal.Zero;
            IbsMunValor = decimal.Zero;
            IbsMunDifValor = decimal.Zero;
            CbsValor = decimal.Zero;
            CbsDifValor = decimal.Zero;
            IbsMonoValor = decimal.Zero;
            IbsMonoRetidoValor = decimal.Zero;
            IbsMonoRetencaoValor = decimal.Zero;
            CbsMonoValor = decimal.Zero;
            CbsMonoRetidoValor = decimal.Zero;
            CbsMonoRetencaoValor = decimal.Zero;
        }
    }
}
