/*
 * Enums for the Sicredi DTOs, each marked with JsonStringEnumConverter so values travel as member
 * names such as "PESSOA_FISICA" rather than integers. Renaming a member therefore changes the JSON
 * text written and accepted.
 */
using System.Text.Json.Serialization;

namespace BancosIntegracao.API.Sicredi.DTOs;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum TipoJurosEnum { VALOR, PERCENTUAL }

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum TipoPessoaEnum { PESSOA_JURIDICA, PESSOA_FISICA }

/// <summary>
/// An unset field of this type holds the first member and serializes as
/// "DUPLICATA_MERCANTIL_INDICACAO"; the same rule gives VALOR, PESSOA_JURIDICA, SIM, NORMAL,
/// CREDITO and DIARIO for the other enums.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum EspecieDocumentoEnum
{
    DUPLICATA_MERCANTIL_INDICACAO,
    DUPLICATA_RURAL,
    NOTA_PROMISSORIA,
    NOTA_PROMISSORIA_RURAL,
    NOTA_SEGUROS,
    RECIBO,
    LETRA_CAMBIO,
    NOTA_DEBITO,
    DUPLICATA_SERVICO_INDICACAO,
    OUTROS,
    BOLETO_PROPOSTA,
    CARTAO_CREDITO,
    BOLETO_DEPOSITO
}

/// <summary>
/// Same members as TipoJurosEnum but a distinct type, so a value of one cannot be assigned to the
/// other without a cast.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum TipoDescontoEnum { VALOR, PERCENTUAL }

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ConfirmarEnum { SIM, NAO }

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum TipoCobrancaEnum { NORMAL, HIBRIDO }

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum TipoMovimentoEnum { CREDITO, DEBITO, AMBOS }

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum TipoJurosPercentualEnum { DIARIO, MENSAL }
