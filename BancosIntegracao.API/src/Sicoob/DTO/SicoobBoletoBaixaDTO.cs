/*
 * Describes the JSON body that SicoobApi.BoletoMovimentacaoPostAsync posts to request boleto
 * movements. All four fields are always written, and the dates are plain strings sent as given.
 */
using System.Text.Json.Serialization;

namespace BancosIntegracao.API.Sicoob.DTO
{
    public sealed class SicoobBoletoBaixaDTO
    {
        [JsonPropertyName("numeroCliente")]
        public long NumeroCliente { get; set; }

        [JsonPropertyName("tipoMovimento")]
        public int TipoMovimento { get; set; }

        [JsonPropertyName("dataInicial")]
        public string DataInicial { get; set; }

        [JsonPropertyName("dataFinal")]
        public string DataFinal { get; set; }
    }
}
