using System.Text.Json.Serialization;

namespace BancosIntegracao.API.ClientPartial;

/// <summary>
/// Tokens of a login. Expiration and RefreshExpiration are in seconds from the moment they were
/// obtained. Sicredi's token reply is read straight into this class.
/// </summary>
public class Tokens
{
    [JsonPropertyName("access_token")]
    public string AccessToken { get; set; }

    [JsonPropertyName("refresh_token")]
    public string RefreshToken { get; set; }

    [JsonPropertyName("expires_in")]
    public int Expiration { get; set; }

    [JsonPropertyName("refresh_expires_in")]
    public int RefreshExpiration { get; set; }
}
