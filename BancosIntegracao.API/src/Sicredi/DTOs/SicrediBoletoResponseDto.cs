/*
 * Holds the fields read back for a Sicredi boleto, with the identifier taken from the txid JSON
 * property.
 */
using System.Text.Json.Serialization;

namespace BancosIntegracao.API.Sicredi.DTOs
{
    public sealed class SicrediBoletoResponseDto
    {
        [JsonPropertyName("txid")]
        public string Id { get; set; }   // identificador

        [JsonPropertyName("qrCode")]
        public string QrCode { get; set; }

        [JsonPropertyName("linhaDigitavel")]
        public string LinhaDigitavel { get; set; }

        [JsonPropertyName("codigoBarras")]
        public string CodigoBarras { get; set; }

        [JsonPropertyName("cooperativa")]
        public string Cooperativa { get; set; }

        [JsonPropertyName("posto")]
        public string Posto { get; set; }

        [JsonPropertyName("nossoNumero")]
        public string NossoNumero { get; set; }

        /// <summary>
        /// Strings start empty, so any property missing from the JSON stays empty rather than null.
        /// Id alone starts as null, so a missing txid can be told apart from one that was received.
        /// </summary>
        public SicrediBoletoResponseDto()
        {
            Id = null;
            QrCode = string.Empty;
            LinhaDigitavel = string.Empty;
            CodigoBarras = string.Empty;
            Cooperativa = string.Empty;
            Posto = string.Empty;
            NossoNumero = string.Empty;
        }
    }
}
