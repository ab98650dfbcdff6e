using System.Text.Json.Serialization;

namespace BancosIntegracao.API.Sicoob.DTO
{
    /// <summary>
    /// Reply of the client_credentials login. expires_in is in seconds and may be missing.
    /// </summary>
    public sealed class SicoobTokenResponse
    {
        [JsonPropertyName("access_token")]
        public string AccessToken { get; set; }

        [JsonPropertyName("expires_in")]
        public int? ExpiresIn { get; set; }
    }
}
