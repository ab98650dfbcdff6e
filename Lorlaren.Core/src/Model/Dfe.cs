/*
 * Holds one Dfe record as a change-notifying model: each public property wraps a private field,
 * and its setter compares the incoming value with the field, returns early when they are equal,
 * and otherwise stores it and calls Lorlaren_NotifyPropertyChanged. Setters whose field feeds a
 * computed property also raise that computed property's name, before their own. The computed
 * read-only members group the record by Modelo and EmissaoPropria, and they pick which Pessoa to
 * present. Two DateTime proxies read and write the DateTimeOffset emission and operation fields.
 * The constructor sets its defaults through the setters, so these same equality and notification
 * rules apply from the start.
 */
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Model 
{
    /// <summary>
    /// Lorlaren_NotifyPropertyChanged is called unqualified and is not defined in this class, so it
    /// comes from ModelBase. Because the class is sealed, the notification lists in these setters
    /// are all the dependency wiring this type has.
    /// </summary>
    public sealed class Dfe : ModelBase
    {
        private long __id;

        public long Id
        {
            get => __id;
            // Every setter in this class has the same three steps: compare, then return on
            // equality so a no-op assignment raises nothing, then store and notify. Value-typed
            // fields such as this one compare with ==.
            set
            {
                if (__id == value)
                {
                    return;
                }

                __id = value;

                // The notification is raised after the field is written, so a listener that reads
                // Id in its handler sees the new value.
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

        private int __idEmpresa;

        public int IdEmpresa
        {
            get => __idEmpresa;
            set
            {
                if (__idEmpresa == value)
                {
                    return;
                }

                __idEmpresa = value;

                Lorlaren_NotifyPropertyChanged(nameof(IdEmpresa));
            }
        }

        private bool __emissaoPropria;

        public bool EmissaoPropria
        {
            get => __emissaoPropria;
            // IsNFeTerceiro, IsNFePropria, IsEntradaRealizada and PessoaProxy all read this flag,
            // so each is raised here. IsNFe and IsCupom depend only on Modelo and are not raised.
            // Dropping a name from this list leaves anything bound to that member showing a stale
            // value.
            set
            {
                if (__emissaoPropria == value)
                {
                    return;
                }

                __emissaoPropria = value;

                Lorlaren_NotifyPropertyChanged(nameof(PessoaProxy));
                Lorlaren_NotifyPropertyChanged(nameof(IsNFeTerceiro));
                Lorlaren_NotifyPropertyChanged(nameof(IsEntradaRealizada));
                Lorlaren_NotifyPropertyChanged(nameof(IsNFePropria));
                Lorlaren_NotifyPropertyChanged(nameof(EmissaoPropria));
            }
        }

        private bool __importacaoXml;

        public bool ImportacaoXml
        {
            get => __importacaoXml;
            set
            {
                if (__importacaoXml == value)
                {
                    return;
                }

                __importacaoXml = value;

                Lorlaren_NotifyPropertyChanged(nameof(ImportacaoXml));
            }
        }

        private DfeModelo __modelo;

        public DfeModelo Modelo
        {
            get => __modelo;
            // IsNFe and IsCupom read Modelo directly, and every other computed flag and
            // PessoaProxy read it through them, hence the long list. Example: changing Modelo from
            // NFe to NFCe turns IsNFe false and IsCupom true. That makes IsNFeTerceiro,
            // IsNFePropria, IsEntradaRealizada and IsNfeFromRomaneio false, and, when
            // EmissaoPropria is true, moves PessoaProxy from Destinatario to the configured
            // ClienteConsumidor.
            set
            {
                if (__modelo == value)
                {
                    return;
                }

                __modelo = value;

                Lorlaren_NotifyPropertyChanged(nameof(IsNFe));
                Lorlaren_NotifyPropertyChanged(nameof(IsNFeTerceiro));
                Lorlaren_NotifyPropertyChanged(nameof(IsEntradaRealizada));
                Lorlaren_NotifyPropertyChanged(nameof(IsNFePropria));
                Lorlaren_NotifyPropertyChanged(nameof(IsNfeFromRomaneio));
                Lorlaren_NotifyPropertyChanged(nameof(IsCupom));
                Lorlaren_NotifyPropertyChanged(nameof(PessoaProxy));
                Lorlaren_NotifyPropertyChanged(nameof(Modelo));
            }
        }

        private DfeStatus __status;

        public DfeStatus Status
        {
            get => __status;
            set
            {
                if (__status == value)
                {
                    return;
                }

                __status = value;

                Lorlaren_NotifyPropertyChanged(nameof(Status));
            }
        }

        private string __versao;

        public string Versao
        {
            get => __versao;
            set
            {
                // Strings are compared ordinally, so a change of case only, such as "a" to "A",
                // counts as a change. Null and String.Empty are different, so the constructor's
                // String.Empty assignment stores the value and notifies.
                if (String.Equals(__versao, value, StringComparison.Ordinal))
                {
                    return;
                }

                __versao = value;

                Lorlaren_NotifyPropertyChanged(nameof(Versao));
            }
        }

        private string __versaoAplicativo;

        public string VersaoAplicativo
        {
            get => __versaoAplicativo;
            set
            {
                if (String.Equals(__versaoAplicativo, value, StringComparison.Ordinal))
                {
                    return;
                }

                __versaoAplicativo = value;

                Lorlaren_NotifyPropertyChanged(nameof(VersaoAplicativo));
            }
        }

        private int __serie;

        public int Serie
        {
            get => __serie;
            set
            {
                if (__serie == value)
                {
                    return;
                }

                __serie = value;

                Lorlaren_NotifyPropertyChanged(nameof(Serie));
            }
        }

        private long __numero;

        public long Numero
        {
            get => __numero;
            set
            {
                if (__numero == value)
                {
                    return;
                }

                __numero = value;

                Lorlaren_NotifyPropertyChanged(nameof(Numero));
            }
        }

        private Pessoa __emitente;

        public Pessoa Emitente
        {
            get => __emitente;
            set
            {
                // object.Equals returns true for the same reference or for two nulls, and
                // otherwise uses the value's own Equals. Assigning null to a field that is already
                // null therefore raises nothing.
                if (object.Equals(__emitente, value))
                {
                    return;
                }

                __emitente = value;

                // PessoaProxy returns Emitente when EmissaoPropria is false, so a new Emitente
                // must be announced under that name as well.
                Lorlaren_NotifyPropertyChanged(nameof(PessoaProxy));
                Lorlaren_NotifyPropertyChanged(nameof(Emitente));
            }
        }

        private Pessoa __destinatario;

        public Pessoa Destinatario
        {
            get => __destinatario;
            set
            {
                if (object.Equals(__destinatario, value))
                {
                    return;
                }

                __destinatario = value;

                // PessoaProxy returns Destinatario for an own-emission record that is not IsCupom,
                // so it is raised along with this property.
                Lorlaren_NotifyPropertyChanged(nameof(PessoaProxy));
                Lorlaren_NotifyPropertyChanged(nameof(Destinatario));
            }
        }

        private DateTimeOffset __dataHoraEmissao;

        public DateTimeOffset DataHoraEmissao
        {
            get => __dataHoraEmissao;
            set
            {
                // DateTimeOffset.Equals compares the UTC instant and ignores the offset. For
                // example, 13:00 at -03:00 and 16:00 at +00:00 are equal, so assigning the second
                // keeps the first value and its offset, and raises nothing.
                if (DateTimeOffset.Equals(__dataHoraEmissao, value))
                {
                    return;
                }

                __dataHoraEmissao = value;

                // DataHoraEmissaoProxy is computed from this field, so it is raised here. Setting
                // DataHoraEmissao directly still updates anything bound to the proxy.
                Lorlaren_NotifyPropertyChanged(nameof(DataHoraEmissaoProxy));
                Lorlaren_NotifyPropertyChanged(nameof(DataHoraEmissao));
            }
        }

        private DateTimeOffset __dataHoraOperacao;

        public DateTimeOffset DataHoraOperacao
        {
            get => __dataHoraOperacao;
            set
            {
                if (DateTimeOffset.Equals(__dataHoraOperacao, value))
                {
                    return;
                }

                __dataHoraOperacao = value;

                Lorlaren_NotifyPropertyChanged(nameof(DataHoraOperacaoProxy));
                Lorlaren_NotifyPropertyChanged(nameof(DataHoraOperacao));
            }
        }

        private DateTimeOffset? __dataHoraPrevisaoEntrega;

        public DateTimeOffset? DataHoraPrevisaoEntrega
        {
            get => __dataHoraPrevisaoEntrega;
            set
            {
                // Nullable.Equals treats two nulls as equal and a null against a value as
                // different. A null-to-null assignment is skipped, while any move between null and
                // a value notifies.
                if (Nullable.Equals(__dataHoraPrevisaoEntrega, value))
                {
                    return;
                }

                __dataHoraPrevisaoEntrega = value;

                Lorlaren_NotifyPropertyChanged(nameof(DataHoraPrevisaoEntrega));
            }
        }

        private NaturezaOperacao __naturezaOperacao;

        /// <summary>
        /// Compared with object.Equals like the other reference-typed parts. Whether two distinct
        /// NaturezaOperacao instances count as equal depends on that type's own Equals.
        /// </summary>
        public NaturezaOperacao NaturezaOperacao
        {
            get => __naturezaOperacao;
            set
            {
                if (object.Equals(__naturezaOperacao, value))
                {
                    return;
                }

                __naturezaOperacao = value;

                Lorlaren_NotifyPropertyChanged(nameof(NaturezaOperacao));
            }
        }

        private DfeAmbiente __ambiente;

        public DfeAmbiente Ambiente
        {
            get => __ambiente;
            set
            {
                if (__ambiente == value)
                {
                    return;
                }

                __ambiente = value;

                Lorlaren_NotifyPropertyChanged(nameof(Ambiente));
            }
        }

        private DfeTipo __tipo;

        public DfeTipo Tipo
        {
            get => __tipo;
            set
            {
                if (__tipo == value)
                {
                    return;
                }

                __tipo = value;

                Lorlaren_NotifyPropertyChanged(nameof(Tipo));
            }
        }

        private DfeTipoEmissao __tipoEmissao;

        public DfeTipoEmissao TipoEmissao
        {
            get => __tipoEmissao;
            set
            {
                if (__tipoEmissao == value)
                {
                    return;
                }

                __tipoEmissao = value;

                Lorlaren_NotifyPropertyChanged(nameof(TipoEmissao));
            }
        }

        private DfeFinalidade __finalidade;

        public DfeFinalidade Finalidade
        {
            get => __finalidade;
            set
            {
                if (__finalidade == value)
                {
                    return;
                }

                __finalidade = value;

                Lorlaren_NotifyPropertyChanged(nameof(Finalidade));
            }
        }

        private bool __consumidorFinal;

        public bool IsConsumidorFinal
        {
            get => __consumidorFinal;
            set
            {
                if (__consumidorFinal == value)
                {
                    return;
                }

                __consumidorFinal = value;

                Lorlaren_NotifyPropertyChanged(nameof(IsConsumidorFinal));
            }
        }

        private DfePresencaComprador? __presencaComprador;

        /// <summary>
        /// Null is a valid, distinct state here. The constructor stores null, which matches the
        /// field's default, so it raises no notification.
        /// </summary>
        public DfePresencaComprador? PresencaComprador
        {
            get => __presencaComprador;
            set
            {
                if (Nullable.Equals(__presencaComprador, value))
                {
                    return;
                }

                __presencaComprador = value;

                Lorlaren_NotifyPropertyChanged(nameof(PresencaComprador));
            }
        }

        private string __informacoesComplementares;

        public string InformacoesComplementares
        {
            get => __informacoesComplementares;
            set
            {
                if (String.Equals(__informacoesComplementares, value, StringComparison.Ordinal))
                {
                    return;
                }

                __informacoesComplementares = value;

                Lorlaren_NotifyPropertyChanged(nameof(InformacoesComplementares));
            }
        }

        private string __informacoesAdicionaisFisco;

        public string InformacoesAdicionaisFisco
        {
            get => __informacoesAdicionaisFisco;
            set
            {
                if (String.Equals(__informacoesAdicionaisFisco, value, StringComparison.Ordinal))
                {
                    return;
                }

                __informacoesAdicionaisFisco = value;

                Lorlaren_NotifyPropertyChanged(nameof(InformacoesAdicionaisFisco));
            }
        }

        private string __cnpjCupom;

        public string CnpjCupom
        {
            get => __cnpjCupom;
            set
            {
                if (String.Equals(__cnpjCupom, value, StringComparison.Ordinal))
                {
                    return;
                }

                __cnpjCupom = value;

                Lorlaren_NotifyPropertyChanged(nameof(CnpjCupom));
            }
        }

        private string __nomeCupom;

        public string NomeCupom
        {
            get => __nomeCupom;
            set
            {
                if (String.Equals(__nomeCupom, value, StringComparison.Ordinal))
                {
                    return;
                }

                __nomeCupom = value;

                Lorlaren_NotifyPropertyChanged(nameof(NomeCupom));
            }
        }

        private string __chaveAcesso;

        public string ChaveAcesso
        {
            get => __chaveAcesso;
            set
            {
                if (String.Equals(__chaveAcesso, value, StringComparison.Ordinal))
                {
                    return;
                }

                __chaveAcesso = value;

                Lorlaren_NotifyPropertyChanged(nameof(ChaveAcesso));
            }
        }
        
        private int? __numeroSessao;

        /// <summary>
        /// The nullable int compares with Nullable.Equals, so 0 and null are different values and
        /// switching between them notifies.
        /// </summary>
        public int? NumeroSessao
        {
            get => __numeroSessao;
            set
            {
                if (Nullable.Equals(__numeroSessao, value))
                {
                    return;
                }

                __numeroSessao = value;

                Lorlaren_NotifyPropertyChanged(nameof(NumeroSessao));
            }
        }

        private string __protocoloEmissao;

        public string ProtocoloEmissao
        {
            get => __protocoloEmissao;
            set
            {
                if (String.Equals(__protocoloEmissao, value, StringComparison.Ordinal))
                {
                    return;
                }

                __protocoloEmissao = value;

                Lorlaren_NotifyPropertyChanged(nameof(ProtocoloEmissao));
            }
        }

        private string __msgEmissaoCodigo;

        public string MsgEmissaoCodigo
        {
            get => __msgEmissaoCodigo;
            set
            {
                if (String.Equals(__msgEmissaoCodigo, value, StringComparison.Ordinal))
                {
                    return;
                }

                __msgEmissaoCodigo = value;

                Lorlaren_NotifyPropertyChanged(nameof(MsgEmissaoCodigo));
            }
        }

        private string __msgEmissaoMensagem;

        public string MsgEmissaoMensagem
        {
            get => __msgEmissaoMensagem;
            set
            {
                if (String.Equals(__msgEmissaoMensagem, value, StringComparison.Ordinal))
                {
                    return;
                }

                __msgEmissaoMensagem = value;

                Lorlaren_NotifyPropertyChanged(nameof(MsgEmissaoMensagem));
            }
        }

        private string __chaveAcessoCancelamento;

        public string ChaveAcessoCancelamento
        {
            get => __chaveAcessoCancelamento;
            set
            {
                if (String.Equals(__chaveAcessoCancelamento, value, StringComparison.Ordinal))
                {
                    return;
                }

                __chaveAcessoCancelamento = value;

                Lorlaren_NotifyPropertyChanged(nameof(ChaveAcessoCancelamento));
            }
        }

        private DateTimeOffset? __dataHoraContingencia;

        public DateTimeOffset? DataHoraContingencia
        {
            get => __dataHoraContingencia;
            set
            {
                if (Nullable.Equals(__dataHoraContingencia, value))
                {
                    return;
                }

                __dataHoraContingencia = value;

                Lorlaren_NotifyPropertyChanged(nameof(DataHoraContingencia));
            }
        }

        private string __justificativaContingencia;

        public string JustificativaContingencia
        {
            get => __justificativaContingencia;
            set
            {
                if (String.Equals(__justificativaContingencia, value, StringComparison.Ordinal))
                {
                    return;
                }

                __justificativaContingencia = value;

                Lorlaren_NotifyPropertyChanged(nameof(JustificativaContingencia));
            }
        }

        private DfeTipoNotaDebito? __tipoNotaDebito;

        public DfeTipoNotaDebito? TipoNotaDebito
        {
            get => __tipoNotaDebito;
            set
            {
                if (Nullable.Equals(__tipoNotaDebito, value))
                {
                    return;
                }

                __tipoNotaDebito = value;

                Lorlaren_NotifyPropertyChanged(nameof(TipoNotaDebito));
            }
        }
        
        private DfeTipoNotaCredito? __tipoNotaCredito;

        public DfeTipoNotaCredito? TipoNotaCredito
        {
            get => __tipoNotaCredito;
            set
            {
                if (Nullable.Equals(__tipoNotaCredito, value))
                {
                    return;
                }

                __tipoNotaCredito = value;

                Lorlaren_NotifyPropertyChanged(nameof(TipoNotaCredito));
            }
        }

        private DfeTipoEnteGov? __compraGovTpEnteGov;

        public DfeTipoEnteGov? CompraGovTipoEnteGov
        {
            get => __compraGovTpEnteGov;
            set
            {
                if (Nullable.Equals(__compraGovTpEnteGov, value))
                {
                    return;
                }

                __compraGovTpEnteGov = value;

                Lorlaren_NotifyPropertyChanged(nameof(CompraGovTipoEnteGov));
            }
        }

        private DfeTipoOperacaoGovernamental? __compraGovTpOperacao;

        public DfeTipoOperacaoGovernamental? CompraGovTipoOperacao
        {
            get => __compraGovTpOperacao;
            set
            {
                if (Nullable.Equals(__compraGovTpOperacao, value))
                {
                    return;
                }

                __compraGovTpOperacao = value;

                Lorlaren_NotifyPropertyChanged(nameof(CompraGovTipoOperacao));
            }
        }

        private decimal? __compraGovPercentualReducao;

        public decimal? CompraGovPercentualReducao
        {
            get => __compraGovPercentualReducao;
            set
            {
                // Nullable.Equals uses decimal equality, which ignores scale. Changing 10.0 to
                // 10.00 counts as no change, and the stored value keeps its original scale.
                if (Nullable.Equals(__compraGovPercentualReducao, value))
                {
                    return;
                }

                __compraGovPercentualReducao = value;

                Lorlaren_NotifyPropertyChanged(nameof(CompraGovPercentualReducao));
            }
        }

        private DfeEndereco __enderecoEntrega;

        public DfeEndereco EnderecoEntrega
        {
            get => __enderecoEntrega;
            set
            {
                if (object.Equals(__enderecoEntrega, value))
                {
                    return;
                }

                __enderecoEntrega = value;

                Lorlaren_NotifyPropertyChanged(nameof(EnderecoEntrega));
            }
        }

        private DfeEndereco __enderecoRetirada;

        public DfeEndereco EnderecoRetirada
        {
            get => __enderecoRetirada;
            set
            {
                if (object.Equals(__enderecoRetirada, value))
                {
                    return;
                }

                __enderecoRetirada = value;

                Lorlaren_NotifyPropertyChanged(nameof(EnderecoRetirada));
            }
        }

        private DfeCompra __dadosCompra;

        public DfeCompra DadosCompra
        {
            get => __dadosCompra;
            set
            {
                if (object.Equals(__dadosCompra, value))
                {
                    return;
                }

                __dadosCompra = value;

                Lorlaren_NotifyPropertyChanged(nameof(DadosCompra));
            }
        }

        private DfeExportacao __dadosExportacao;

        public DfeExportacao DadosExportacao
        {
            get => __dadosExportacao;
            set
            {
                if (object.Equals(__dadosExportacao, value))
                {
                    return;
                }

                __dadosExportacao = value;

                Lorlaren_NotifyPropertyChanged(nameof(DadosExportacao));
            }
        }

        private DfeTransporte __dadosTransporte;

        public DfeTransporte DadosTransporte
        {
            get => __dadosTransporte;
            set
            {
                if (object.Equals(__dadosTransporte, value))
                {
                    return;
                }

                __dadosTransporte = value;

                Lorlaren_NotifyPropertyChanged(nameof(DadosTransporte));
            }
        }

        private DfeCobranca __dadosCobranca;

        public DfeCobranca DadosCobranca
        {
            get => __dadosCobranca;
            set
            {
                if (object.Equals(__dadosCobranca, value))
                {
                    return;
                }

                __dadosCobranca = value;

                Lorlaren_NotifyPropertyChanged(nameof(DadosCobranca));
            }
        }

        private DfePagamento __dadosPagamento;

        public DfePagamento DadosPagamento
        {
            get => __dadosPagamento;
            set
            {
                if (object.Equals(__dadosPagamento, value))
                {
                    return;
                }

                __dadosPagamento = value;

                Lorlaren_NotifyPropertyChanged(nameof(DadosPagamento));
            }
        }

        private List<DfeDoctoReferenciado> __documentosReferenciados;

        public List<DfeDoctoReferenciado> DocumentosReferenciados
        {
            get => __documentosReferenciados;
            set
            {
                // List<T> does not override Equals, so this is reference equality. Reassigning the
                // same list instance raises nothing, and adding to or removing from the list
                // raises no notification from this class. Only assigning a different list instance
                // (or null) notifies.
                if (object.Equals(__documentosReferenciados, value))
                {
                    return;
                }

                __documentosReferenciados = value;

                Lorlaren_NotifyPropertyChanged(nameof(DocumentosReferenciados));
            }
        }

        private DfeCana __dadosCana;

        public DfeCana DadosCana
        {
            get => __dadosCana;
            set
            {
                if (object.Equals(__dadosCana, value))
                {
                    return;
                }

                __dadosCana = value;

                Lorlaren_NotifyPropertyChanged(nameof(DadosCana));
            }
        }

        private DfeTotal __totais;

        public DfeTotal Totais
        {
            get => __totais;
            set
            {
                if (object.Equals(__totais, value))
                {
                    return;
                }

                __totais = value;

                Lorlaren_NotifyPropertyChanged(nameof(Totais));
            }
        }

        private List<DfeItem> __itens;

        public List<DfeItem> Itens
        {
            get => __itens;
            set
            {
                // Same reference rule as the other lists. Code that changes the contents of Itens
                // gets no Itens notification from this setter.
                if (object.Equals(__itens, value))
                {
                    return;
                }

                __itens = value;

                Lorlaren_NotifyPropertyChanged(nameof(Itens));
            }
        }

        private List<DfeEvento> __eventos;

        public List<DfeEvento> Eventos
        {
            get => __eventos;
            set
            {
                // The constructor leaves Eventos null, so readers must handle null until a list is
                // assigned.
                if (object.Equals(__eventos, value))
                {
                    return;
                }

                __eventos = value;

                Lorlaren_NotifyPropertyChanged(nameof(Eventos));
            }
        }

        private RomaneioEntrega __romaneioEntrega;

        public RomaneioEntrega RomaneioEntrega
        {
            get => __romaneioEntrega;
            set
            {
                if (object.Equals(__romaneioEntrega, value))
                {
                    return;
                }

                __romaneioEntrega = value;

                // IsNfeFromRomaneio reads RomaneioEntrega?.Id, so replacing the instance is
                // announced under that name. A later change to Id inside the same RomaneioEntrega
                // raises nothing here.
                Lorlaren_NotifyPropertyChanged(nameof(IsNfeFromRomaneio));
                Lorlaren_NotifyPropertyChanged(nameof(RomaneioEntrega));
            }
        }

        private DfeEntradaEstoque __entradaEstoque;

        public DfeEntradaEstoque EntradaEstoque
        {
            get => __entradaEstoque;
            set
            {
                if (object.Equals(__entradaEstoque, value))
                {
                    return;
                }

                __entradaEstoque = value;

                // IsEntradaRealizada tests EntradaEstoque for null, so assigning or clearing it
                // must also raise that name.
                Lorlaren_NotifyPropertyChanged(nameof(IsEntradaRealizada));
                Lorlaren_NotifyPropertyChanged(nameof(EntradaEstoque));
            }
        }

        private bool __hasConhecimento;

        public bool HasConhecimento
        {
            get => __hasConhecimento;
            set
            {
                if (__hasConhecimento == value)
                {
                    return;
                }

                __hasConhecimento = value;

                Lorlaren_NotifyPropertyChanged(nameof(HasConhecimento));
            }
        }

        /// <summary>
        /// The constructor does not assign Faturas, so a new instance holds null here.
        /// EntradaEstoque is also left unassigned and starts null.
        /// </summary>
        private List<Fatura> __faturas;
        public List<Fatura> Faturas
        {
            get => __faturas;
            set
            {
                if (object.Equals(__faturas, value))
                {
                    return;
                }

                __faturas = value;

                Lorlaren_NotifyPropertyChanged(nameof(Faturas));
            }
        }

        /// <summary>
        /// True only when IsNFe holds, EmissaoPropria is false and EntradaEstoque is set. Since the
        /// constructor never sets EntradaEstoque, a new instance reports false until one is
        /// assigned. Its change notification comes from the EmissaoPropria, Modelo and
        /// EntradaEstoque setters.
        /// </summary>
        public bool IsEntradaRealizada => IsNFeTerceiro && EntradaEstoque != null;
        
        /// <summary>
        /// There are three cases. When EmissaoPropria is false it returns Emitente. When
        /// EmissaoPropria is true and the record is not IsCupom it returns Destinatario. When
        /// EmissaoPropria is true and the record is IsCupom it returns
        /// Configuracao.Current.ConfiguracaoVenda.ClienteConsumidor. Configuracao.Current is read
        /// only in that last case, and a change under it raises nothing from this class. Example:
        /// EmissaoPropria true with Modelo Sat gives ClienteConsumidor, even when Destinatario is
        /// set.
        /// </summary>
        public Pessoa PessoaProxy => !EmissaoPropria ? Emitente : (!IsCupom ? Destinatario : Configuracao.Current.ConfiguracaoVenda.ClienteConsumidor);
        /// <summary>
        /// NFe and SN count as IsNFe. A Modelo outside both this pair and the IsCupom pair makes
        /// both flags false. An own-emission record with such a Modelo then presents Destinatario
        /// through PessoaProxy.
        /// </summary>
        public bool IsNFe => Modelo == DfeModelo.NFe || Modelo == DfeModelo.SN;
        public bool IsCupom => Modelo == DfeModelo.Sat || Modelo == DfeModelo.NFCe;
        /// <summary>
        /// IsNFeTerceiro and IsNFePropria never hold together, and both are false whenever IsNFe is
        /// false.
        /// </summary>
        public bool IsNFeTerceiro => IsNFe && !EmissaoPropria;
        public bool IsNFePropria => IsNFe && EmissaoPropria;
        /// <summary>
        /// When RomaneioEntrega is null, the null-conditional yields null and the lifted &gt;
        /// comparison is false. A missing romaneio and an Id of 0 or less therefore both give
        /// false.
        /// </summary>
        public bool IsNfeFromRomaneio => IsNFe && RomaneioEntrega?.Id > 0;

        public DateTime DataHoraEmissaoProxy
        {
            // DateTimeOffset.DateTime returns the clock reading at the stored offset, with Kind
            // Unspecified, and drops the offset.
            get => DataHoraEmissao.DateTime;
            set
            {
                // DateTime.Equals compares ticks only and ignores Kind, so this check compares
                // clock readings, not instants.
                if (DateTime.Equals(DataHoraEmissaoProxy, value))
                {
                    return;
                }

                // The implicit conversion to DateTimeOffset gives Utc-kind values an offset of
                // zero and Local or Unspecified values the machine's local offset. The
                // DataHoraEmissao setter then applies its instant comparison. Example: stored
                // 10:00 at -03:00, and 13:00 Utc assigned here. The clock readings differ, so the
                // code continues. The converted 13:00 at +00:00 is the same instant, so the field
                // keeps 10:00 at -03:00, yet the proxy name below is still raised. When the
                // instant does change, listeners receive DataHoraEmissaoProxy twice: once from the
                // inner setter and once here.
                DataHoraEmissao = value;

                Lorlaren_NotifyPropertyChanged(nameof(DataHoraEmissaoProxy));
            }
        }
        public DateTime DataHoraOperacaoProxy 
        { 
            // As with the emission proxy, this returns the clock reading at the stored offset,
            // without the offset.
            get => DataHoraOperacao.DateTime; 
            set
            {
                if (DateTime.Equals(DataHoraOperacaoProxy, value))
                {
                    return;
                }

                // The same conversion and instant rule as DataHoraEmissaoProxy applies. If a
                // differing clock reading maps to the stored instant, the field is unchanged but
                // the proxy notification below still fires.
                DataHoraOperacao = value;

                Lorlaren_NotifyPropertyChanged(nameof(DataHoraOperacaoProxy));
            }
        }

        /// <summary>
        /// Defaults are assigned through the public setters rather than the fields. Each value that
        /// differs from its field's default stores and raises its notifications, dependents
        /// included, during construction. Values equal to the default, such as Id = 0,
        /// EmissaoPropria = false, Emitente = null and the null strings, return early.
        /// </summary>
        public Dfe()
        {
            Id = 0;
            // IdEmpresa starts at 1, not 0, so this assignment stores the value and notifies.
            IdEmpresa = 1;
            EmissaoPropria = false;
            Modelo = DfeModelo.NFe;
            Status = DfeStatus.Pendente;
            Versao = String.Empty;
            VersaoAplicativo = String.Empty;
            Serie = 0;
            Numero = 0;
            Emitente = null;
            Destinatario = null;
            // DateTime.Now has Local kind, so the stored DataHoraEmissao carries the machine's
            // current UTC offset. DataHoraOperacao is set from a separate DateTime.Now call, so
            // the two values can differ slightly.
            DataHoraEmissao = DateTime.Now;
            DataHoraOperacao = DateTime.Now;
            // Each record gets its own NaturezaOperacao instance, so NaturezaOperacao is not null
            // after construction.
            NaturezaOperacao = new NaturezaOperacao();
            Ambiente = DfeAmbiente.Producao;
            Tipo = DfeTipo.Saida;
            TipoEmissao = DfeTipoEmissao.Normal;
            Finalidade = DfeFinalidade.Normal;
            IsConsumidorFinal = false;
            PresencaComprador = null;
            InformacoesComplementares = String.Empty;
            InformacoesAdicionaisFisco = String.Empty;
            CnpjCupom = String.Empty;
            NomeCupom = String.Empty;
            ChaveAcesso = null;
            NumeroSessao = null;
            ProtocoloEmissao = null;
            MsgEmissaoCodigo = null;
            MsgEmissaoMensagem = null;
            ChaveAcessoCancelamento = null;
            DataHoraContingencia = null;
            JustificativaContingencia = null;
            // Reference-typed parts either get a fresh instance here or stay null. The fresh ones
            // are both addresses, DadosTransporte, DadosCobranca, DadosPagamento,
            // DocumentosReferenciados, Totais, Itens and RomaneioEntrega. The null ones are
            // DadosCompra, DadosExportacao, DadosCana, Eventos, EntradaEstoque and Faturas, so
            // code reading those must check for null.
            EnderecoEntrega = new DfeEndereco();
            EnderecoRetirada = new DfeEndereco();
            DadosCompra = null;
            DadosExportacao = null;
            DadosTransporte = new DfeTransporte();
            DadosCobranca = new DfeCobranca();
            DadosPagamento = new DfePagamento();
            DocumentosReferenciados = new List<DfeDoctoReferenciado>();
            DadosCana = null;
            Totais = new DfeTotal();
            Itens = new List<DfeItem>();
            Eventos = null;
            // A non-null RomaneioEntrega means IsNfeFromRomaneio on a new record depends on that
            // instance's initial Id rather than on the null case.
            RomaneioEntrega = new RomaneioEntrega();
            // These nullable fields already default to null, so the assignments return early and
            // raise nothing.
            TipoNotaDebito = null;
            TipoNotaCredito = null;
            DataHoraPrevisaoEntrega = null;
            CompraGovTipoEnteGov = null;
            CompraGovTipoOperacao = null;
            CompraGovPercentualReducao = null;
        }
    }
}
