/*
 * Describes one movement record deserialized with System.Text.Json. Each property binds to the
 * JSON name in its attribute rather than to its own name, and several differ: resultadoAgencia
 * fills Agencia, valorNominal fills ValorNominalLiquidado and agDistribuicao fills
 * AgenciaDistribuicao. Paging counts travel on the same record as the movement data.
 */
using System;
using System.Text.Json.Serialization;

namespace Lorlaren.Boleto.BancosApi.Response.Sicredi {
	public sealed class SicrediMovimentacaoResponseDTO {

		[JsonPropertyName("resultadoAgencia")]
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

		/// <summary>
		/// The JSON key is all lower case. System.Text.Json matches names case-sensitively by
		/// default, so a key in other casing leaves the default value.
		/// </summary>
		[JsonPropertyName("datamovimento")]
		public DateTime DataMovimento { get; set; }

		[JsonPropertyName("dataLancamento")]
		public DateTime DataLancamento { get; set; }

		[JsonPropertyName("valorNominal")]
		public decimal ValorNominalLiquidado { get; set; }

		[JsonPropertyName("valorAbatimento")]
		public decimal ValorAbatimento { get; set; }

		[JsonPropertyName("valorDesconto")]
		public decimal ValorDesconto { get; set; }

		[JsonPropertyName("valorJuros")]
		public decimal ValorJuros { get; set; }

		[JsonPropertyName("valorMulta")]
		public decimal ValorMulta { get; set; }

		[JsonPropertyName("valorMovimento")]
		public decimal ValorMovimento { get; set; }

		[JsonPropertyName("tipoMovimento")]
		public string TipoMovimento { get; set; }

		[JsonPropertyName("descMovimento")]
		public string DescMovimento { get; set; }

		[JsonPropertyName("carteira")]
		public string Carteira { get; set; }

		[JsonPropertyName("agDistribuicao")]
		public string AgenciaDistribuicao { get; set; }

		[JsonPropertyName("contaDistribuicao")]
		public string ContaDistribuicao { get; set; }

		/// <summary>
		/// Nullable, so a missing percentage stays null, while a missing decimal or long property
		/// keeps zero.
		/// </summary>
		[JsonPropertyName("percDistribuicao")]
		public int? PercentualDistribuicao { get; set; }

		[JsonPropertyName("valorDistribuicao")]
		public decimal ValorDistribuicao { get; set; }

		[JsonPropertyName("codTxId")]
		public string CodTxId { get; set; }

		[JsonPropertyName("total")]
		public long Total { get; set; }

		[JsonPropertyName("pagina")]
		public long Pagina { get; set; }

		[JsonPropertyName("totalPaginas")]
		public int TotalPaginas { get; set; }

		[JsonPropertyName("quantidadePorPagina")]
		public long QuantidadePorPagina { get; set; }
	}
}
