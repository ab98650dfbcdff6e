/*
 * Request body for ConsultarBoletoUnicoAsync, serialized under the attribute names; it matches
 * BradescoBoletoBaixaDTO except that Status takes the place of CodigoBaixa. CpfCnpj must be set by
 * the caller.
 */
using System.Text.Json.Serialization;

namespace BancosIntegracao.API.Bradesco.DTOs
{
    public sealed class BradescoBoletoConsultaUnicaDTO
    {
        [JsonPropertyName("cpfCnpj")] public BradescoCpfCnpj CpfCnpj { get; set; } = null!;
        [JsonPropertyName("produto")] public int Produto { get; set; }
        [JsonPropertyName("negociacao")] public long Negociacao { get; set; }
        [JsonPropertyName("sequencia")] public long Sequencia { get; set; }
        [JsonPropertyName("status")] public long Status { get; set; }
        [JsonPropertyName("nossoNumero")] public string NossoNumero { get; set; } = "";
    }
}
