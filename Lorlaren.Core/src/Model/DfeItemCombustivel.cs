/*
 * Holds the fuel data of one purchase DFe item as a change-notifying model built on ModelBase.
 * Each setter compares the stored value with the new one and calls Lorlaren_NotifyPropertyChanged
 * with its own name only when they differ. No setter reads or raises another property, so
 * properties can be assigned in any order. The default constructor fills starting values, and the
 * copy constructor moves every value from another instance through the same setters.
 */
namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Fuel details of a purchase DFe item: ANP code, gas percentages, CIDE and encerrante
    /// readings. Values are stored as given. Nothing here checks ranges or sums, or consistency
    /// between fields.
    /// </summary>
    public sealed class DfeItemCombustivel : ModelBase
    {
        /// <summary>
        /// Back-reference to the owning item. The copy constructor shares this reference instead of
        /// cloning the item.
        /// </summary>
        private DfeItem _dfeItem;
        /// <summary>
        /// String fields stay null until a constructor assigns them, which is why the first
        /// assignment of an empty string counts as a change.
        /// </summary>
        private string _codigoAnp;
        private string _descricaoAnp;
        private decimal _percentualGlp;
        private decimal _percentualGasNaturalParaGlp;
        private decimal _percentualGasNaturalNacional;
        private decimal _percentualGasNaturalImportado;
        private decimal _valorPartida;
        private string _codigoCodif;
        private decimal _quantidadeTemperaturaAmbiente;
        /// <summary>
        /// Compared with == in its setter, so only a different enum member notifies.
        /// </summary>
        private UnidadeFederativa _ufConsumo;
        private decimal _cideBaseCalculo;
        private decimal _cideAliquota;
        private decimal _cideValor;
        /// <summary>
        /// Bico, bomba and tanque are plain ints with no sign or range check, so negative numbers
        /// are stored as given.
        /// </summary>
        private int _encerranteNumeroBico;
        private int _encerranteNumeroBomba;
        private int _encerranteNumeroTanque;
        private decimal _encerranteValorInicio;
        private decimal _encerranteValorFim;

        public DfeItem DfeItem
        {
            get => _dfeItem;
            set
            {
                // Static object.Equals returns true for the same reference or two nulls, and
                // otherwise defers to DfeItem's own Equals, so an item equal by that method counts
                // as unchanged.
                if (Equals(_dfeItem, value))
                    return;

                _dfeItem = value;
                // Raised after the field is written, so a handler that reads DfeItem sees the new
                // item.
                Lorlaren_NotifyPropertyChanged(nameof(DfeItem));
            }
        }


        public string CodigoAnp
        {
            get => _codigoAnp;
            set
            {
                // Static string.Equals is ordinal. Null and empty differ, so the constructor's
                // empty strings notify.
                if (string.Equals(_codigoAnp, value))
                    return;

                // The field is written before notifying, for the same reason as DfeItem: handlers
                // must read the new value.
                _codigoAnp = value;
                Lorlaren_NotifyPropertyChanged(nameof(CodigoAnp));
            }
        }
        public string DescricaoAnp
        {
            get => _descricaoAnp;
            set
            {
                // Same comparison as CodigoAnp, so a description that differs only in letter case
                // notifies.
                if (string.Equals(_descricaoAnp, value))
                    return;

                _descricaoAnp = value;
                Lorlaren_NotifyPropertyChanged(nameof(DescricaoAnp));
            }
        }
        /// <summary>
        /// No range check. Whether the value is 0 to 100 or a fraction is left to the caller, and
        /// the four percentages are not forced to add up to anything.
        /// </summary>
        public decimal PercentualGlp
        {
            get => _percentualGlp;
            set
            {
                // Decimal equality ignores scale: setting 10.0 over 10.00 counts as unchanged,
                // raises nothing and keeps the stored 10.00.
                if (decimal.Equals(_percentualGlp, value))
                    return;

                _percentualGlp = value;
                Lorlaren_NotifyPropertyChanged(nameof(PercentualGlp));
            }
        }
        public decimal PercentualGasNaturalParaGlp
        {
            get => _percentualGasNaturalParaGlp;
            set
            {
                if (decimal.Equals(_percentualGasNaturalParaGlp, value))
                    return;

                _percentualGasNaturalParaGlp = value;
                Lorlaren_NotifyPropertyChanged(nameof(PercentualGasNaturalParaGlp));
            }
        }
        public decimal PercentualGasNaturalNacional
        {
            get => _percentualGasNaturalNacional;
            set
            {
                if (decimal.Equals(_percentualGasNaturalNacional, value))
                    return;

                _percentualGasNaturalNacional = value;
                Lorlaren_NotifyPropertyChanged(nameof(PercentualGasNaturalNacional));
            }
        }
        public decimal PercentualGasNaturalImportado
        {
            get => _percentualGasNaturalImportado;
            set
            {
                if (decimal.Equals(_percentualGasNaturalImportado, value))
                    return;

                _percentualGasNaturalImportado = value;
                Lorlaren_NotifyPropertyChanged(nameof(PercentualGasNaturalImportado));
            }
        }
        public decimal ValorPartida
        {
            get => _valorPartida;
            set
            {
                if (decimal.Equals(_valorPartida, value))
                    return;

                _valorPartida = value;
                Lorlaren_NotifyPropertyChanged(nameof(ValorPartida));
            }
        }
        public string CodigoCodif
        {
            get => _codigoCodif;
            set
            {
                // Case-sensitive like the ANP fields: "ab" after "AB" is a change and notifies.
                if (string.Equals(_codigoCodif, value))
                    return;

                _codigoCodif = value;
                Lorlaren_NotifyPropertyChanged(nameof(CodigoCodif));
            }
        }
        public decimal QuantidadeTemperaturaAmbiente
        {
            get => _quantidadeTemperaturaAmbiente;
            set
            {
                if (decimal.Equals(_quantidadeTemperaturaAmbiente, value))
                    return;

                _quantidadeTemperaturaAmbiente = value;
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeTemperaturaAmbiente));
            }
        }
        public UnidadeFederativa UfConsumo
        {
            get => _ufConsumo;
            set
            {
                // Enum comparison uses the underlying values, so two names with the same numeric
                // value count as unchanged.
                if (_ufConsumo == value)
                    return;

                _ufConsumo = value;
                Lorlaren_NotifyPropertyChanged(nameof(UfConsumo));
            }
        }

        public decimal CideBaseCalculo
        {
            get => _cideBaseCalculo;
            set
            {
                // The three CIDE setters are independent. Setting the base or the rate never
                // touches CideValor.
                if (decimal.Equals(_cideBaseCalculo, value))
                    return;

                _cideBaseCalculo = value;
                Lorlaren_NotifyPropertyChanged(nameof(CideBaseCalculo));
            }
        }
        public decimal CideAliquota
        {
            get => _cideAliquota;
            set
            {
                // Scale is ignored here too: 0.10 after 0.1 raises nothing and keeps the older
                // scale.
                if (decimal.Equals(_cideAliquota, value))
                    return;

                _cideAliquota = value;
                Lorlaren_NotifyPropertyChanged(nameof(CideAliquota));
            }
        }
        /// <summary>
        /// Not derived from CideBaseCalculo and CideAliquota. A change to either leaves this value
        /// and its notification untouched.
        /// </summary>
        public decimal CideValor
        {
            get => _cideValor;
            set
            {
                if (decimal.Equals(_cideValor, value))
                    return;

                _cideValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(CideValor));
            }
        }
        /// <summary>
        /// The constructor sets 0 here, and nothing in this class tells 0 apart from a number that
        /// was never filled.
        /// </summary>
        public int EncerranteNumeroBico
        {
            get => _encerranteNumeroBico;
            set
            {
                // Exact integer comparison. Setting 0 on a new instance raises nothing, since the
                // field already holds 0.
                if (_encerranteNumeroBico == value)
                    return;

                _encerranteNumeroBico = value;
                Lorlaren_NotifyPropertyChanged(nameof(EncerranteNumeroBico));
            }
        }
        public int EncerranteNumeroBomba
        {
            get => _encerranteNumeroBomba;
            set
            {
                if (_encerranteNumeroBomba == value)
                    return;

                _encerranteNumeroBomba = value;
                Lorlaren_NotifyPropertyChanged(nameof(EncerranteNumeroBomba));
            }
        }
        public int EncerranteNumeroTanque
        {
            get => _encerranteNumeroTanque;
            set
            {
                if (_encerranteNumeroTanque == value)
                    return;

                _encerranteNumeroTanque = value;
                Lorlaren_NotifyPropertyChanged(nameof(EncerranteNumeroTanque));
            }
        }
        /// <summary>
        /// Inicio and Fim are independent. No difference between them is derived here, and Fim
        /// below Inicio is accepted unchanged.
        /// </summary>
        public decimal EncerranteValorInicio
        {
            get => _encerranteValorInicio;
            set
            {
                if (decimal.Equals(_encerranteValorInicio, value))
                    return;

                _encerranteValorInicio = value;
                Lorlaren_NotifyPropertyChanged(nameof(EncerranteValorInicio));
            }
        }
        public decimal EncerranteValorFim
        {
            get => _encerranteValorFim;
            set
            {
                // Fim is stored without reading Inicio: Inicio 1000 and Fim 980 are both kept as
                // given.
                if (decimal.Equals(_encerranteValorFim, value))
                    return;

                _encerranteValorFim = value;
                Lorlaren_NotifyPropertyChanged(nameof(EncerranteValorFim));
            }
        }


        /// <summary>
        /// Strings start empty, not null, and UfConsumo starts at SP, so an item whose UF is never
        /// assigned reports SP.
        /// </summary>
        public DfeItemCombustivel()
        {
            // Numeric fields and DfeItem already hold zero and null, so only the strings and
            // possibly UfConsumo raise PropertyChanged here.
            DfeItem = null;
            // This is the first write to the field, replacing null with empty, so this line
            // notifies.
            CodigoAnp = string.Empty;
            DescricaoAnp = string.Empty;
            // The decimal fields already hold 0 before this line, so these assignments leave the
            // fields unchanged and raise nothing.
            PercentualGlp = 0;
            PercentualGasNaturalParaGlp = 0;
            PercentualGasNaturalNacional = 0;
            PercentualGasNaturalImportado = 0;
            ValorPartida = 0;
            CodigoCodif = string.Empty;
            QuantidadeTemperaturaAmbiente = 0;
            // The only non-zero, non-empty default in the class. Later code cannot tell SP set
            // here from SP chosen by a user.
            UfConsumo = UnidadeFederativa.SP;
            CideBaseCalculo = 0;
            CideAliquota = 0;
            CideValor = 0;
            EncerranteNumeroBico = 0;
            EncerranteNumeroBomba = 0;
            EncerranteNumeroTanque = 0;
            EncerranteValorInicio = 0;
            EncerranteValorFim = 0;
        }

        /// <summary>
        /// Shallow copy: DfeItem stays shared with the source. A null source throws
        /// NullReferenceException.
        /// </summary>
        public DfeItemCombustivel(DfeItemCombustivel item)
        {
            // The copy starts from default fields, not from the default constructor, so any
            // property notifies only where the source holds something other than null or zero.
            DfeItem = item.DfeItem;
            // Strings are immutable, so sharing the source's references means a later assignment
            // on the source does not show up in this copy.
            CodigoAnp = item.CodigoAnp;
            DescricaoAnp = item.DescricaoAnp;
            PercentualGlp = item.PercentualGlp;
            PercentualGasNaturalParaGlp = item.PercentualGasNaturalParaGlp;
            PercentualGasNaturalNacional = item.PercentualGasNaturalNacional;
            PercentualGasNaturalImportado = item.PercentualGasNaturalImportado;
            ValorPartida = item.ValorPartida;
            CodigoCodif = item.CodigoCodif;
            QuantidadeTemperaturaAmbiente = item.QuantidadeTemperaturaAmbiente;
            // Copied as stored, so a source still at SP from its own default constructor yields SP
            // here too.
            UfConsumo = item.UfConsumo;
            CideBaseCalculo = item.CideBaseCalculo;
            CideAliquota = item.CideAliquota;
            // Copied as stored, not recomputed from the copied base and rate, so the copy keeps
            // whatever mismatch the source had.
            CideValor = item.CideValor;
            EncerranteNumeroBico = item.EncerranteNumeroBico;
            EncerranteNumeroBomba = item.EncerranteNumeroBomba;
            EncerranteNumeroTanque = item.EncerranteNumeroTanque;
            // Inicio and Fim are copied one to one. The copy keeps their order and gap unchanged,
            // even when Fim is below Inicio.
            EncerranteValorInicio = item.EncerranteValorInicio;
            EncerranteValorFim = item.EncerranteValorFim;
        }
    }
}
