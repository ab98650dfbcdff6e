/*
 * Holds one account's settings: its identity and Tipo, bank, branch and account numbers, the
 * holder's name and address, boleto layout and charging options, and values for an external API.
 * Each public property wraps one private field and calls Lorlaren_NotifyPropertyChanged from
 * ModelBase only after the field actually changes. IsCaixa, IsContaBancaria and IsBoletoViaApi
 * have no field, so the setters of Tipo and FormaEmissaoBoleto must announce them. The constructor
 * sends every default through these setters in a fixed order. No setter checks ranges or formats,
 * so negatives, nulls and any text are stored as given.
 */
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Model {
    /// <summary>
    /// Every setter returns early when the new value equals the stored one, so PropertyUpdated
    /// fires only on a real change. That includes the assignments made in the constructor.
    /// </summary>
    public sealed class Conta : ModelBase {
        #region BackFields
        /// <summary>
        /// Most fields are the property name with an "i" prefix. Exceptions: iprotestoDias backs
        /// DiasProtesto, iPercentualMulta backs Multa, iPercentualJuros backs Mora, and the ibanco
        /// fields for Carteira, Variacao, Convenio, Cedente and CedenteDigito carry an extra
        /// "banco". Match by property, not by field name, when editing.
        /// </summary>
        private Int32 iid;
        private Int32 iidEmpresa;
        private String inome;
        private TipoConta itipo;
        private AtivoInativo istatus;
        private Int32 ibancoNumero;
        private String ibancoNome;
        private String iagenciaNumero;
        private String iagenciaDigito;
        private String icontaNumero;
        private String icontaDigito;
        private String ititularCnpj;
        private String ititularNome;
        private String ititularLogradouro;
        private String ititularNumero;
        private String ititularComplemento;
        private String ititularCep;
        private String ititularBairro;
        private Cidade ititularCidade;
        private LayoutRemessa ilayoutBoleto;
        private EmissaoBoleto iboletoEmissor;
        /// <summary>
        /// Backs DiasProtesto. It is a plain int with no lower or upper bound, and the constructor
        /// leaves it at 0.
        /// </summary>
        private int iprotestoDias;
        private String ibancoCarteira;
        private String ibancoVariacao;
        private String ibancoConvenio;
        private String ibancoCedente;
        private String ibancoCedenteDigito;
        /// <summary>
        /// Multa and Mora store these two decimals exactly as assigned, with no rounding and no
        /// limit on sign or size.
        /// </summary>
        private Decimal iPercentualMulta;
        private Decimal iPercentualJuros;
        private String iCodigoTransmissao;
        private String iCodigoOperacao;
        private String iInstrucao;
        /// <summary>
        /// Backs Sequencial, which the constructor sets to 1. Nothing in this class increments it,
        /// so its value only changes through the setter.
        /// </summary>
        private int iSequencial;
        /// <summary>
        /// Backs Permissoes. The constructor fills it with a list owned by this instance, but the
        /// setter accepts any list, including one shared with another Conta, or null.
        /// </summary>
        private List<ContaPermissao> ipermissoes;
        private Boolean iMostrarComprovanteEntregaBoleto;
        private Boolean iMostrarInstrucoesImpressao;
        private int iDiasNegativacao;
        private FormaEmissaoBoleto iformaEmissaoBoleto;
        /// <summary>
        /// The constructor later sets ApiAmbiente to Homologacao, so this initializer holds only
        /// until construction finishes.
        /// </summary>
        private AmbienteAPI iApiAmbiente = AmbienteAPI.Producao;
        /// <summary>
        /// These five API fields hold plain strings and use the same ordinal change check as the
        /// other text fields. The constructor sets each of them to String.Empty.
        /// </summary>
        private String iApiUsername;
        private String iApiPassword;
        private String iApiClientId;
        private String iApiClientSecret;
        private String iApiKey;
        #endregion
        #region Properties
        /// <summary>
        /// Assigning the value Id already holds raises nothing. Only the first of two identical
        /// assignments notifies.
        /// </summary>
        public Int32 Id {
            get => iid;
            set {
                if (iid == value) return;
                iid = value; Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }
        public Int32 IdEmpresa {
            get => iidEmpresa;
            set {
                if (iidEmpresa == value) return;
                iidEmpresa = value; Lorlaren_NotifyPropertyChanged(nameof(IdEmpresa));
            }
        }
        public String Nome {
            get => inome;
            set {
                // Ordinal comparison makes a change of case alone count as a change. Null and
                // String.Empty also count as different, since String.Equals does not treat them as
                // equal. The other string setters follow the same rule.
                if (String.Equals(inome, value, StringComparison.Ordinal)) return;
                inome = value; Lorlaren_NotifyPropertyChanged(nameof(Nome));
            }
        }
        public TipoConta Tipo {
            get => itipo;
            set {
                if (itipo == value) return;
                itipo = value;
                // IsCaixa and IsContaBancaria are computed from Tipo and have no setters of their
                // own. Their notifications must come from here, or bindings on them would go
                // stale.
                Lorlaren_NotifyPropertyChanged(nameof(IsCaixa));
                Lorlaren_NotifyPropertyChanged(nameof(IsContaBancaria));
                Lorlaren_NotifyPropertyChanged(nameof(Tipo));
            }
        }
        /// <summary>
        /// Status is a separate enum from Tipo, and changing it notifies only Status itself.
        /// </summary>
        public AtivoInativo Status {
            get => istatus;
            set {
                if (istatus == value) return;
                istatus = value; Lorlaren_NotifyPropertyChanged(nameof(Status));
            }
        }
        /// <summary>
        /// BancoNumero is an Int32, so a bank number written with leading zeros loses them when
        /// stored. The agency and account numbers below are strings, which keep every character as
        /// entered.
        /// </summary>
        public Int32 BancoNumero {
            get => ibancoNumero;
            set {
                if (ibancoNumero == value) return;
                ibancoNumero = value; Lorlaren_NotifyPropertyChanged(nameof(BancoNumero));
            }
        }
        /// <summary>
        /// BancoNome is independent of BancoNumero. Setting one neither updates nor checks the
        /// other.
        /// </summary>
        public String BancoNome {
            get => ibancoNome;
            set {
                if (String.Equals(ibancoNome, value, StringComparison.Ordinal)) return;
                ibancoNome = value; Lorlaren_NotifyPropertyChanged(nameof(BancoNome));
            }
        }
        /// <summary>
        /// Kept as a string, so "0012" and "12" count as different values and both raise a
        /// notification.
        /// </summary>
        public String AgenciaNumero {
            get => iagenciaNumero;
            set {
                if (String.Equals(iagenciaNumero, value, StringComparison.Ordinal)) return;
                iagenciaNumero = value; Lorlaren_NotifyPropertyChanged(nameof(AgenciaNumero));
            }
        }
        public String AgenciaDigito {
            get => iagenciaDigito;
            set {
                if (String.Equals(iagenciaDigito, value, StringComparison.Ordinal)) return;
                iagenciaDigito = value; Lorlaren_NotifyPropertyChanged(nameof(AgenciaDigito));
            }
        }
        public String ContaNumero {
            get => icontaNumero;
            set {
                if (String.Equals(icontaNumero, value, StringComparison.Ordinal)) return;
                icontaNumero = value; Lorlaren_NotifyPropertyChanged(nameof(ContaNumero));
            }
        }
        public String ContaDigito {
            get => icontaDigito;
            set {
                if (String.Equals(icontaDigito, value, StringComparison.Ordinal)) return;
                icontaDigito = value; Lorlaren_NotifyPropertyChanged(nameof(ContaDigito));
            }
        }
        /// <summary>
        /// Stored as given, with no formatting, punctuation stripping or check-digit validation.
        /// "12.345" and "12345" are different values here.
        /// </summary>
        public String TitularCnpj {
            get => ititularCnpj;
            set {
                if (String.Equals(ititularCnpj, value, StringComparison.Ordinal)) return;
                ititularCnpj = value; Lorlaren_NotifyPropertyChanged(nameof(TitularCnpj));
            }
        }
        public String TitularNome {
            get => ititularNome;
            set {
                if (String.Equals(ititularNome, value, StringComparison.Ordinal)) return;
                ititularNome = value; Lorlaren_NotifyPropertyChanged(nameof(TitularNome));
            }
        }
        public String TitularLogradouro {
            get => ititularLogradouro;
            set {
                if (String.Equals(ititularLogradouro, value, StringComparison.Ordinal)) return;
                ititularLogradouro = value; Lorlaren_NotifyPropertyChanged(nameof(TitularLogradouro));
            }
        }
        public String TitularNumero {
            get => ititularNumero;
            set {
                if (String.Equals(ititularNumero, value, StringComparison.Ordinal)) return;
                ititularNumero = value; Lorlaren_NotifyPropertyChanged(nameof(TitularNumero));
            }
        }
        public String TitularComplemento {
            get => ititularComplemento;
            set {
                if (String.Equals(ititularComplemento, value, StringComparison.Ordinal)) return;
                ititularComplemento = value; Lorlaren_NotifyPropertyChanged(nameof(TitularComplemento));
            }
        }
        public String TitularCep {
            get => ititularCep;
            set {
                if (String.Equals(ititularCep, value, StringComparison.Ordinal)) return;
                ititularCep = value; Lorlaren_NotifyPropertyChanged(nameof(TitularCep));
            }
        }
        public String TitularBairro {
            get => ititularBairro;
            set {
                if (String.Equals(ititularBairro, value, StringComparison.Ordinal)) return;
                ititularBairro = value; Lorlaren_NotifyPropertyChanged(nameof(TitularBairro));
            }
        }
        public Cidade TitularCidade {
            get => ititularCidade;
            set {
                // Object.Equals handles null on either side and then defers to Cidade's own
                // Equals. Whether a different instance counts as "unchanged" therefore depends on
                // that type.
                if (Object.Equals(ititularCidade, value)) return;
                ititularCidade = value; Lorlaren_NotifyPropertyChanged(nameof(TitularCidade));
            }
        }
        public LayoutRemessa LayoutBoleto {
            get => ilayoutBoleto;
            set {
                if (ilayoutBoleto == value) return;
                ilayoutBoleto = value; Lorlaren_NotifyPropertyChanged(nameof(LayoutBoleto));
            }
        }
        public EmissaoBoleto BoletoEmissor {
            get => iboletoEmissor;
            set {
                if (iboletoEmissor == value) return;
                iboletoEmissor = value; Lorlaren_NotifyPropertyChanged(nameof(BoletoEmissor));
            }
        }
        /// <summary>
        /// Zero is the constructor default, and negative values pass through unchanged.
        /// </summary>
        public int DiasProtesto {
            get => iprotestoDias;
            set {
                if (iprotestoDias == value) return;
                iprotestoDias = value; Lorlaren_NotifyPropertyChanged(nameof(DiasProtesto));
            }
        }
        /// <summary>
        /// Carteira, Variacao, Convenio, Cedente and CedenteDigito are free text. Nothing here ties
        /// them to BancoNumero or LayoutBoleto.
        /// </summary>
        public String Carteira {
            get => ibancoCarteira;
            set {
                if (String.Equals(ibancoCarteira, value, StringComparison.Ordinal)) return;
                ibancoCarteira = value; Lorlaren_NotifyPropertyChanged(nameof(Carteira));
            }
        }
        public String Variacao {
            get => ibancoVariacao;
            set {
                if (String.Equals(ibancoVariacao, value, StringComparison.Ordinal)) return;
                ibancoVariacao = value; Lorlaren_NotifyPropertyChanged(nameof(Variacao));
            }
        }
        public String Convenio {
            get => ibancoConvenio;
            set {
                if (String.Equals(ibancoConvenio, value, StringComparison.Ordinal)) return;
                ibancoConvenio = value; Lorlaren_NotifyPropertyChanged(nameof(Convenio));
            }
        }
        public String Cedente {
            get => ibancoCedente;
            set {
                if (String.Equals(ibancoCedente, value, StringComparison.Ordinal)) return;
                ibancoCedente = value; Lorlaren_NotifyPropertyChanged(nameof(Cedente));
            }
        }
        public String CedenteDigito {
            get => ibancoCedenteDigito;
            set {
                if (String.Equals(ibancoCedenteDigito, value, StringComparison.Ordinal)) return;
                ibancoCedenteDigito = value; Lorlaren_NotifyPropertyChanged(nameof(CedenteDigito));
            }
        }
        public Decimal Multa {
            get => iPercentualMulta;
            set {
                // Decimal equality ignores scale: 2.5 and 2.50 compare equal, so switching between
                // them raises nothing. The Decimal.Equals check in Mora behaves the same way.
                if (iPercentualMulta == value) return;
                iPercentualMulta = value; Lorlaren_NotifyPropertyChanged(nameof(Multa));
            }
        }
        /// <summary>
        /// Mora uses Decimal.Equals and Multa uses ==. For decimals both give the same result, so
        /// the two setters behave alike.
        /// </summary>
        public Decimal Mora {
            get => iPercentualJuros;
            set {
                if (Decimal.Equals(iPercentualJuros, value)) return;
                iPercentualJuros = value; Lorlaren_NotifyPropertyChanged(nameof(Mora));
            }
        }
        public String CodigoTransmissao {
            get => iCodigoTransmissao;
            set {
                if (String.Equals(iCodigoTransmissao, value, StringComparison.Ordinal)) return;
                iCodigoTransmissao = value; Lorlaren_NotifyPropertyChanged(nameof(CodigoTransmissao));
            }
        }
        public String CodigoOperacao {
            get => iCodigoOperacao;
            set {
                if (String.Equals(iCodigoOperacao, value, StringComparison.Ordinal)) return;
                iCodigoOperacao = value; Lorlaren_NotifyPropertyChanged(nameof(CodigoOperacao));
            }
        }
        public String Instrucao {
            get => iInstrucao;
            set {
                if (String.Equals(iInstrucao, value, StringComparison.Ordinal)) return;
                iInstrucao = value; Lorlaren_NotifyPropertyChanged(nameof(Instrucao));
            }
        }
        /// <summary>
        /// Sequencial notifies only itself. No other property in this class reads it.
        /// </summary>
        public int Sequencial {
            get => iSequencial;
            set {
                if (iSequencial == value) return;
                iSequencial = value;
                Lorlaren_NotifyPropertyChanged(nameof(Sequencial));
            }
        }
        public List<ContaPermissao> Permissoes {
            get => ipermissoes;
            set {
                // List<T> does not override Equals, so this is a reference comparison. Adding or
                // removing items on the current list raises no notification; only assigning a
                // different list instance does.
                if (Object.Equals(ipermissoes, value)) return;
                ipermissoes = value; Lorlaren_NotifyPropertyChanged(nameof(Permissoes));
            }
        }
        public Boolean MostrarComprovanteEntregaBoleto {
            get => iMostrarComprovanteEntregaBoleto;
            set {
                if (iMostrarComprovanteEntregaBoleto == value) return;
                iMostrarComprovanteEntregaBoleto = value;
                Lorlaren_NotifyPropertyChanged(nameof(MostrarComprovanteEntregaBoleto));
            }
        }
        public Boolean MostrarInstrucoesImpressao {
            get => iMostrarInstrucoesImpressao;
            set {
                if (iMostrarInstrucoesImpressao == value) return;
                iMostrarInstrucoesImpressao = value;
                Lorlaren_NotifyPropertyChanged(nameof(MostrarInstrucoesImpressao));
            }
        }
        /// <summary>
        /// DiasNegativacao has no bound and no link to DiasProtesto. Each is set on its own.
        /// </summary>
        public int DiasNegativacao {
            get => iDiasNegativacao;
            set {
                if (iDiasNegativacao == value) return;
                iDiasNegativacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(DiasNegativacao));
            }
        }
        /// <summary>
        /// These read-only views of Tipo are notified through the Tipo setter.
        /// </summary>
        public Boolean IsCaixa => Tipo == TipoConta.Caixa;
        /// <summary>
        /// IsCaixa and IsContaBancaria compare Tipo with two different members, so they can never
        /// both be true.
        /// </summary>
        public Boolean IsContaBancaria => Tipo == TipoConta.ContaBancaria;
        /// <summary>
        /// The enum is qualified with its namespace because, inside this class, FormaEmissaoBoleto
        /// also names the property below.
        /// </summary>
        public Boolean IsBoletoViaApi => FormaEmissaoBoleto == Lorlaren.Core.Model.FormaEmissaoBoleto.Api;
        /// <summary>
        /// FormaEmissaoBoleto is independent of BoletoEmissor and LayoutBoleto, and changing it
        /// leaves them as they are.
        /// </summary>
        public FormaEmissaoBoleto FormaEmissaoBoleto {
            get => iformaEmissaoBoleto;
            set {
                if (iformaEmissaoBoleto == value) return;
                iformaEmissaoBoleto = value;
                // IsBoletoViaApi is derived from this value, so it is notified here too.
                Lorlaren_NotifyPropertyChanged(nameof(IsBoletoViaApi));
                Lorlaren_NotifyPropertyChanged(nameof(FormaEmissaoBoleto));
            }
        }
        /// <summary>
        /// ApiAmbiente has no derived properties, so only its own name is notified.
        /// </summary>
        public AmbienteAPI ApiAmbiente {
            get => iApiAmbiente;
            set {
                if (iApiAmbiente == value) return;
                iApiAmbiente = value;
                Lorlaren_NotifyPropertyChanged(nameof(ApiAmbiente));
            }
        }
        public String ApiUsername {
            get => iApiUsername;
            set {
                if (String.Equals(iApiUsername, value, StringComparison.Ordinal)) return;
                iApiUsername = value;
                Lorlaren_NotifyPropertyChanged(nameof(ApiUsername));
            }
        }
        public String ApiPassword {
            get => iApiPassword;
            set {
                if (String.Equals(iApiPassword, value, StringComparison.Ordinal)) return;
                iApiPassword = value;
                Lorlaren_NotifyPropertyChanged(nameof(ApiPassword));
            }
        }
        public String ApiClientId {
            get => iApiClientId;
            set {
                if (String.Equals(iApiClientId, value, StringComparison.Ordinal)) return;
                iApiClientId = value;
                Lorlaren_NotifyPropertyChanged(nameof(ApiClientId));
            }
        }
        public String ApiClientSecret {
            get => iApiClientSecret;
            set {
                if (String.Equals(iApiClientSecret, value, StringComparison.Ordinal)) return;
                iApiClientSecret = value;
                Lorlaren_NotifyPropertyChanged(nameof(ApiClientSecret));
            }
        }
        public String ApiKey {
            get => iApiKey;
            set {
                if (String.Equals(iApiKey, value, StringComparison.Ordinal)) return;
                iApiKey = value;
                Lorlaren_NotifyPropertyChanged(nameof(ApiKey));
            }
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Values go through the setters, so each one that differs from the field's current value
        /// raises PropertyUpdated while the object is still being built. Strings start as
        /// String.Empty rather than null.
        /// </summary>
        public Conta() {
            // The fields start at their type defaults. Id = 0 matches the default int and raises
            // nothing. Nome = String.Empty differs from the null field, so it raises a Nome
            // notification. Every string assignment in this constructor raises for the same
            // reason.
            Id = 0; IdEmpresa = 0; Nome = String.Empty;
            // Tipo = Caixa raises Tipo, IsCaixa and IsContaBancaria only if Caixa is not the
            // enum's zero value. Otherwise the field already holds it and nothing fires.
            Tipo = TipoConta.Caixa; Status = AtivoInativo.Ativo;
            BancoNumero = 0; BancoNome = String.Empty;
            AgenciaNumero = String.Empty; AgenciaDigito = String.Empty;
            ContaNumero = String.Empty; ContaDigito = String.Empty;
            TitularCnpj = String.Empty; TitularNome = String.Empty;
            TitularLogradouro = String.Empty; TitularNumero = String.Empty; TitularComplemento = String.Empty;
            TitularCep = String.Empty; TitularBairro = String.Empty;
            // Each Conta gets its own Cidade, so TitularCidade is not null after construction
            // unless it is later assigned null.
            TitularCidade = new Cidade();
            LayoutBoleto = LayoutRemessa.Cnab240;
            BoletoEmissor = EmissaoBoleto.Propria;
            DiasProtesto = 0;
            Carteira = String.Empty; Variacao = String.Empty;
            Convenio = String.Empty; Cedente = String.Empty; CedenteDigito = String.Empty;
            // The int literal 0 converts implicitly to decimal. It equals the default field value,
            // so neither Multa nor Mora notifies here.
            Multa = 0; Mora = 0;
            CodigoTransmissao = String.Empty; CodigoOperacao = String.Empty;
            Instrucao = String.Empty;
            // Sequencial starts at 1, not 0.
            Sequencial = 1;
            DiasNegativacao = 0;
            ApiUsername = String.Empty;
            ApiPassword = String.Empty;
            ApiClientId = String.Empty;
            ApiClientSecret = String.Empty;
            ApiKey = String.Empty;
            // Goes through the property, so IsBoletoViaApi is notified along with
            // FormaEmissaoBoleto whenever this value differs from the enum's zero value.
            FormaEmissaoBoleto = Lorlaren.Core.Model.FormaEmissaoBoleto.Remessa;
            // This overrides the Producao field initializer, so a new Conta starts in Homologacao.
            ApiAmbiente = AmbienteAPI.Homologacao;
            // Both flags already default to false, so these two assignments raise nothing.
            MostrarComprovanteEntregaBoleto = false;
            MostrarInstrucoesImpressao = false;
            // Each instance gets a fresh empty list, so accounts never share one list at creation.
            Permissoes = new List<ContaPermissao>();
        }
        #endregion
    }
}
