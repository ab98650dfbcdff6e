using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Model {
    /// <summary>
    /// Every setter returns early when the new value equals the stored one, so PropertyUpdated
    /// fires only on a real change. That includes the assignments made in the constructor.
    /// </summary>
    public sealed class Conta : ModelBase {
        #region BackFields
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
        private int iprotestoDias;
        private String ibancoCarteira;
        private String ibancoVariacao;
        private String ibancoConvenio;
        private String ibancoCedente;
        private String ibancoCedenteDigito;
        private Decimal iPercentualMulta;
        private Decimal iPercentualJuros;
        private String iCodigoTransmissao;
        private String iCodigoOperacao;
        private String iInstrucao;
        private int iSequencial;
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
        private String iApiUsername;
        private String iApiPassword;
        private String iApiClientId;
        private String iApiClientSecret;
        private String iApiKey;
        #endregion
        #region Properties
        public Int32 Id {
            get => iid;
            set {
                if (iid == value) return;
                iid = value; PropertyUpdated(av.Id);
            }
        }
        public Int32 IdEmpresa {
            get => iidEmpresa;
            set {
                if (iidEmpresa == value) return;
                iidEmpresa = value; PropertyUpdated(av.IdEmpresa);
            }
        }
        public String Nome {
            get => inome;
            set {
                // Ordinal comparison makes a change of case alone count as a change. Null and
                // String.Empty also count as different, since String.Equals does not treat them as
                // equal. The other string setters follow the same rule.
                if (String.Equals(inome, value, StringComparison.Ordinal)) return;
                inome = value; PropertyUpdated(av.Nome);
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
                PropertyUpdated(av.IsCaixa);
                PropertyUpdated(av.IsContaBancaria);
                PropertyUpdated(av.Tipo);
            }
        }
        public AtivoInativo Status {
            get => istatus;
            set {
                if (istatus == value) return;
                istatus = value; PropertyUpdated(av.Status);
            }
        }
        public Int32 BancoNumero {
            get => ibancoNumero;
            set {
                if (ibancoNumero == value) return;
                ibancoNumero = value; PropertyUpdated(av.BancoNumero);
            }
        }
        public String BancoNome {
            get => ibancoNome;
            set {
                if (String.Equals(ibancoNome, value, StringComparison.Ordinal)) return;
                ibancoNome = value; PropertyUpdated(av.BancoNome);
            }
        }
        public String AgenciaNumero {
            get => iagenciaNumero;
            set {
                if (String.Equals(iagenciaNumero, value, StringComparison.Ordinal)) return;
                iagenciaNumero = value; PropertyUpdated(av.AgenciaNumero);
            }
        }
        public String AgenciaDigito {
            get => iagenciaDigito;
            set {
                if (String.Equals(iagenciaDigito, value, StringComparison.Ordinal)) return;
                iagenciaDigito = value; PropertyUpdated(av.AgenciaDigito);
            }
        }
        public String ContaNumero {
            get => icontaNumero;
            set {
                if (String.Equals(icontaNumero, value, StringComparison.Ordinal)) return;
                icontaNumero = value; PropertyUpdated(av.ContaNumero);
            }
        }
        public String ContaDigito {
            get => icontaDigito;
            set {
                if (String.Equals(icontaDigito, value, StringComparison.Ordinal)) return;
                icontaDigito = value; PropertyUpdated(av.ContaDigito);
            }
        }
        public String TitularCnpj {
            get => ititularCnpj;
            set {
                if (String.Equals(ititularCnpj, value, StringComparison.Ordinal)) return;
                ititularCnpj = value; PropertyUpdated(av.TitularCnpj);
            }
        }
        public String TitularNome {
            get => ititularNome;
            set {
                if (String.Equals(ititularNome, value, StringComparison.Ordinal)) return;
                ititularNome = value; PropertyUpdated(av.TitularNome);
            }
        }
        public String TitularLogradouro {
            get => ititularLogradouro;
            set {
                if (String.Equals(ititularLogradouro, value, StringComparison.Ordinal)) return;
                ititularLogradouro = value; PropertyUpdated(av.TitularLogradouro);
            }
        }
        public String TitularNumero {
            get => ititularNumero;
            set {
                if (String.Equals(ititularNumero, value, StringComparison.Ordinal)) return;
                ititularNumero = value; PropertyUpdated(av.TitularNumero);
            }
        }
        public String TitularComplemento {
            get => ititularComplemento;
            set {
                if (String.Equals(ititularComplemento, value, StringComparison.Ordinal)) return;
                ititularComplemento = value; PropertyUpdated(av.TitularComplemento);
            }
        }
        public String TitularCep {
            get => ititularCep;
            set {
                if (String.Equals(ititularCep, value, StringComparison.Ordinal)) return;
                ititularCep = value; PropertyUpdated(av.TitularCep);
            }
        }
        public String TitularBairro {
            get => ititularBairro;
            set {
                if (String.Equals(ititularBairro, value, StringComparison.Ordinal)) return;
                ititularBairro = value; PropertyUpdated(av.TitularBairro);
            }
        }
        public Cidade TitularCidade {
            get => ititularCidade;
            set {
                // Object.Equals handles null on either side and then defers to Cidade's own
                // Equals. Whether a different instance counts as "unchanged" therefore depends on
                // that type.
                if (Object.Equals(ititularCidade, value)) return;
                ititularCidade = value; PropertyUpdated(av.TitularCidade);
            }
        }
        public LayoutRemessa LayoutBoleto {
            get => ilayoutBoleto;
            set {
                if (ilayoutBoleto == value) return;
                ilayoutBoleto = value; PropertyUpdated(av.LayoutBoleto);
            }
        }
        public EmissaoBoleto BoletoEmissor {
            get => iboletoEmissor;
            set {
                if (iboletoEmissor == value) return;
                iboletoEmissor = value; PropertyUpdated(av.BoletoEmissor);
            }
        }
        public int DiasProtesto {
            get => iprotestoDias;
            set {
                if (iprotestoDias == value) return;
                iprotestoDias = value; PropertyUpdated(av.DiasProtesto);
            }
        }
        public String Carteira {
            get => ibancoCarteira;
            set {
                if (String.Equals(ibancoCarteira, value, StringComparison.Ordinal)) return;
                ibancoCarteira = value; PropertyUpdated(av.Carteira);
            }
        }
        public String Variacao {
            get => ibancoVariacao;
            set {
                if (String.Equals(ibancoVariacao, value, StringComparison.Ordinal)) return;
                ibancoVariacao = value; PropertyUpdated(av.Variacao);
            }
        }
        public String Convenio {
            get => ibancoConvenio;
            set {
                if (String.Equals(ibancoConvenio, value, StringComparison.Ordinal)) return;
                ibancoConvenio = value; PropertyUpdated(av.Convenio);
            }
        }
        public String Cedente {
            get => ibancoCedente;
            set {
                if (String.Equals(ibancoCedente, value, StringComparison.Ordinal)) return;
                ibancoCedente = value; PropertyUpdated(av.Cedente);
            }
        }
        public String CedenteDigito {
            get => ibancoCedenteDigito;
            set {
                if (String.Equals(ibancoCedenteDigito, value, StringComparison.Ordinal)) return;
                ibancoCedenteDigito = value; PropertyUpdated(av.CedenteDigito);
            }
        }
        public Decimal Multa {
            get => iPercentualMulta;
            set {
                // Decimal equality ignores scale: 2.5 and 2.50 compare equal, so switching between
                // them raises nothing. The Decimal.Equals check in Mora behaves the same way.
                if (iPercentualMulta == value) return;
                iPercentualMulta = value; PropertyUpdated(av.Multa);
            }
        }
        public Decimal Mora {
            get => iPercentualJuros;
            set {
                if (Decimal.Equals(iPercentualJuros, value)) return;
                iPercentualJuros = value; PropertyUpdated(av.Mora);
            }
        }
        public String CodigoTransmissao {
            get => iCodigoTransmissao;
            set {
                if (String.Equals(iCodigoTransmissao, value, StringComparison.Ordinal)) return;
                iCodigoTransmissao = value; PropertyUpdated(av.CodigoTransmissao);
            }
        }
        public String CodigoOperacao {
            get => iCodigoOperacao;
            set {
                if (String.Equals(iCodigoOperacao, value, StringComparison.Ordinal)) return;
                iCodigoOperacao = value; PropertyUpdated(av.CodigoOperacao);
            }
        }
        public String Instrucao {
            get => iInstrucao;
            set {
                if (String.Equals(iInstrucao, value, StringComparison.Ordinal)) return;
                iInstrucao = value; PropertyUpdated(av.Instrucao);
            }
        }
        public int Sequencial {
            get => iSequencial;
            set {
                if (iSequencial == value) return;
                iSequencial = value;
                PropertyUpdated(av.Sequencial);
            }
        }
        public List<ContaPermissao> Permissoes {
            get => ipermissoes;
            set {
                // List<T> does not override Equals, so this is a reference comparison. Adding or
                // removing items on the current list raises no notification; only assigning a
                // different list instance does.
                if (Object.Equals(ipermissoes, value)) return;
                ipermissoes = value; PropertyUpdated(av.Permissoes);
            }
        }
        public Boolean MostrarComprovanteEntregaBoleto {
            get => iMostrarComprovanteEntregaBoleto;
            set {
                if (iMostrarComprovanteEntregaBoleto == value) return;
                iMostrarComprovanteEntregaBoleto = value;
                PropertyUpdated(av.MostrarComprovanteEntregaBoleto);
            }
        }
        public Boolean MostrarInstrucoesImpressao {
            get => iMostrarInstrucoesImpressao;
            set {
                if (iMostrarInstrucoesImpressao == value) return;
                iMostrarInstrucoesImpressao = value;
                PropertyUpdated(av.MostrarInstrucoesImpressao);
            }
        }
        public int DiasNegativacao {
            get => iDiasNegativacao;
            set {
                if (iDiasNegativacao == value) return;
                iDiasNegativacao = value;
                PropertyUpdated(av.DiasNegativacao);
            }
        }
        /// <summary>
        /// These read-only views of Tipo are notified through the Tipo setter.
        /// </summary>
        public Boolean IsCaixa => Tipo == TipoConta.Caixa;
        public Boolean IsContaBancaria => Tipo == TipoConta.ContaBancaria;
        /// <summary>
        /// The enum is qualified with its namespace because, inside this class, FormaEmissaoBoleto
        /// also names the property below.
        /// </summary>
        public Boolean IsBoletoViaApi => FormaEmissaoBoleto == Lorlaren.Core.Model.FormaEmissaoBoleto.Api;
        public FormaEmissaoBoleto FormaEmissaoBoleto {
            get => iformaEmissaoBoleto;
            set {
                if (iformaEmissaoBoleto == value) return;
                iformaEmissaoBoleto = value;
                // IsBoletoViaApi is derived from this value, so it is notified here too.
                PropertyUpdated(av.IsBoletoViaApi);
                PropertyUpdated(av.FormaEmissaoBoleto);
            }
        }
        public AmbienteAPI ApiAmbiente {
            get => iApiAmbiente;
            set {
                if (iApiAmbiente == value) return;
                iApiAmbiente = value;
                PropertyUpdated(av.ApiAmbiente);
            }
        }
        public String ApiUsername {
            get => iApiUsername;
            set {
                if (String.Equals(iApiUsername, value, StringComparison.Ordinal)) return;
                iApiUsername = value;
                PropertyUpdated(av.ApiUsername);
            }
        }
        public String ApiPassword {
            get => iApiPassword;
            set {
                if (String.Equals(iApiPassword, value, StringComparison.Ordinal)) return;
                iApiPassword = value;
                PropertyUpdated(av.ApiPassword);
            }
        }
        public String ApiClientId {
            get => iApiClientId;
            set {
                if (String.Equals(iApiClientId, value, StringComparison.Ordinal)) return;
                iApiClientId = value;
                PropertyUpdated(av.ApiClientId);
            }
        }
        public String ApiClientSecret {
            get => iApiClientSecret;
            set {
                if (String.Equals(iApiClientSecret, value, StringComparison.Ordinal)) return;
                iApiClientSecret = value;
                PropertyUpdated(av.ApiClientSecret);
            }
        }
        public String ApiKey {
            get => iApiKey;
            set {
                if (String.Equals(iApiKey, value, StringComparison.Ordinal)) return;
                iApiKey = value;
                PropertyUpdated(av.ApiKey);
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
            Id = 0; IdEmpresa = 0; Nome = String.Empty;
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
            FormaEmissaoBoleto = Lorlaren.Core.Model.FormaEmissaoBoleto.Remessa;
            // This overrides the Producao field initializer, so a new Conta starts in Homologacao.
            ApiAmbiente = AmbienteAPI.Homologacao;
            MostrarComprovanteEntregaBoleto = false;
            MostrarInstrucoesImpressao = false;
            // Each instance gets a fresh empty list, so accounts never share one list at creation.
            Permissoes = new List<ContaPermissao>();
        }
        #endregion
    }
}
