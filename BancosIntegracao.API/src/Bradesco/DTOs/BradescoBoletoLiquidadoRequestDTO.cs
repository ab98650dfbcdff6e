/*
 * Filter body for ConsultarBoletosLiquidadosAsync, serialized under the attribute names. CpfCnpj
 * stays null until the caller assigns it, and numeric fields left unset are 0.
 */
using System.Text.Json.Serialization;

namespace BancosIntegracao.API.Bradesco.DTOs
{
    public sealed class BradescoBoletoLiquidadoRequestDTO
    {
        [JsonPropertyName("cpfCnpj")] public BradescoCpfCnpj CpfCnpj { get; set; } = null!;
        [JsonPropertyName("produto")] public int Produto { get; set; }
        [JsonPropertyName("negociacao")] public long Negociacao { get; set; }
        /// <summary>
        /// Dates travel as plain integers, not as JSON date strings, so the caller must supply them
        /// already encoded in the form the endpoint expects.
        /// </summary>
        [JsonPropertyName("dataMovimentoDe")] public long DataMovimentoDe { get; set; }
        [JsonPropertyName("dataMovimentoAte")] public long DataMovimentoAte { get; set; }
        [JsonPropertyName("dataPagamentoDe")] public long DataPagamentoDe { get; set; }
        [JsonPropertyName("dataPagamentoAte")] public long DataPagamentoAte { get; set; }
        [JsonPropertyName("origemPagamento")] public int OrigemPagamento { get; set; }
        /// <summary>
        /// Amount bounds are decimal here, whereas BradescoBoletoPendentes uses long for
        /// ValorTituloDe.
        /// </summary>
        [JsonPropertyName("valorTituloDe")] public decimal ValorTituloDe { get; set; }
        [JsonPropertyName("valorTituloAte")] public decimal ValorTituloAte { get; set; }
        [JsonPropertyName("paginaAnterior")] public int PaginaAnterior { get; set; }
    }
}
