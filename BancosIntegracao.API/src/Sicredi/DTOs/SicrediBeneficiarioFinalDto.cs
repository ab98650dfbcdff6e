using System.Text.Json.Serialization;

namespace BancosIntegracao.API.Sicredi.DTOs;

/// <summary>
/// DTO que representa os dados do beneficiário final em uma operação de boleto no sistema Sicredi.
/// </summary>
public sealed class SicrediBeneficiarioFinalDto
{
    /// <summary>
    /// CPF ou CNPJ do beneficiário final, sem caracteres especiais.
    /// Obrigatório quando o tipoPessoa for PESSOA_FISICA ou PESSOA_JURIDICA.
    /// Exemplo: "190000000000".
    /// </summary>
    [JsonPropertyName("documento")]
    public string Documento { get; set; } = string.Empty;

    /// <summary>
    /// Tipo da pessoa do beneficiário final ("PESSOA_FISICA" ou "PESSOA_JURIDICA").
    /// Obrigatório.
    /// </summary>
    [JsonPropertyName("tipoPessoa")]
    public TipoPessoaEnum TipoPessoa { get; set; } = TipoPessoaEnum.PESSOA_FISICA;

    /// <summary>
    /// Nome do beneficiário final.
    /// Obrigatório.
    /// Exemplo: "JOAO DA SILVA".
    /// </summary>
    [JsonPropertyName("nome")]
    public string Nome { get; set; } = string.Empty;

    /// <summary>
    /// Logradouro do endereço do beneficiário final.
    /// Opcional.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("logradouro")]
    public string Logradouro { get; set; }

    /// <summary>
    /// Número do endereço do beneficiário final. Opcional.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("numeroEndereco")]
    public string NumeroEndereco { get; set; }

    /// <summary>
    /// Cidade do endereço do beneficiário final.
    /// Opcional.
    /// Exemplo: "CAPAO DA CANOA".
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("cidade")]
    public string Cidade { get; set; }

    /// <summary>
    /// Sigla do estado (Unidade Federativa) do endereço do beneficiário final.
    /// Opcional.
    /// Exemplo: "RS".
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("uf")]
    public string Uf { get; set; }

    /// <summary>
    /// CEP do endereço do beneficiário final.
    /// Opcional.
    /// Exemplo: "95555000".
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("cep")]
    public string Cep { get; set; }

    /// <summary>
    /// Telefone do beneficiário final.
    /// Opcional.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("telefone")]
    public string Telefone { get; set; }

    /// <summary>
    /// E-mail do beneficiário final, usado para envio do boleto por e-mail.
    /// Opcional.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("email")]
    public string Email { get; set; }

    /// <summary>
    /// Complemento adicional do endereço do beneficiário final.
    /// Opcional.
    /// Exemplo: "SALA 101".
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("complemento")]
    public string Complemento { get; set; }
}
