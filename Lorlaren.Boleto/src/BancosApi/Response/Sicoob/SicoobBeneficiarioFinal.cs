/*
 * Holds a final beneficiary's document number and name, bound from JSON by property name.
 */
using System.Text.Json.Serialization;

namespace Lorlaren.Boleto.BancosApi.Response.Sicoob {
	public sealed class SicoobBeneficiarioFinal {

		[JsonPropertyName("numeroCpfCnpj")]
		public string? NumeroCpfCnpj { get; set; }

		[JsonPropertyName("nome")]
		public string? Nome { get; set; }

	}
}
