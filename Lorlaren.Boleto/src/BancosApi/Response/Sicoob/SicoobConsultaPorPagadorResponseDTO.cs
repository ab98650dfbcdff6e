using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lorlaren.Boleto.BancosApi.Response.Sicoob {
	/// <summary>
	/// Sicoob's answer to the query of a payer's slips: the list sits under "resultado".
	/// </summary>
	public sealed class SicoobConsultaPorPagadorResponseDTO {

		[JsonPropertyName("resultado")]
		public List<SicoobConsultaPorPagadorBoleto>? Resultado { get; set; }

	}

	public sealed class SicoobConsultaPorPagadorBoleto {

		[JsonPropertyName("nossoNumero")]
		public long NossoNumero { get; set; }

		[JsonPropertyName("seuNumero")]
		public string? SeuNumero { get; set; }

		[JsonPropertyName("valor")]
		public decimal Valor { get; set; }

		[JsonPropertyName("valorMulta")]
		public decimal ValorMulta { get; set; }

		[JsonPropertyName("valorJurosMora")]
		public decimal ValorJurosMora { get; set; }

	}
}
