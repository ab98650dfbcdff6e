/*
 * Maps a paged Sicredi statement response. SicrediExtratoFrancesinhaResponseDto holds the page
 * counters and a list of SicrediResultadoExtrato entries. Each entry carries a boleto's
 * identifiers, its payer, the movement and posting dates, and the amounts involved.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace BancosIntegracao.API.Sicredi.DTOs
{
    /// <summary>
    /// Dates are kept as the strings received and are not parsed here.
    /// </summary>
    public sealed class SicrediResultadoExtrato
    {
        [JsonPropertyName("agencia")]
        public string Agencia { get; set; }

        [JsonPropertyName("posto")]
        public string Posto { get; set; }

        [JsonPropertyName("beneficiario")]
        public string Beneficiario { get; set; }

        [JsonPropertyName("nossoNumero")]
        public string NossoNumero { get; set; }

        [JsonPropertyName("seuNumero")]
        public string SeuNumero { get; set; }

        [JsonPropertyName("nomePagador")]
        public string NomePagador { get; set; }

        [JsonPropertyName("identPagador")]
        public string IdentPagador { get; set; }

        [JsonPropertyName("dataMovimento")]
        public string DataMovimento { get; set; }

        [JsonPropertyName("dataLancamento")]
        public string DataLancamento { get; set; }

        /// <summary>
        /// Amounts are nullable, so a value missing from the JSON stays null and can be told apart
        /// from a real zero.
        /// </summary>
        [JsonPropertyName("valorNominal")]
        public decimal? ValorNominal { get; set; }

        [JsonPropertyName("valorAbatimento")]
        public decimal? ValorAbatimento { get; set; }

        [JsonPropertyName("valorDesconto")]
        public decimal? ValorDesconto { get; set; }

        [JsonPropertyName("valorJuros")]
        public decimal? ValorJuros { get; set; }

        [JsonPropertyName("valorMulta")]
        public decimal? ValorMulta { get; set; }

        [JsonPropertyName("valorMovimento")]
        public decimal? ValorMovimento { get; set; }

        /// <summary>
        /// Not nullable, so when the JSON has no tipoMovimento the property keeps the enum's
        /// default value.
        /// </summary>
        [JsonPropertyName("tipoMovimento")]
        public TipoMovimentoEnum TipoMovimento { get; set; }

        [JsonPropertyName("descMovimento")]
        public string DescMovimento { get; set; }

        [JsonPropertyName("carteira")]
        public string Carteira { get; set; }

        [JsonPropertyName("agDistribuicao")]
        public string AgDistribuicao { get; set; }

        [JsonPropertyName("contaDistribuicao")]
        public string ContaDistribuicao { get; set; }

        /// <summary>
        /// Percentage and value of the distribution share are separate nullable fields, so either
        /// can arrive without the other.
        /// </summary>
        [JsonPropertyName("percDistribuicao")]
        public decimal? PercDistribuicao { get; set; }

        [JsonPropertyName("valorDistribuicao")]
        public decimal? ValorDistribuicao { get; set; }

        [JsonPropertyName("codTxId")]
        public string CodTxId { get; set; }
    }


    /// <summary>
    /// Every property is nullable or a reference, so a field missing from the response stays null.
    /// Resultado is null, not an empty list, when the list is absent.
    /// </summary>
    public sealed class SicrediExtratoFrancesinhaResponseDto
    {
        [JsonPropertyName("resultado")]
        public List<SicrediResultadoExtrato> Resultado { get; set; }

        [JsonPropertyName("total")]
        public int? Total { get; set; }

        /// <summary>
        /// The JSON pagina field is read into PaginaAtual, the only property in this file whose
        /// name differs from its JSON key.
        /// </summary>
        [JsonPropertyName("pagina")]
        public int? PaginaAtual { get; set; }

        [JsonPropertyName("totalPaginas")]
        public int? TotalPaginas { get; set; }

        [JsonPropertyName("quantidadePorPagina")]
        public int? QuantidadePorPagina { get; set; }
    }
}
