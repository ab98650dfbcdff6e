/*
 * Maps Sicoob's reply to a slip registration: the wrapper holds the registered slip with its
 * codes, QR code and numbers.
 */
using System;
using System.Text.Json.Serialization;

namespace Lorlaren.Boleto.BancosApi.Response.Sicoob {
	/// <summary>
	/// Sicoob's answer to a slip registration: the slip sits under "resultado".
	/// </summary>
	public sealed class SicoobRegistroBoletoResponseDTO {

		[JsonPropertyName("resultado")]
		public SicoobRegistroBoleto? Resultado { get; set; }

	}

	public sealed class SicoobRegistroBoleto {

		[JsonPropertyName("identificacaoEmissaoBoleto")]
		public int IdentificacaoEmissaoBoleto { get; set; }

		[JsonPropertyName("qrCode")]
		public string? QrCode { get; set; }

		[JsonPropertyName("linhaDigitavel")]
		public string? LinhaDigitavel { get; set; }

		[JsonPropertyName("codigoBarras")]
		public string? CodigoBarras { get; set; }

		[JsonPropertyName("nossoNumero")]
		public long NossoNumero { get; set; }

		[JsonPropertyName("seuNumero")]
		public string? SeuNumero { get; set; }

		/// <summary>
		/// This date is not nullable, so a missing dataEmissao leaves DateTime.MinValue and a JSON
		/// null makes deserialisation throw.
		/// </summary>
		[JsonPropertyName("dataEmissao")]
		public DateTime DataEmissao { get; set; }

	}
}
