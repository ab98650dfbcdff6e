/*
 * Shapes for two Bradesco JSON payloads: a tax ID split into number, branch and control, and a
 * token reply whose snake_case keys map to PascalCase properties.
 */
using System.Text.Json.Serialization;

namespace BancosIntegracao.API.Bradesco.DTOs;

public sealed class BradescoCpfCnpj
{
    [JsonPropertyName("cpfCnpj")] public long CpfCnpjNumero { get; set; }
    [JsonPropertyName("filial")] public int Filial { get; set; }
    [JsonPropertyName("controle")] public int Controle { get; set; }
}

public sealed class BradescoTokenResponse
{
    [JsonPropertyName("access_token")] public string AccessToken { get; set; }
    [JsonPropertyName("token_type")] public string TokenType { get; set; }
    /// <summary>
    /// Typed as string, so under default System.Text.Json options a numeric expires_in fails to
    /// deserialize instead of being converted.
    /// </summary>
    [JsonPropertyName("expires_in")] public string ExpiresIn { get; set; }
    [JsonPropertyName("scope")] public string Scope { get; set; }
}
