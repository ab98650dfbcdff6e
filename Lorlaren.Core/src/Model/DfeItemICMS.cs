/*
 * Holds the ICMS, FCP, ICMS-ST, retained and effective amounts of one DF-e item as plain stored
 * values. Each value sits behind a property whose setter returns early on an equal value;
 * otherwise it stores the value and passes the property's name to the inherited
 * Lorlaren_NotifyPropertyChanged. No setter computes or checks anything, so bases, rates and
 * amounts stay independent. For example, setting IcmsBaseCalculo to 100 and IcmsAliquota to 18
 * leaves IcmsValor as it was until a caller assigns it. The parameterless constructor resets every
 * property to a neutral default, and the second constructor copies every property from another
 * instance. Both constructors go through the setters, so only assignments that differ from the
 * current field value reach the notification call.
 */
#region Directives
#endregion

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Objeto que representa os tributos ICMS, FCP e ICMS-ST de um item da DF-e.
    /// </summary>
    public sealed class DfeItemIcms : ModelBase
    {
        #region Members
        /// <summary>
        /// Reference back to the owning item. The type is a reference type, since the constructor
        /// assigns it null, so the copy constructor leaves both instances pointing at the same
        /// DfeItem object rather than a duplicate.
        /// </summary>
        private DfeItem _dfeItem;
        private OrigemMercadoriaNF _origemMercadoria;
        /// <summary>
        /// Nullable, so null stands for "no modality chosen" and stays distinct from every member
        /// of DfeDeterminacaoBaseIcms, including one whose underlying value is zero.
        /// </summary>
        private DfeDeterminacaoBaseIcms? _icmsModalidadeBc;
        /// <summary>
        /// The parameterless constructor sets this to string.Empty, not null. The copy constructor
        /// takes whatever the source holds, null included.
        /// </summary>
        private string _icmsCstCsonsn;
        /// <summary>
        /// Like every decimal field here, no range is enforced. Negative values, or values above
        /// 100 in the percentage fields, are stored exactly as given.
        /// </summary>
        private decimal _icmsReducao;
        private decimal _icmsBaseCalculo;
        private decimal _icmsAliquota;
        private decimal _icmsValor;
        private decimal _icmsCreditoSnAliquota;
        private decimal _icmsCreditoSnValor;
        private decimal _icmsDiferimentoAliquota;
        private decimal _icmsDiferimentoValor;
        /// <summary>
        /// Nullable like the two modality fields, so null means no reason is recorded, as opposed
        /// to any member of DfeMotivoDesoneracaoIcms.
        /// </summary>
        private DfeMotivoDesoneracaoIcms? _motivoDesoneracao;
        private decimal _icmsValorDesonerado;
        private decimal _icmsSubstituidoValor;
        /// <summary>
        /// Kept separate from _icmsModalidadeBc and of a different enum type, so the ST modality
        /// can be null while the ICMS modality is set, or the other way round.
        /// </summary>
        private DfeDeterminacaoBaseIcmsSt? _icmsStModalidadeBc;
        private decimal _icmsStIva;
        private decimal _icmsStReducao;
        private decimal _icmsStBaseCalculo;
        private decimal _icmsStAliquota;
        private decimal _icmsStValor;
        /// <summary>
        /// Retained-ST figures are stored apart from the current ST figures above, and nothing here
        /// keeps the two groups consistent with each other.
        /// </summary>
        private decimal _icmsStRetidoBaseCalculo;
        private decimal _icmsStRetidoValor;
        /// <summary>
        /// The effective-ICMS group repeats the reduction, base, rate and amount pattern of the
        /// regular ICMS fields without being derived from them.
        /// </summary>
        private decimal _icmsEfetivoReducao;
        private decimal _icmsEfetivoBaseCalculo;
        private decimal _icmsEfetivoAliquota;
        private decimal _icmsEfetivoValor;
        /// <summary>
        /// The FCP, FCP-ST and retained FCP-ST groups each hold their own base, rate and amount.
        /// None of them is computed from the ICMS values.
        /// </summary>
        private decimal _fcpBaseCalculo;
        private decimal _fcpAliquota;
        private decimal _fcpValor;
        private decimal _fcpStBaseCalculo;
        private decimal _fcpStAliquota;
        private decimal _fcpStValor;
        private decimal _pst;
        private decimal _fcpStRetidoBaseCalculo;
        private decimal _fcpStRetidoAliquota;
        private decimal _fcpStRetidoValor;
        #endregion

        #region Properties
        /// <summary>
        /// Item da DF-e ao qual este objeto refere-se.
        /// </summary>
        public DfeItem DfeItem
        {
            get => this._dfeItem;
            set
            {
                // Static object.Equals is used because either side may be null. Two nulls count as
                // equal and return early, and a null on one side counts as different without
                // throwing. For two non-null objects it defers to DfeItem's own Equals.
                if (Equals(this._dfeItem, value)) return;
                this._dfeItem = value;
                // Runs only after the field holds the new value, so anything reading DfeItem in
                // response to the notification sees the new reference.
                this.Lorlaren_NotifyPropertyChanged(nameof(this.DfeItem));
            }
        }

        /// <summary>
        /// Origem da mercadoria do item.
        /// </summary>
        public OrigemMercadoriaNF OrigemMercadoria
        {
            get => this._origemMercadoria;
            set
            {
                // Enum == compares underlying values. Assigning a member that shares its numeric
                // value with the current one returns early.
                if (this._origemMercadoria == value) return;
                this._origemMercadoria = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.OrigemMercadoria));
            }
        }

        /// <summary>
        /// Modalidade de determinação da BC ICMS.
        /// </summary>
        public DfeDeterminacaoBaseIcms? IcmsModalidadeBc
        {
            get => this._icmsModalidadeBc;
            set
            {
                // With nullable operands, the lifted == treats null == null as true and null
                // against any member as false. Moving from null to a member, or back to null,
                // always reaches the notification call.
                if (this._icmsModalidadeBc == value) return;
                this._icmsModalidadeBc = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.IcmsModalidadeBc));
            }
        }

        /// <summary>
        /// Código da Situação Tributária do ICMS.
        /// </summary>
        public string IcmsCstCsonsn
        {
            get => this._icmsCstCsonsn;
            set
            {
                // String == compares content ordinally, so an equal string held in a different
                // instance returns early. Null and string.Empty are different, so going from one
                // to the other notifies.
                if (this._icmsCstCsonsn == value) return;
                this._icmsCstCsonsn = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.IcmsCstCsonsn));
            }
        }

        /// <summary>
        /// Percentual de redução na BC ICMS.
        /// </summary>
        public decimal IcmsReducao
        {
            get => this._icmsReducao;
            set
            {
                // Decimal equality ignores scale. If the field holds 5.0m and 5.00m is assigned,
                // the setter returns early and raises no notification. The stored value keeps its
                // single decimal place, so ToString() still gives "5.0".
                if (this._icmsReducao == value) return;
                this._icmsReducao = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.IcmsReducao));
            }
        }

        /// <summary>
        /// Base de cálculo do ICMS.
        /// </summary>
        public decimal IcmsBaseCalculo
        {
            get => this._icmsBaseCalculo;
            set
            {
                if (this._icmsBaseCalculo == value) return;
                // Storing a new base does not apply IcmsReducao or IcmsAliquota. IcmsValor changes
                // only when it is assigned directly.
                this._icmsBaseCalculo = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.IcmsBaseCalculo));
            }
        }

        /// <summary>
        /// Alíquota do ICMS.
        /// </summary>
        public decimal IcmsAliquota
        {
            get => this._icmsAliquota;
            set
            {
                if (this._icmsAliquota == value) return;
                this._icmsAliquota = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.IcmsAliquota));
            }
        }

        /// <summary>
        /// Valor do ICMS.
        /// </summary>
        public decimal IcmsValor
        {
            get => this._icmsValor;
            set
            {
                if (this._icmsValor == value) return;
                this._icmsValor = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.IcmsValor));
            }
        }

        /// <summary>
        /// Alíquota Aproveitamento Simples Nacional.
        /// </summary>
        public decimal IcmsCreditoSnAliquota
        {
            get => this._icmsCreditoSnAliquota;
            set
            {
                if (this._icmsCreditoSnAliquota == value) return;
                // Stored apart from IcmsAliquota. Changing one never alters the other.
                this._icmsCreditoSnAliquota = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.IcmsCreditoSnAliquota));
            }
        }

        /// <summary>
        /// Valor de Aproveitamento Simples Nacional.
        /// </summary>
        public decimal IcmsCreditoSnValor
        {
            get => this._icmsCreditoSnValor;
            set
            {
                if (this._icmsCreditoSnValor == value) return;
                this._icmsCreditoSnValor = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.IcmsCreditoSnValor));
            }
        }

        /// <summary>
        /// Percentual do Diferimento do ICMS.
        /// </summary>
        public decimal IcmsDiferimentoAliquota
        {
            get => this._icmsDiferimentoAliquota;
            set
            {
                if (this._icmsDiferimentoAliquota == value) return;
                // The deferral percentage and IcmsDiferimentoValor are independent fields;
                // assigning one leaves the other as it was.
                this._icmsDiferimentoAliquota = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.IcmsDiferimentoAliquota));
            }
        }

        /// <summary>
        /// Valor do ICMS diferido.
        /// </summary>
        public decimal IcmsDiferimentoValor
        {
            get => this._icmsDiferimentoValor;
            set
            {
                if (this._icmsDiferimentoValor == value) return;
                this._icmsDiferimentoValor = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.IcmsDiferimentoValor));
            }
        }

        /// <summary>
        /// Motivo da desoneração do ICMS.
        /// </summary>
        public DfeMotivoDesoneracaoIcms? MotivoDesoneracao
        {
            get => this._motivoDesoneracao;
            set
            {
                if (this._motivoDesoneracao == value) return;
                this._motivoDesoneracao = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.MotivoDesoneracao));
            }
        }

        /// <summary>
        /// Valor do ICMS desonerado.
        /// </summary>
        public decimal IcmsValorDesonerado
        {
            get => this._icmsValorDesonerado;
            set
            {
                if (this._icmsValorDesonerado == value) return;
                // Holds only the amount. The matching reason lives in MotivoDesoneracao, and
                // either can be set while the other stays at its default.
                this._icmsValorDesonerado = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.IcmsValorDesonerado));
            }
        }

        /// <summary>
        /// Valor total do ICMS por substituição.
        /// </summary>
        public decimal IcmsSubstituidoValor
        {
            get => this._icmsSubstituidoValor;
            set
            {
                if (this._icmsSubstituidoValor == value) return;
                this._icmsSubstituidoValor = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.IcmsSubstituidoValor));
            }
        }

        /// <summary>
        /// Modalidade de determinação da BC ICMS-ST.
        /// </summary>
        public DfeDeterminacaoBaseIcmsSt? IcmsStModalidadeBc
        {
            get => this._icmsStModalidadeBc;
            set
            {
                if (this._icmsStModalidadeBc == value) return;
                this._icmsStModalidadeBc = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.IcmsStModalidadeBc));
            }
        }

        /// <summary>
        /// Percentual de Valor Agregado do ICMS-ST.
        /// </summary>
        public decimal IcmsStIva
        {
            get => this._icmsStIva;
            set
            {
                if (this._icmsStIva == value) return;
                // No ST base is derived from this percentage here. IcmsStBaseCalculo changes only
                // when assigned.
                this._icmsStIva = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.IcmsStIva));
            }
        }

        /// <summary>
        /// Percentual de redução na BC ICMS-ST.
        /// </summary>
        public decimal IcmsStReducao
        {
            get => this._icmsStReducao;
            set
            {
                if (this._icmsStReducao == value) return;
                this._icmsStReducao = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.IcmsStReducao));
            }
        }

        /// <summary>
        /// Base de cálculo do ICMS-ST.
        /// </summary>
        public decimal IcmsStBaseCalculo
        {
            get => this._icmsStBaseCalculo;
            set
            {
                if (this._icmsStBaseCalculo == value) return;
                // Same early-return rule as the other decimals: 0m and 0.00m compare equal, so
                // switching between them is silent.
                this._icmsStBaseCalculo = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.IcmsStBaseCalculo));
            }
        }

        /// <summary>
        /// Alíquota do ICMS-ST
        /// </summary>
        public decimal IcmsStAliquota
        {
            get => this._icmsStAliquota;
            set
            {
                if (this._icmsStAliquota == value) return;
                this._icmsStAliquota = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.IcmsStAliquota));
            }
        }

        /// <summary>
        /// Valor do ICMS-ST.
        /// </summary>
        public decimal IcmsStValor
        {
            get => this._icmsStValor;
            set
            {
                if (this._icmsStValor == value) return;
                this._icmsStValor = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.IcmsStValor));
            }
        }

        /// <summary>
        /// Base de cálculo STRetido.
        /// </summary>
        public decimal IcmsStRetidoBaseCalculo
        {
            get => this._icmsStRetidoBaseCalculo;
            set
            {
                if (this._icmsStRetidoBaseCalculo == value) return;
                // Retained-ST base and IcmsStRetidoValor are updated one at a time. Each
                // assignment that differs reaches the notification call on its own, so observers
                // can see the pair in a mixed state between the two calls.
                this._icmsStRetidoBaseCalculo = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.IcmsStRetidoBaseCalculo));
            }
        }

        /// <summary>
        /// Valor do ICMSSTRetido.
        /// </summary>
        public decimal IcmsStRetidoValor
        {
            get => this._icmsStRetidoValor;
            set
            {
                if (this._icmsStRetidoValor == value) return;
                this._icmsStRetidoValor = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.IcmsStRetidoValor));
            }
        }

        /// <summary>
        /// Percentual de redução da base de cálculo efetiva do ICMS.
        /// </summary>
        public decimal IcmsEfetivoReducao
        {
            get => this._icmsEfetivoReducao;
            set
            {
                if (this._icmsEfetivoReducao == value) return;
                this._icmsEfetivoReducao = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.IcmsEfetivoReducao));
            }
        }

        /// <summary>
        /// Base de cálculo efetiva do ICMS.
        /// </summary>
        public decimal IcmsEfetivoBaseCalculo
        {
            get => this._icmsEfetivoBaseCalculo;
            set
            {
                if (this._icmsEfetivoBaseCalculo == value) return;
                // Stored without reference to IcmsBaseCalculo, even when both describe the same
                // operation.
                this._icmsEfetivoBaseCalculo = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.IcmsEfetivoBaseCalculo));
            }
        }

        /// <summary>
        /// Alíquota efetiva do ICMS.
        /// </summary>
        public decimal IcmsEfetivoAliquota
        {
            get => this._icmsEfetivoAliquota;
            set
            {
                if (this._icmsEfetivoAliquota == value) return;
                this._icmsEfetivoAliquota = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.IcmsEfetivoAliquota));
            }
        }

        /// <summary>
        /// Valor efetivo do ICMS.
        /// </summary>
        public decimal IcmsEfetivoValor
        {
            get => this._icmsEfetivoValor;
            set
            {
                if (this._icmsEfetivoValor == value) return;
                this._icmsEfetivoValor = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.IcmsEfetivoValor));
            }
        }

        /// <summary>
        /// Base de cálculo do FCP.
        /// </summary>
        public decimal FcpBaseCalculo
        {
            get => this._fcpBaseCalculo;
            set
            {
                if (this._fcpBaseCalculo == value) return;
                // FcpValor is not recomputed here. A caller that changes the base or FcpAliquota
                // sees the old FcpValor until it assigns a new one.
                this._fcpBaseCalculo = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.FcpBaseCalculo));
            }
        }

        /// <summary>
        /// Alíquota do FCP.
        /// </summary>
        public decimal FcpAliquota
        {
            get => this._fcpAliquota;
            set
            {
                if (this._fcpAliquota == value) return;
                this._fcpAliquota = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.FcpAliquota));
            }
        }

        /// <summary>
        /// Valor do FCP.
        /// </summary>
        public decimal FcpValor
        {
            get => this._fcpValor;
            set
            {
                if (this._fcpValor == value) return;
                this._fcpValor = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.FcpValor));
            }
        }

        /// <summary>
        /// Base de cálculo do FCP-ST.
        /// </summary>
        public decimal FcpStBaseCalculo
        {
            get => this._fcpStBaseCalculo;
            set
            {
                if (this._fcpStBaseCalculo == value) return;
                // The FCP-ST base is independent of IcmsStBaseCalculo. The two may hold different
                // numbers.
                this._fcpStBaseCalculo = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.FcpStBaseCalculo));
            }
        }

        /// <summary>
        /// Alíquota do FCP-ST.
        /// </summary>
        public decimal FcpStAliquota
        {
            get => this._fcpStAliquota;
            set
            {
                if (this._fcpStAliquota == value) return;
                this._fcpStAliquota = value; 
                this.Lorlaren_NotifyPropertyChanged(nameof(this.FcpStAliquota));
            }
        }

        /// <summary>
        /// Valor do FCPST.
        /// </summary>
        public decimal FcpStValor
        {
            get => this._fcpStValor;
            set
            {
                if (this._fcpStValor == value) return;
                this._fcpStValor = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.FcpStValor));
            }
        }

        /// <summary>
        /// Alíquota suportada pelo Tomador do Serviço.
        /// </summary>
        public decimal Pst
        {
            get => this._pst;
            set
            {
                if (this._pst == value) return;
                this._pst = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.Pst));
            }
        }

        /// <summary>
        /// Base de cálculo do FCP-ST retido.
        /// </summary>
        public decimal FcpStRetidoBaseCalculo
        {
            get => this._fcpStRetidoBaseCalculo;
            set
            {
                if (this._fcpStRetidoBaseCalculo == value) return;
                // Retained FCP-ST values follow the same pattern as the current FCP-ST group:
                // three independent decimals with no link between them.
                this._fcpStRetidoBaseCalculo = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.FcpStRetidoBaseCalculo));
            }
        }

        /// <summary>
        /// Alíquota do FCP-ST retido.
        /// </summary>
        public decimal FcpStRetidoAliquota
        {
            get => this._fcpStRetidoAliquota;
            set
            {
                if (this._fcpStRetidoAliquota == value) return;
                this._fcpStRetidoAliquota = value; 
                this.Lorlaren_NotifyPropertyChanged(nameof(this.FcpStRetidoAliquota));
            }
        }

        /// <summary>
        /// Valor do FCP-ST retido.
        /// </summary>
        public decimal FcpStRetidoValor
        {
            get => this._fcpStRetidoValor;
            set
            {
                if (this._fcpStRetidoValor == value) return;
                this._fcpStRetidoValor = value; 
                this.Lorlaren_NotifyPropertyChanged(nameof(this.FcpStRetidoValor));
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Inicializa uma nova instância da classe <see cref="DfeItemIcms"/>.
        /// </summary>
        public DfeItemIcms()
        {
            // Every property is assigned through its setter. The fields already hold null, zero or
            // the enum's default when this runs, so most of these assignments match the current
            // value and return early without notification.
            this.DfeItem = null;
            // The enum is assigned explicitly so a new instance starts from this origin. The
            // notification call runs only if Nacional differs from the field's default value.
            this.OrigemMercadoria = OrigemMercadoriaNF.Nacional;
            this.IcmsModalidadeBc = null;
            // The field starts out null, so this assignment differs and reaches the notification
            // call during construction.
            this.IcmsCstCsonsn = string.Empty;
            // A chained assignment runs right to left. IcmsValor is set to 0 first, then
            // IcmsAliquota, IcmsBaseCalculo and IcmsReducao, each through its own setter and each
            // receiving the assigned value 0m rather than a value read back from a getter.
            this.IcmsReducao = this.IcmsBaseCalculo = this.IcmsAliquota = this.IcmsValor = 0;
            this.IcmsCreditoSnAliquota = this.IcmsCreditoSnValor = 0;
            this.IcmsDiferimentoAliquota = this.IcmsDiferimentoValor = 0;
            // Reset to null rather than to an enum member, so a fresh instance records no
            // desoneração reason.
            this.MotivoDesoneracao = null;
            this.IcmsValorDesonerado = 0;
            this.IcmsSubstituidoValor = 0;
            // Left null for the same reason as IcmsModalidadeBc above, so neither modality looks
            // chosen on a new instance.
            this.IcmsStModalidadeBc = null;
            this.IcmsStIva = this.IcmsStReducao = 0;
            this.IcmsStBaseCalculo = this.IcmsStAliquota = this.IcmsStValor = 0;
            this.IcmsStRetidoBaseCalculo = this.IcmsStRetidoValor = 0;
            this.IcmsEfetivoReducao = this.IcmsEfetivoBaseCalculo = this.IcmsEfetivoAliquota = this.IcmsEfetivoValor = 0;
            this.FcpBaseCalculo = this.FcpAliquota = this.FcpValor = 0;
            this.FcpStBaseCalculo = this.FcpStAliquota = this.FcpStValor = 0;
            this.Pst = 0;
            // After this line each of the 37 fields has been assigned once. A new field needs a
            // reset here and a copy in the constructor below, or the two constructors would start
            // from different states.
            this.FcpStRetidoBaseCalculo = this.FcpStRetidoAliquota = this.FcpStRetidoValor = 0;
        }

        /// <summary>
        /// Inicializa uma nova instância da classe <see cref="DfeItemIcms"/>.
        /// </summary>
        public DfeItemIcms(DfeItemIcms icms)
        {
            // Reading icms.DfeItem is the first member access, so a null argument throws
            // NullReferenceException before any property of the new instance changes. The
            // reference is copied, not cloned, so both instances share one DfeItem.
            this.DfeItem = icms.DfeItem;
            // This constructor does not chain to the parameterless one, so each comparison is
            // against the type default. OrigemMercadoria is compared with the enum's zero value,
            // IcmsCstCsonsn with null, and a notification follows each source value that differs.
            this.OrigemMercadoria = icms.OrigemMercadoria;
            // Nullable values are copied as they stand, so a null modality in the source stays
            // null here.
            this.IcmsModalidadeBc = icms.IcmsModalidadeBc;
            this.IcmsCstCsonsn = icms.IcmsCstCsonsn;
            // Decimals are value types, so each copied number is independent of the source
            // afterwards. If the source holds 0.00m, the setter finds it equal to the field's
            // default 0m and returns early, so the copy keeps 0 with no decimal places.
            this.IcmsReducao = icms.IcmsReducao;
            this.IcmsBaseCalculo = icms.IcmsBaseCalculo;
            this.IcmsAliquota = icms.IcmsAliquota;
            this.IcmsValor = icms.IcmsValor;
            this.IcmsCreditoSnAliquota = icms.IcmsCreditoSnAliquota;
            this.IcmsCreditoSnValor = icms.IcmsCreditoSnValor;
            this.IcmsDiferimentoAliquota = icms.IcmsDiferimentoAliquota;
            this.IcmsDiferimentoValor = icms.IcmsDiferimentoValor;
            this.MotivoDesoneracao = icms.MotivoDesoneracao;
            this.IcmsValorDesonerado = icms.IcmsValorDesonerado;
            this.IcmsSubstituidoValor = icms.IcmsSubstituidoValor;
            // The ST modality is copied independently of IcmsModalidadeBc, preserving whichever
            // combination of null and set values the source had.
            this.IcmsStModalidadeBc = icms.IcmsStModalidadeBc;
            this.IcmsStIva = icms.IcmsStIva;
            this.IcmsStReducao = icms.IcmsStReducao;
            this.IcmsStBaseCalculo = icms.IcmsStBaseCalculo;
            this.IcmsStAliquota = icms.IcmsStAliquota;
            this.IcmsStValor = icms.IcmsStValor;
            this.IcmsStRetidoBaseCalculo = icms.IcmsStRetidoBaseCalculo;
            this.IcmsStRetidoValor = icms.IcmsStRetidoValor;
            // The effective-ICMS group is copied field by field like the rest. Nothing is
            // recalculated, so any mismatch between base, rate and amount in the source carries
            // over unchanged.
            this.IcmsEfetivoReducao = icms.IcmsEfetivoReducao;
            this.IcmsEfetivoBaseCalculo = icms.IcmsEfetivoBaseCalculo;
            this.IcmsEfetivoAliquota = icms.IcmsEfetivoAliquota;
            this.IcmsEfetivoValor = icms.IcmsEfetivoValor;
            this.FcpBaseCalculo = icms.FcpBaseCalculo;
            this.FcpAliquota = icms.FcpAliquota;
            this.FcpValor = icms.FcpValor;
            this.FcpStBaseCalculo = icms.FcpStBaseCalculo;
            this.FcpStAliquota = icms.FcpStAliquota;
            this.FcpStValor = icms.FcpStValor;
            this.Pst = icms.Pst;
            this.FcpStRetidoBaseCalculo = icms.FcpStRetidoBaseCalculo;
            this.FcpStRetidoAliquota = icms.FcpStRetidoAliquota;
            // Every field declared above has now been copied once, in declaration order. The new
            // instance is independent of icms except for the shared DfeItem reference.
            this.FcpStRetidoValor = icms.FcpStRetidoValor;
        }
        #endregion
    }
}
