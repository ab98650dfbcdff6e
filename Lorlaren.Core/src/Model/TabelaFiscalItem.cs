/*
 * Holds one row of fiscal settings that ties a TabelaFiscal and a NaturezaOperacao to the tax
 * values for one Uf, an optional regime and an optional ICMS contributor type. Those values are a
 * CFOP, ICMS and ST rates, FCP rates, IPI, PIS and COFINS codes and rates, and an IBS/CBS group.
 * Every property follows one pattern: its setter compares the incoming value with the private
 * backing field, and only when they differ does it store the value and call the inherited
 * Lorlaren_NotifyPropertyChanged with the property's name. The constructor and Clonar both assign
 * through those same setters rather than the fields, so each raises notices only for values that
 * actually change. Nothing here derives one rate from another; the class only stores and announces
 * what its callers set.
 */
using System;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Representa um item da tabela fiscal, associando uma Natureza de Operação a uma Tabela Fiscal.
    /// Cada item pode definir um tipo diferente de CFOP (ou outro dado fiscal) para cada regime tributário.
    /// </summary>
    public sealed class TabelaFiscalItem : ModelBase
    {
        /// <summary>
        /// Identity and ownership of the row. The constructor gives _tabela and _natureza fresh
        /// objects, so they are null only if a caller later assigns null, which the setters accept.
        /// </summary>
        private int _id;
        private int? _idEmpresa;
        private TabelaFiscal _tabela;
        private NaturezaOperacao _natureza;

        /// <summary>
        /// These fields describe where the row applies. _uf always holds an enum value, while
        /// _regimeTributario and _contribuinteIcms may be null, and null is their constructor
        /// default.
        /// </summary>
        private UnidadeFederativa _uf;
        private RegimeTributario? _regimeTributario;
        private ContribuinteIcms? _contribuinteIcms;
        /// <summary>
        /// Kept as a plain int with no range check in the setter; 0 is the constructor's default.
        /// </summary>
        private int _cfop;

        /// <summary>
        /// In the ICMS block, codes and reasons are strings compared ordinally and every rate or
        /// percentage is a decimal compared by numeric value. No setter checks ranges, so negative
        /// values or values above 100 are stored as given.
        /// </summary>
        private string _icmsCst;
        private decimal _icmsReducao;
        private decimal _icmsAliquota;
        private decimal _icmsAliquotaInterna;
        private string _icmsMotivoDesoneracao;
        private decimal _icmsAliquotaDiferimento;
        private decimal _icmsCredito;
        private decimal _icmsAliquotaRetido;
        private decimal _icmsStIva;
        private decimal _icmsStReducao;
        private decimal _icmsStAliquota;
        private decimal _fcp;
        private decimal _fcpSt;
        private decimal _fcpInterno;
        private decimal _fcpStInterno;
        private decimal _pSt;
        private decimal _icmsEfetivoReducao;
        private decimal _icmsEfetivoAliquota;

        /// <summary>
        /// IPI values follow the same split: string codes compared ordinally and a decimal rate.
        /// </summary>
        private string _ipiCst;
        private string _ipiEnquadramento;
        private decimal _ipiAliquota;

        /// <summary>
        /// PIS uses one string code and one decimal rate.
        /// </summary>
        private string _pisCst;
        private decimal _pisAliquota;

        /// <summary>
        /// COFINS mirrors the PIS pair.
        /// </summary>
        private string _cofinsCst;
        private decimal _cofinsAliquota;

        /// <summary>
        /// Unlike the string CST codes above, the IBS/CBS code and classification are ints, so they
        /// cannot hold leading zeros or letters.
        /// </summary>
        private int _ibsCbsCst;
        private int _ibsCbsClassTrib;
        /// <summary>
        /// The UF, municipal and CBS groups each keep a base rate beside deferral, reduction and
        /// effective rates. The class never computes the effective value from the others, so any
        /// relation between them is up to whoever sets them.
        /// </summary>
        private decimal _ibsUfAliquota;
        private decimal _ibsUfDiferimentoAliquota;
        private decimal _ibsUfReducaoAliquota;
        private decimal _ibsUfEfetivaAliquota;
        private decimal _ibsMunAliquota;
        private decimal _ibsMunDiferimentoAliquota;
        private decimal _ibsMunReducaoAliquota;
        private decimal _ibsMunEfetivaAliquota;
        private decimal _cbsAliquota;
        private decimal _cbsReducaoAliquota;
        private decimal _cbsDiferimentoAliquota;
        private decimal _cbsEfetivaAliquota;

        /// <summary>
        /// Four more IBS and CBS decimals, with the same compare-then-notify setters and a zero
        /// default.
        /// </summary>
        private decimal _ibsMonoAdRem;
        private decimal _cbsMonoAdRem;
        private decimal _ibsMonoRetAdRem;
        private decimal _cbsMonoRetAdRem;

        /// <summary>
        /// Chave primária do registro.
        /// </summary>
        public int Id
        {
            get { return _id; }
            set
            {
                // Plain int comparison: assigning the Id the property already holds raises
                // nothing, and a real change such as 0 to 15 raises one notice.
                if (this._id != value)
                {
                    this._id = value;
                    Lorlaren_NotifyPropertyChanged(nameof(Id));
                }
            }
        }

        /// <summary>
        /// Empresa dona das informações tributárias/fiscais.
        /// </summary>
        public int? IdEmpresa
        {
            get { return _idEmpresa; }
            set
            {
                // object.Equals on int? treats two nulls as equal, so clearing an already-null
                // IdEmpresa is silent, while going from null to 3 or from 3 to null notifies.
                if (object.Equals(this._idEmpresa, value) == false)
                {
                    this._idEmpresa = value;
                    Lorlaren_NotifyPropertyChanged(nameof(IdEmpresa));
                }
            }
        }

        /// <summary>
        /// Tabela fiscal mãe na qual este item está inserido.
        /// </summary>
        public TabelaFiscal Tabela
        {
            get { return _tabela; }
            set
            {
                // object.Equals first checks for the same reference, then returns false if either
                // side is null, and otherwise calls the instance's own Equals. Whether a different
                // but equal TabelaFiscal counts as a change therefore depends on how TabelaFiscal
                // defines Equals.
                if (object.Equals(this._tabela, value) == false)
                {
                    this._tabela = value;
                    Lorlaren_NotifyPropertyChanged(nameof(Tabela));
                }
            }
        }

        /// <summary>
        /// Natureza de Operação à qual este item pertence.
        /// </summary>
        public NaturezaOperacao Natureza
        {
            get { return _natureza; }
            set
            {
                // Same rule as Tabela, resting on NaturezaOperacao's Equals; assigning null over
                // an existing object always notifies.
                if (object.Equals(this._natureza, value) == false)
                {
                    this._natureza = value;
                    Lorlaren_NotifyPropertyChanged(nameof(Natureza));
                }
            }
        }

        /// <summary>
        /// Unidade federativa para a qual este item de tabela fiscal é válido.
        /// </summary>
        public UnidadeFederativa Uf
        {
            get { return _uf; }
            set
            {
                // Enum values compare by their underlying number, so reassigning the current state
                // is silent.
                if (this._uf != value)
                {
                    this._uf = value;
                    Lorlaren_NotifyPropertyChanged(nameof(Uf));
                }
            }
        }

        /// <summary>
        /// Regime Tributário para o qual este item de tabela fiscal é válido.
        /// </summary>
        public RegimeTributario? RegimeTributario
        {
            get { return _regimeTributario; }
            set
            {
                // Nullable.Equals treats two nulls as equal and a null against a value as
                // different, so moving from null to a regime or back always notifies.
                if (Nullable.Equals(this._regimeTributario, value) == false)
                {
                    this._regimeTributario = value;
                    Lorlaren_NotifyPropertyChanged(nameof(RegimeTributario));
                }
            }
        }

        /// <summary>
        /// Contribuinte ICMS para o qual este item de tabela fiscal é válido.
        /// </summary>
        public ContribuinteIcms? ContribuinteIcms
        {
            get { return _contribuinteIcms; }
            set
            {
                // Same Nullable.Equals rule as RegimeTributario; a null here is stored and
                // reported like any other change.
                if (Nullable.Equals(this._contribuinteIcms, value) == false)
                {
                    this._contribuinteIcms = value;
                    Lorlaren_NotifyPropertyChanged(nameof(ContribuinteIcms));
                }
            }
        }

        /// <summary>
        /// Código Fiscal de Operações e Prestações (CFOP).
        /// </summary>
        public int Cfop
        {
            get { return _cfop; }
            set
            {
                // Any int is accepted, including 0 or a negative number; only a differing value is
                // stored.
                if (this._cfop != value)
                {
                    this._cfop = value;
                    Lorlaren_NotifyPropertyChanged(nameof(Cfop));
                }
            }
        }

        /// <summary>
        /// Código de Situação Tributária do ICMS (CST).
        /// </summary>
        public string IcmsCst
        {
            get { return _icmsCst; }
            set
            {
                // The comparison is ordinal and case-sensitive: "00" over "00" raises nothing, but
                // null and string.Empty count as different, as do "a" and "A".
                if (string.Equals(this._icmsCst, value, StringComparison.Ordinal) == false)
                {
                    this._icmsCst = value;
                    Lorlaren_NotifyPropertyChanged(nameof(IcmsCst));
                }
            }
        }

        /// <summary>
        /// Percentual de Redução da Base de Cálculo do ICMS.
        /// </summary>
        public decimal IcmsReducao
        {
            get { return _icmsReducao; }
            set
            {
                // decimal.Equals compares numeric value and ignores scale. If the field holds
                // 12.0m and 12.00m is assigned, the two are equal, so the field keeps 12.0m and no
                // notice is raised.
                if (decimal.Equals(this._icmsReducao, value) == false)
                {
                    this._icmsReducao = value;
                    Lorlaren_NotifyPropertyChanged(nameof(IcmsReducao));
                }
            }
        }

        /// <summary>
        /// Alíquota aplicada do ICMS próprio.
        /// </summary>
        public decimal IcmsAliquota
        {
            get { return _icmsAliquota; }
            set
            {
                if (decimal.Equals(this._icmsAliquota, value) == false)
                {
                    this._icmsAliquota = value;
                    Lorlaren_NotifyPropertyChanged(nameof(IcmsAliquota));
                }
            }
        }

        /// <summary>
        /// Alíquota interna do ICMS.
        /// </summary>
        public decimal IcmsAliquotaInterna
        {
            get { return _icmsAliquotaInterna; }
            set
            {
                if (decimal.Equals(this._icmsAliquotaInterna, value) == false)
                {
                    this._icmsAliquotaInterna = value;
                    Lorlaren_NotifyPropertyChanged(nameof(IcmsAliquotaInterna));
                }
            }
        }

        /// <summary>
        /// Motivo da desoneração do ICMS.
        /// </summary>
        public string IcmsMotivoDesoneracao
        {
            get { return _icmsMotivoDesoneracao; }
            set
            {
                // Compared ordinally like IcmsCst; the constructor starts it as string.Empty, not
                // null.
                if (string.Equals(this._icmsMotivoDesoneracao, value, StringComparison.Ordinal) == false)
                {
                    this._icmsMotivoDesoneracao = value;
                    Lorlaren_NotifyPropertyChanged(nameof(IcmsMotivoDesoneracao));
                }
            }
        }

        /// <summary>
        /// Alíquota do ICMS diferido.
        /// </summary>
        public decimal IcmsAliquotaDiferimento
        {
            get { return _icmsAliquotaDiferimento; }
            set
            {
                if (decimal.Equals(this._icmsAliquotaDiferimento, value) == false)
                {
                    this._icmsAliquotaDiferimento = value;
                    Lorlaren_NotifyPropertyChanged(nameof(IcmsAliquotaDiferimento));
                }
            }
        }

        /// <summary>
        /// Alíquota do crédito de ICMS a ser descontado do total devido.
        /// </summary>
        public decimal IcmsCredito
        {
            get { return _icmsCredito; }
            set
            {
                // Stored as given with the usual decimal guard; nothing here subtracts it from any
                // total.
                if (decimal.Equals(this._icmsCredito, value) == false)
                {
                    this._icmsCredito = value;
                    Lorlaren_NotifyPropertyChanged(nameof(IcmsCredito));
                }
            }
        }

        /// <summary>
        /// Alíquota do ICMS retido na operação dentro da substituição tributária.
        /// </summary>
        public decimal IcmsAliquotaRetido
        {
            get { return _icmsAliquotaRetido; }
            set
            {
                if (decimal.Equals(this._icmsAliquotaRetido, value) == false)
                {
                    this._icmsAliquotaRetido = value;
                    Lorlaren_NotifyPropertyChanged(nameof(IcmsAliquotaRetido));
                }
            }
        }

        /// <summary>
        /// Margem de Valor Agregado (IVA) da Substituição Tributária.
        /// </summary>
        public decimal IcmsStIva
        {
            get { return _icmsStIva; }
            set
            {
                // A value of 0 is the constructor default and is stored like any other; the setter
                // does not treat zero as "unset".
                if (decimal.Equals(this._icmsStIva, value) == false)
                {
                    this._icmsStIva = value;
                    Lorlaren_NotifyPropertyChanged(nameof(IcmsStIva));
                }
            }
        }

        /// <summary>
        /// Percentual de redução da Base de Cálculo da Substituição Tributária.
        /// </summary>
        public decimal IcmsStReducao
        {
            get { return _icmsStReducao; }
            set
            {
                if (decimal.Equals(this._icmsStReducao, value) == false)
                {
                    this._icmsStReducao = value;
                    Lorlaren_NotifyPropertyChanged(nameof(IcmsStReducao));
                }
            }
        }

        /// <summary>
        /// Alíquota do ICMS dentro da substituição tributária.
        /// </summary>
        public decimal IcmsStAliquota
        {
            get { return _icmsStAliquota; }
            set
            {
                if (decimal.Equals(this._icmsStAliquota, value) == false)
                {
                    this._icmsStAliquota = value;
                    Lorlaren_NotifyPropertyChanged(nameof(IcmsStAliquota));
                }
            }
        }

        /// <summary>
        /// Alíquota de recolhimento do Fundo de Combate à Pobreza.
        /// </summary>
        public decimal Fcp
        {
            get { return _fcp; }
            set
            {
                if (decimal.Equals(this._fcp, value) == false)
                {
                    this._fcp = value;
                    Lorlaren_NotifyPropertyChanged(nameof(Fcp));
                }
            }
        }

        /// <summary>
        /// Alíquota de recolhimento do Fundo de Combate à Pobreza dentro do ICMS ST.
        /// </summary>
        public decimal FcpSt
        {
            get { return _fcpSt; }
            set
            {
                // The FCP rates are four independent fields; setting one never changes another.
                if (decimal.Equals(this._fcpSt, value) == false)
                {
                    this._fcpSt = value;
                    Lorlaren_NotifyPropertyChanged(nameof(FcpSt));
                }
            }
        }

        /// <summary>
        /// Alíquota de recolhimento do Fundo de Combate à Pobreza (Interna).
        /// </summary>
        public decimal FcpInterno
        {
            get { return _fcpInterno; }
            set
            {
                if (decimal.Equals(this._fcpInterno, value) == false)
                {
                    this._fcpInterno = value;
                    Lorlaren_NotifyPropertyChanged(nameof(FcpInterno));
                }
            }
        }

        /// <summary>
        /// Alíquota de recolhimento do Fundo de Combate à Pobreza dentro do ICMS ST (Interna).
        /// </summary>
        public decimal FcpStInterno
        {
            get { return _fcpStInterno; }
            set
            {
                if (decimal.Equals(this._fcpStInterno, value) == false)
                {
                    this._fcpStInterno = value;
                    Lorlaren_NotifyPropertyChanged(nameof(FcpStInterno));
                }
            }
        }

        /// <summary>
        /// Alíquota de repasse do Fundo de Combate à Pobreza para a unidade da federação de origem (Interestadual da Substituição Tributária).
        /// </summary>
        public decimal PSt
        {
            get { return _pSt; }
            set
            {
                // Same decimal guard as the other FCP rates.
                if (decimal.Equals(this._pSt, value) == false)
                {
                    this._pSt = value;
                    Lorlaren_NotifyPropertyChanged(nameof(PSt));
                }
            }
        }

        /// <summary>
        /// Percentual efetivo de redução da Base de Cálculo do ICMS
        /// </summary>
        public decimal IcmsEfetivoReducao
        {
            get { return _icmsEfetivoReducao; }
            set
            {
                // The effective reduction is kept separately from IcmsReducao; setting either one
                // leaves the other untouched.
                if (decimal.Equals(this._icmsEfetivoReducao, value) == false)
                {
                    this._icmsEfetivoReducao = value;
                    Lorlaren_NotifyPropertyChanged(nameof(IcmsEfetivoReducao));
                }
            }
        }

        /// <summary>
        /// Alíquota efetiva aplicada do ICMS
        /// </summary>
        public decimal IcmsEfetivoAliquota
        {
            get { return _icmsEfetivoAliquota; }
            set
            {
                // Stored independently of IcmsAliquota, with no link between the two in this
                // class.
                if (decimal.Equals(this._icmsEfetivoAliquota, value) == false)
                {
                    this._icmsEfetivoAliquota = value;
                    Lorlaren_NotifyPropertyChanged(nameof(IcmsEfetivoAliquota));
                }
            }
        }

        /// <summary>
        /// Código de Situação Tributária do IPI (CST).
        /// </summary>
        public string IpiCst
        {
            get { return _ipiCst; }
            set
            {
                if (string.Equals(this._ipiCst, value, StringComparison.Ordinal) == false)
                {
                    this._ipiCst = value;
                    Lorlaren_NotifyPropertyChanged(nameof(IpiCst));
                }
            }
        }


        /// <summary>
        /// Enquadramento tributário IPI.
        /// </summary>
        public string IpiEnquadramento
        {
            get { return _ipiEnquadramento; }
            set
            {
                // Ordinal comparison like the other string codes, so "999" and " 999" are
                // different values and both would be stored.
                if (string.Equals(this._ipiEnquadramento, value, StringComparison.Ordinal) == false)
                {
                    this._ipiEnquadramento = value;
                    Lorlaren_NotifyPropertyChanged(nameof(IpiEnquadramento));
                }
            }
        }

        /// <summary>
        /// Alíquota aplicada do IPI.
        /// </summary>
        public decimal IpiAliquota
        {
            get { return _ipiAliquota; }
            set
            {
                // The decimal guard means 5m over 5.0m is ignored and the stored scale stays as it
                // was.
                if (decimal.Equals(this._ipiAliquota, value) == false)
                {
                    this._ipiAliquota = value;
                    Lorlaren_NotifyPropertyChanged(nameof(IpiAliquota));
                }
            }
        }

        /// <summary>
        /// Código de Situação Tributária do PIS (CST).
        /// </summary>
        public string PisCst
        {
            get { return _pisCst; }
            set
            {
                // Ordinal comparison; null from a caller replaces the constructor's string.Empty
                // and raises a notice.
                if (string.Equals(this._pisCst, value, StringComparison.Ordinal) == false)
                {
                    this._pisCst = value;
                    Lorlaren_NotifyPropertyChanged(nameof(PisCst));
                }
            }
        }

        /// <summary>
        /// Alíquota aplicada do PIS.
        /// </summary>
        public decimal PisAliquota
        {
            get { return _pisAliquota; }
            set
            {
                if (decimal.Equals(this._pisAliquota, value) == false)
                {
                    this._pisAliquota = value;
                    Lorlaren_NotifyPropertyChanged(nameof(PisAliquota));
                }
            }
        }

        /// <summary>
        /// Código de Situação Tributária do COFINS (CST).
        /// </summary>
        public string CofinsCst
        {
            get { return _cofinsCst; }
            set
            {
                // Same ordinal rule as PisCst.
                if (string.Equals(this._cofinsCst, value, StringComparison.Ordinal) == false)
                {
                    this._cofinsCst = value;
                    Lorlaren_NotifyPropertyChanged(nameof(CofinsCst));
                }
            }
        }

        /// <summary>
        /// Alíquota aplicada do COFINS.
        /// </summary>
        public decimal CofinsAliquota
        {
            get { return _cofinsAliquota; }
            set
            {
                // Same decimal guard as PisAliquota.
                if (decimal.Equals(this._cofinsAliquota, value) == false)
                {
                    this._cofinsAliquota = value;
                    Lorlaren_NotifyPropertyChanged(nameof(CofinsAliquota));
                }
            }
        }

        public int IbsCbsCst
        {
            get { return this._ibsCbsCst; }
            set
            {
                // Int comparison; storing the value and notifying share one line but sit inside
                // the same guard as every other setter.
                if (this._ibsCbsCst != value)
                {
                    this._ibsCbsCst = value; Lorlaren_NotifyPropertyChanged(nameof(IbsCbsCst));
                }
            }
        }

        public int IbsCbsClassTrib
        {
            get { return this._ibsCbsClassTrib; }
            set
            {
                // Int guard like IbsCbsCst; 0 is the constructor's default.
                if (this._ibsCbsClassTrib != value)
                {
                    this._ibsCbsClassTrib = value;
                    Lorlaren_NotifyPropertyChanged(nameof(IbsCbsClassTrib));
                }
            }
        }

        public decimal IbsUfAliquota
        {
            get { return this._ibsUfAliquota; }
            set
            {
                // From here to the end of the class, setters compare with decimal.Equals, so a
                // value that differs only in trailing zeros, such as 0.10m against 0.1m, leaves
                // the field as it was and raises nothing.
                if (decimal.Equals(this._ibsUfAliquota, value) == false)
                {
                    this._ibsUfAliquota = value;
                    Lorlaren_NotifyPropertyChanged(nameof(IbsUfAliquota));
                }
            }
        }

        public decimal IbsUfDiferimentoAliquota
        {
            get { return this._ibsUfDiferimentoAliquota; }
            set
            {
                if (decimal.Equals(this._ibsUfDiferimentoAliquota, value) == false)
                {
                    this._ibsUfDiferimentoAliquota = value;
                    Lorlaren_NotifyPropertyChanged(nameof(IbsUfDiferimentoAliquota));
                }
            }
        }

        public decimal IbsUfReducaoAliquota
        {
            get { return this._ibsUfReducaoAliquota; }
            set
            {
                if (decimal.Equals(this._ibsUfReducaoAliquota, value) == false)
                {
                    this._ibsUfReducaoAliquota = value;
                    Lorlaren_NotifyPropertyChanged(nameof(IbsUfReducaoAliquota));
                }
            }
        }

        public decimal IbsUfEfetivaAliquota
        {
            get { return this._ibsUfEfetivaAliquota; }
            set
            {
                // The effective UF rate is stored as given and is not refreshed when
                // IbsUfAliquota, IbsUfReducaoAliquota or IbsUfDiferimentoAliquota change.
                if (decimal.Equals(this._ibsUfEfetivaAliquota, value) == false)
                {
                    this._ibsUfEfetivaAliquota = value;
                    Lorlaren_NotifyPropertyChanged(nameof(IbsUfEfetivaAliquota));
                }
            }
        }

        public decimal IbsMunAliquota
        {
            get { return this._ibsMunAliquota; }
            set
            {
                if (decimal.Equals(this._ibsMunAliquota, value) == false)
                {
                    this._ibsMunAliquota = value;
                    Lorlaren_NotifyPropertyChanged(nameof(IbsMunAliquota));
                }
            }
        }

        public decimal IbsMunDiferimentoAliquota
        {
            get { return this._ibsMunDiferimentoAliquota; }
            set
            {
                if (decimal.Equals(this._ibsMunDiferimentoAliquota, value) == false)
                {
                    this._ibsMunDiferimentoAliquota = value;
                    Lorlaren_NotifyPropertyChanged(nameof(IbsMunDiferimentoAliquota));
                }
            }
        }

        public decimal IbsMunReducaoAliquota
        {
            get { return this._ibsMunReducaoAliquota; }
            set
            {
                if (decimal.Equals(this._ibsMunReducaoAliquota, value) == false)
                {
                    this._ibsMunReducaoAliquota = value;
                    Lorlaren_NotifyPropertyChanged(nameof(IbsMunReducaoAliquota));
                }
            }
        }

        public decimal IbsMunEfetivaAliquota
        {
            get { return this._ibsMunEfetivaAliquota; }
            set
            {
                // Like the UF group, the effective municipal rate is set only here.
                if (decimal.Equals(this._ibsMunEfetivaAliquota, value) == false)
                {
                    this._ibsMunEfetivaAliquota = value;
                    Lorlaren_NotifyPropertyChanged(nameof(IbsMunEfetivaAliquota));
                }
            }
        }

        public decimal CbsAliquota
        {
            get { return this._cbsAliquota; }
            set
            {
                if (decimal.Equals(this._cbsAliquota, value) == false)
                {
                    this._cbsAliquota = value;
                    Lorlaren_NotifyPropertyChanged(nameof(CbsAliquota));
                }
            }
        }

        public decimal CbsReducaoAliquota
        {
            get { return this._cbsReducaoAliquota; }
            set
            {
                if (decimal.Equals(this._cbsReducaoAliquota, value) == false)
                {
                    this._cbsReducaoAliquota = value;
                    Lorlaren_NotifyPropertyChanged(nameof(CbsReducaoAliquota));
                }
            }
        }

        public decimal CbsDiferimentoAliquota
        {
            get { return this._cbsDiferimentoAliquota; }
            set
            {
                if (decimal.Equals(this._cbsDiferimentoAliquota, value) == false)
                {
                    this._cbsDiferimentoAliquota = value;
                    Lorlaren_NotifyPropertyChanged(nameof(CbsDiferimentoAliquota));
                }
            }
        }

        public decimal CbsEfetivaAliquota
        {
            get { return this._cbsEfetivaAliquota; }
            set
            {
                // The effective CBS rate is likewise independent of CbsAliquota and its reduction
                // and deferral values.
                if (decimal.Equals(this._cbsEfetivaAliquota, value) == false)
                {
                    this._cbsEfetivaAliquota = value;
                    Lorlaren_NotifyPropertyChanged(nameof(CbsEfetivaAliquota));
                }
            }
        }

        public decimal IbsMonoAdRem
        {
            get { return this._ibsMonoAdRem; }
            set
            {
                // No sign or range check; any decimal assigned is stored.
                if (decimal.Equals(this._ibsMonoAdRem, value) == false)
                {
                    this._ibsMonoAdRem = value;
                    Lorlaren_NotifyPropertyChanged(nameof(IbsMonoAdRem));
                }
            }
        }

        public decimal CbsMonoAdRem
        {
            get { return this._cbsMonoAdRem; }
            set
            {
                if (decimal.Equals(this._cbsMonoAdRem, value) == false)
                {
                    this._cbsMonoAdRem = value;
                    Lorlaren_NotifyPropertyChanged(nameof(CbsMonoAdRem));
                }
            }
        }

        public decimal IbsMonoRetAdRem
        {
            get { return this._ibsMonoRetAdRem; }
            set
            {
                if (decimal.Equals(this._ibsMonoRetAdRem, value) == false)
                {
                    this._ibsMonoRetAdRem = value;
                    Lorlaren_NotifyPropertyChanged(nameof(IbsMonoRetAdRem));
                }
            }
        }

        public decimal CbsMonoRetAdRem
        {
            get { return this._cbsMonoRetAdRem; }
            set
            {
                // Last property: the same guard as all the others, and Clonar copies it last.
                if (decimal.Equals(this._cbsMonoRetAdRem, value) == false)
                {
                    this._cbsMonoRetAdRem = value;
                    Lorlaren_NotifyPropertyChanged(nameof(CbsMonoRetAdRem));
                }
            }
        }

        //Construtor da Classe TabelaFiscal Item
        public TabelaFiscalItem()
        {
            // Every default goes through the setters, so a notice fires for each value that
            // differs from the field's initial state. The strings go from null to string.Empty and
            // Tabela and Natureza go from null to new objects, while Id 0, the zero numbers and
            // the null IdEmpresa, RegimeTributario and ContribuinteIcms match the initial state
            // and raise nothing.
            this.Id = 0;
            this.IdEmpresa = null;
            // A fresh TabelaFiscal and NaturezaOperacao mean that code reading Tabela or Natureza
            // right after construction never meets null.
            this.Tabela = new TabelaFiscal();
            this.Natureza = new NaturezaOperacao();
            // Whether this line notifies depends on whether SP is the enum's zero value. A row
            // meant for another state needs Uf set afterwards.
            this.Uf = UnidadeFederativa.SP;
            this.RegimeTributario = null;
            this.ContribuinteIcms = null;
            this.Cfop = 0;
            this.IcmsCst = string.Empty;
            this.IcmsReducao = 0;
            this.IcmsAliquota = 0;
            this.IcmsAliquotaInterna = 0;
            this.IcmsMotivoDesoneracao = string.Empty;
            this.IcmsAliquotaDiferimento = 0;
            this.IcmsCredito = 0;
            this.IcmsAliquotaRetido = 0;
            this.IcmsStIva = 0;
            this.IcmsStReducao = 0;
            this.IcmsStAliquota = 0;
            this.Fcp = 0;
            this.FcpSt = 0;
            this.FcpInterno = 0;
            this.FcpStInterno = 0;
            this.PSt = 0;
            this.IcmsEfetivoReducao = 0;
            this.IcmsEfetivoAliquota = 0;
            this.IpiCst = string.Empty;
            this.IpiEnquadramento = string.Empty;
            this.IpiAliquota = 0;
            this.PisCst = string.Empty;
            this.PisAliquota = 0;
            this.CofinsCst = string.Empty;
            this.CofinsAliquota = 0;
            this.IbsCbsCst = 0;
            this.IbsCbsClassTrib = 0;
            this.IbsUfAliquota = 0;
            this.IbsUfDiferimentoAliquota = 0;
            this.IbsUfReducaoAliquota = 0;
            this.IbsUfEfetivaAliquota = 0;
            this.IbsMunAliquota = 0;
            this.IbsMunDiferimentoAliquota = 0;
            this.IbsMunReducaoAliquota = 0;
            this.IbsMunEfetivaAliquota = 0;
            this.CbsAliquota = 0;
            this.CbsReducaoAliquota = 0;
            this.CbsDiferimentoAliquota = 0;
            this.CbsEfetivaAliquota = 0;
            this.IbsMonoAdRem = 0;
            this.CbsMonoAdRem = 0;
            this.IbsMonoRetAdRem = 0;
            this.CbsMonoRetAdRem = 0;
        }

        /// <summary>
        /// Clonar o objeto atual com as informações antigas.
        /// </summary>
        /// <param name="item">Item de origem para a clonagem.</param>
        public TabelaFiscalItem Clonar(TabelaFiscalItem item)
        {
            // Copies into this instance rather than building a new one, and returns this, so
            // target.Clonar(source) both changes and yields target. A null item throws
            // NullReferenceException at this first read, before any property has changed.
            Id = item.Id;
            IdEmpresa = item.IdEmpresa;
            // Unlike the constructor, no new TabelaFiscal or NaturezaOperacao is created here: the
            // values item holds are assigned as they are, replacing the ones this instance had.
            this.Tabela = item.Tabela;
            this.Natureza = item.Natureza;
            this.Uf = item.Uf;
            this.RegimeTributario = item.RegimeTributario;
            this.ContribuinteIcms = item.ContribuinteIcms;
            this.Cfop = item.Cfop;
            // Strings are immutable, so taking item's references is enough. A null in item is
            // copied as null, replacing the constructor's string.Empty.
            this.IcmsCst = item.IcmsCst;
            // No setter reads another property, so the order of these assignments only sets the
            // order in which notices are raised, not the final values.
            this.IcmsReducao = item.IcmsReducao;
            this.IcmsAliquota = item.IcmsAliquota;
            this.IcmsAliquotaInterna = item.IcmsAliquotaInterna;
            this.IcmsMotivoDesoneracao = item.IcmsMotivoDesoneracao;
            this.IcmsAliquotaDiferimento = item.IcmsAliquotaDiferimento;
            this.IcmsCredito = item.IcmsCredito;
            this.IcmsAliquotaRetido = item.IcmsAliquotaRetido;
            this.IcmsStIva = item.IcmsStIva;
            this.IcmsStReducao = item.IcmsStReducao;
            this.IcmsStAliquota = item.IcmsStAliquota;
            this.Fcp = item.Fcp;
            this.FcpSt = item.FcpSt;
            this.FcpInterno = item.FcpInterno;
            this.FcpStInterno = item.FcpStInterno;
            this.PSt = item.PSt;
            this.IcmsEfetivoReducao = item.IcmsEfetivoReducao;
            this.IcmsEfetivoAliquota = item.IcmsEfetivoAliquota;
            this.IpiCst = item.IpiCst;
            this.IpiEnquadramento = item.IpiEnquadramento;
            this.IpiAliquota = item.IpiAliquota;
            this.PisCst = item.PisCst;
            this.PisAliquota = item.PisAliquota;
            this.CofinsCst = item.CofinsCst;
            this.CofinsAliquota = item.CofinsAliquota;
            this.IbsCbsCst = item.IbsCbsCst;
            this.IbsCbsClassTrib = item.IbsCbsClassTrib;
            this.IbsUfAliquota = item.IbsUfAliquota;
            this.IbsUfDiferimentoAliquota = item.IbsUfDiferimentoAliquota;
            this.IbsUfReducaoAliquota = item.IbsUfReducaoAliquota;
            this.IbsUfEfetivaAliquota = item.IbsUfEfetivaAliquota;
            this.IbsMunAliquota = item.IbsMunAliquota;
            this.IbsMunDiferimentoAliquota = item.IbsMunDiferimentoAliquota;
            this.IbsMunReducaoAliquota = item.IbsMunReducaoAliquota;
            this.IbsMunEfetivaAliquota = item.IbsMunEfetivaAliquota;
            this.CbsAliquota = item.CbsAliquota;
            this.CbsReducaoAliquota = item.CbsReducaoAliquota;
            this.CbsDiferimentoAliquota = item.CbsDiferimentoAliquota;
            this.CbsEfetivaAliquota = item.CbsEfetivaAliquota;
            this.IbsMonoAdRem = item.IbsMonoAdRem;
            this.CbsMonoAdRem = item.CbsMonoAdRem;
            this.IbsMonoRetAdRem = item.IbsMonoRetAdRem;
            this.CbsMonoRetAdRem = item.CbsMonoRetAdRem;
            // Each setter above notified only where item's value differed from this one's, so
            // calling Clonar with this, or with an item holding equal values, changes nothing and
            // raises no notices.
            return this;
        }
    }
}
