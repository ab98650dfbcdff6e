/*
 * Request body for registering a Bradesco boleto, serialized with System.Text.Json, where each
 * JsonPropertyName attribute fixes the exact wire key regardless of the C# property name.
 * Properties fall into three kinds by type: long for codes, counts and digit-only numbers, decimal
 * for amounts and percentages, and string for dates, names, address parts and one-letter flags.
 * Most string properties start as empty text and the message list as an empty list, so an object
 * with only a few fields set still writes every key. The nested BradescoMensagem type supplies the
 * items of that list.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace BancosIntegracao.API.Bradesco.DTOs;

public sealed class BradescoBoletoRequestDTO
{
    /// <summary>
    /// The base tax-ID number is a string while its branch and control parts are longs; it has no
    /// initializer, so with default serializer options it is written as null until assigned.
    /// </summary>
    [JsonPropertyName("nuCPFCNPJ")] public string NuCPFCNPJ { get; set; }
    [JsonPropertyName("filialCPFCNPJ")] public long FilialCPFCNPJ { get; set; }
    [JsonPropertyName("ctrlCPFCNPJ")] public long CtrlCPFCNPJ { get; set; }
    [JsonPropertyName("registraTitulo")] public long RegistraTitulo { get; set; }
    [JsonPropertyName("idProduto")] public long IdProduto { get; set; }
    [JsonPropertyName("nuNegociacao")] public long NuNegociacao { get; set; }

    /// <summary>
    /// Several wire keys differ from the property names (nuTitulo, dtEmissaoTitulo,
    /// vlNominalTitulo, cdEspecieTitulo), so a raw payload shows nuTitulo, not NumeroTitulo.
    /// </summary>
    [JsonPropertyName("nuTitulo")] public long NumeroTitulo { get; set; }
    [JsonPropertyName("nuCliente")] public string NuCliente { get; set; }

    /// <summary>
    /// Dates are plain strings with no format enforced here, so the caller's text is sent
    /// unchanged; like NuCliente they have no default and stay null when unset.
    /// </summary>
    [JsonPropertyName("dtEmissaoTitulo")] public string DataEmissao { get; set; }
    [JsonPropertyName("dtVencimentoTitulo")] public string DataVencimento { get; set; }

    [JsonPropertyName("tpVencimento")] public long TpVencimento { get; set; }
    [JsonPropertyName("indicadorMoeda")] public long IndicadorMoeda { get; set; }

    /// <summary>
    /// Amounts and percentages are decimals written as JSON numbers; an unset one is sent as 0
    /// rather than left out.
    /// </summary>
    [JsonPropertyName("vlNominalTitulo")] public decimal ValorNominal { get; set; }
    [JsonPropertyName("qmoedaNegocTitlo")] public long QmoedaNegocTitlo { get; set; }
    [JsonPropertyName("cdEspecieTitulo")] public long EspecieDocumento { get; set; }

    [JsonPropertyName("tpProtestoAutomaticoNegativacao")]
    public long TpProtestoAutomaticoNegativacao { get; set; }

    [JsonPropertyName("prazoProtestoAutomaticoNegativacao")]
    public long PrazoProtestoAutomaticoNegativacao { get; set; }

    [JsonPropertyName("tipoDiasDecursoProt")] public long TipoDiasDecursoProt { get; set; }
    [JsonPropertyName("tipoDecursoPrazo")] public long TipoDecursoPrazo { get; set; }
    [JsonPropertyName("qtdePagamentoParcial")] public long QtdePagamentoParcial { get; set; }
    [JsonPropertyName("tipoPrazoDecursoTres")] public long TipoPrazoDecursoTres { get; set; }

    /// <summary>
    /// Interest, fine and each discount have both a percentage and a value field, and both are
    /// always serialized, the unused one as 0.
    /// </summary>
    [JsonPropertyName("percentualJuros")] public decimal PercentualJuros { get; set; }
    [JsonPropertyName("vlJuros")] public decimal VlJuros { get; set; }
    [JsonPropertyName("qtdeDiasJuros")] public long QtdeDiasJuros { get; set; }

    [JsonPropertyName("percentualMulta")] public decimal PercentualMulta { get; set; }
    [JsonPropertyName("vlMulta")] public decimal VlMulta { get; set; }
    [JsonPropertyName("qtdeDiasMulta")] public long QtdeDiasMulta { get; set; }

    [JsonPropertyName("percentualDesconto1")] public decimal PercentualDesconto1 { get; set; }
    [JsonPropertyName("vlDesconto1")] public decimal VlDesconto1 { get; set; }
    [JsonPropertyName("percentualDesconto2")] public decimal PercentualDesconto2 { get; set; }
    [JsonPropertyName("vlDesconto2")] public decimal VlDesconto2 { get; set; }
    [JsonPropertyName("percentualDesconto3")] public decimal PercentualDesconto3 { get; set; }
    [JsonPropertyName("vlDesconto3")] public decimal VlDesconto3 { get; set; }

    [JsonPropertyName("prazoBonificacao")] public long PrazoBonificacao { get; set; }
    [JsonPropertyName("percentualBonificacao")] public decimal PercentualBonificacao { get; set; }
    [JsonPropertyName("vlBonificacao")] public decimal VlBonificacao { get; set; }

    [JsonPropertyName("vlAbatimento")] public decimal VlAbatimento { get; set; }
    [JsonPropertyName("vlIOF")] public decimal VlIOF { get; set; }

    /// <summary>
    /// These two flags start as "N" while the other strings start empty, so an untouched object
    /// sends debitoAutomatico and cdPagamentoParcial as "N".
    /// </summary>
    [JsonPropertyName("debitoAutomatico")] public string DebitoAutomatico { get; set; } = "N";
    [JsonPropertyName("codigoUsuarioSolicitante")] public string CodigoUsuarioSolicitante { get; set; } = "";
    [JsonPropertyName("cindcdAceitSacdo")] public string CindcdAceitSacdo { get; set; } = "";
    [JsonPropertyName("controleParticipante")] public string ControleParticipante { get; set; } = "";
    [JsonPropertyName("cdPagamentoParcial")] public string CdPagamentoParcial { get; set; } = "N";

    /// <summary>
    /// Unlike the emission and due dates, the limit dates start as empty text, so they appear as ""
    /// when no limit is set.
    /// </summary>
    [JsonPropertyName("dataLimiteDesconto1")] public string DataLimiteDesconto1 { get; set; } = "";
    [JsonPropertyName("dataLimiteDesconto2")] public string DataLimiteDesconto2 { get; set; } = "";
    [JsonPropertyName("dataLimiteDesconto3")] public string DataLimiteDesconto3 { get; set; } = "";
    [JsonPropertyName("dtLimiteBonificacao")] public string DtLimiteBonificacao { get; set; } = "";

    [JsonPropertyName("nomePagador")] public string NomePagador { get; set; } = "";
    [JsonPropertyName("logradouroPagador")] public string LogradouroPagador { get; set; } = "";
    [JsonPropertyName("nuLogradouroPagador")] public string NuLogradouroPagador { get; set; } = "";
    [JsonPropertyName("complementoLogradouroPagador")] public string ComplementoLogradouroPagador { get; set; } = "";
    [JsonPropertyName("bairroPagador")] public string BairroPagador { get; set; } = "";
    [JsonPropertyName("municipioPagador")] public string MunicipioPagador { get; set; } = "";
    [JsonPropertyName("ufPagador")] public string UfPagador { get; set; } = "";
    /// <summary>
    /// Postal code, tax ID and phone parts are longs, so leading zeros are lost: a value of 01234
    /// is written as 1234.
    /// </summary>
    [JsonPropertyName("cepPagador")] public long CepPagador { get; set; }
    [JsonPropertyName("complementoCepPagador")] public long ComplementoCepPagador { get; set; }
    [JsonPropertyName("cdIndCpfcnpjPagador")] public long CdIndCpfcnpjPagador { get; set; }
    [JsonPropertyName("nuCpfcnpjPagador")] public long NuCpfcnpjPagador { get; set; }
    [JsonPropertyName("dddFoneSacado")] public long DddFoneSacado { get; set; }
    [JsonPropertyName("foneSacado")] public long FoneSacado { get; set; }
    [JsonPropertyName("endEletronicoPagador")] public string EndEletronicoPagador { get; set; } = "";

    /// <summary>
    /// The automatic-debit account fields default to 0 and are serialized whatever DebitoAutomatico
    /// holds.
    /// </summary>
    [JsonPropertyName("bancoDoDebAutomatico")] public long BancoDoDebAutomatico { get; set; }
    [JsonPropertyName("agenciaDoDebAutomatico")] public long AgenciaDoDebAutomatico { get; set; }
    [JsonPropertyName("digitoAgenciaDoDebAutomat")] public long DigitoAgenciaDoDebAutomat { get; set; }
    [JsonPropertyName("contaDoDebAutomatico")] public long ContaDoDebAutomatico { get; set; }
    [JsonPropertyName("razaoDoDebAutomatico")] public long RazaoDoDebAutomatico { get; set; }

    [JsonPropertyName("codBancoDoProtesto")] public long CodBancoDoProtesto { get; set; }
    [JsonPropertyName("agenciaDoProtesto")] public long AgenciaDoProtesto { get; set; }

    /// <summary>
    /// The guarantor block follows the payer block, with string parts defaulting to empty and
    /// numeric parts to 0, plus an extra single enderecoSacadorAvalista text field.
    /// </summary>
    [JsonPropertyName("nomeSacadorAvalista")] public string NomeSacadorAvalista { get; set; } = "";
    [JsonPropertyName("logradouroSacadorAvalista")] public string LogradouroSacadorAvalista { get; set; } = "";

    [JsonPropertyName("nuLogradouroSacadorAvalista")]
    public string NuLogradouroSacadorAvalista { get; set; } = "";

    [JsonPropertyName("complementoLogradouroSacadorAvalista")]
    public string ComplementoLogradouroSacadorAvalista { get; set; } = "";

    [JsonPropertyName("bairroSacadorAvalista")] public string BairroSacadorAvalista { get; set; } = "";
    [JsonPropertyName("municipioSacadorAvalista")] public string MunicipioSacadorAvalista { get; set; } = "";
    [JsonPropertyName("ufSacadorAvalista")] public string UfSacadorAvalista { get; set; } = "";
    [JsonPropertyName("enderecoSacadorAvalista")] public string EnderecoSacadorAvalista { get; set; } = "";
    [JsonPropertyName("cepSacadorAvalista")] public long CepSacadorAvalista { get; set; }
    [JsonPropertyName("complementoCepSacadorAvalista")] public long ComplementoCepSacadorAvalista { get; set; }
    [JsonPropertyName("cdIndCpfcnpjSacadorAvalista")] public long CdIndCpfcnpjSacadorAvalista { get; set; }
    [JsonPropertyName("nuCpfcnpjSacadorAvalista")] public long NuCpfcnpjSacadorAvalista { get; set; }
    [JsonPropertyName("dddFoneSacadorAvalista")] public long DddFoneSacadorAvalista { get; set; }
    [JsonPropertyName("foneSacadorAvalista")] public long FoneSacadorAvalista { get; set; }

    /// <summary>
    /// Starting as an empty list means listaMsgs is written as [] when nothing is added, and
    /// callers can Add without a null check.
    /// </summary>
    [JsonPropertyName("listaMsgs")] public List<BradescoMensagem> ListaMsgs { get; set; } = new();
}

public sealed class BradescoMensagem
{
    /// <summary>
    /// Each list item serializes as an object with a single mensagem key, for example
    /// {"mensagem":"texto"}.
    /// </summary>
    [JsonPropertyName("mensagem")] public string Mensagem { get; set; } = "";
}
