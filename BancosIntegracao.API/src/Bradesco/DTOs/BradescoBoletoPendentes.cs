/*
 * Filter body for ConsultarBoletosPendentesLiquidacaoAsync, serialized under the attribute names.
 * It carries two BradescoCpfCnpj objects, for cpfCnpj and cpfCnpjPagador, both null until
 * assigned.
 */
using System.Text.Json.Serialization;

namespace BancosIntegracao.API.Bradesco.DTOs
{
    public sealed class BradescoBoletoPendentes
    {
        [JsonPropertyName("cpfCnpj")] public BradescoCpfCnpj CpfCnpj { get; set; } = null!;
        [JsonPropertyName("produto")] public int Produto { get; set; }
        [JsonPropertyName("negociacao")] public long Negociacao { get; set; }
        /// <summary>
        /// Unlike BradescoBoletoBaixaDTO and BradescoBoletoConsultaUnicaDTO, NossoNumero here is
        /// numeric and is sent unquoted.
        /// </summary>
        [JsonPropertyName("nossoNumero")] public long NossoNumero { get; set; }
        [JsonPropertyName("cpfCnpjPagador")] public BradescoCpfCnpj CpfCnpjPagador { get; set; } = null!;
        [JsonPropertyName("dataVencimentoDe")] public long DataVencimentoDe { get; set; }
        [JsonPropertyName("dataVencimentoAte")] public long DataVencimentoAte { get; set; }
        [JsonPropertyName("dataRegistroDe")] public long DataRegistroDe { get; set; }
        [JsonPropertyName("dataRegistroAte")] public long DataRegistroAte { get; set; }
        /// <summary>
        /// Only a lower value bound exists, and it is a long rather than the decimal range in
        /// BradescoBoletoLiquidadoRequestDTO; PaginaAnterior is likewise a long here instead of an
        /// int.
        /// </summary>
        [JsonPropertyName("valorTituloDe")] public long ValorTituloDe { get; set; }
        [JsonPropertyName("faixaVencto")] public long FaixaVencto { get; set; }
        [JsonPropertyName("paginaAnterior")] public long PaginaAnterior { get; set; }
    }
}
