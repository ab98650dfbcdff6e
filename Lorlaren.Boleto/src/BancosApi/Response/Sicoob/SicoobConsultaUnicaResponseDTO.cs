/*
 * Maps Sicoob's reply to a single-slip query: the wrapper holds the slip, which carries its codes,
 * amounts, dates, payer and history list. Dates are read straight into DateTime by
 * System.Text.Json, so they must arrive in its ISO 8601 form or deserialisation throws.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lorlaren.Boleto.BancosApi.Response.Sicoob {
	/// <summary>
	/// Sicoob's answer to the query of one slip: the slip sits under "resultado".
	/// </summary>
	public sealed class SicoobConsultaUnicaResponseDTO {

		/// <summary>
		/// This is null when the reply has no resultado key, so callers must check it before
		/// reading the slip.
		/// </summary>
		[JsonPropertyName("resultado")]
		public SicoobConsultaUnicaBoleto? Resultado { get; set; }

	}

	public sealed class SicoobConsultaUnicaBoleto {

		[JsonPropertyName("nossoNumero")]
		public long NossoNumero { get; set; }

		[JsonPropertyName("seuNumero")]
		public string? SeuNumero { get; set; }

		[JsonPropertyName("codigoBarras")]
		public string? CodigoBarras { get; set; }

		[JsonPropertyName("linhaDigitavel")]
		public string? LinhaDigitavel { get; set; }

		[JsonPropertyName("dataEmissao")]
		public DateTime? DataEmissao { get; set; }

		/// <summary>
		/// Unlike the other dates, this one is not nullable. A missing dataVencimento leaves
		/// DateTime.MinValue, and a JSON null here makes deserialisation throw.
		/// </summary>
		[JsonPropertyName("dataVencimento")]
		public DateTime DataVencimento { get; set; }

		[JsonPropertyName("valor")]
		public decimal Valor { get; set; }

		[JsonPropertyName("valorMulta")]
		public decimal ValorMulta { get; set; }

		[JsonPropertyName("dataMulta")]
		public DateTime? DataMulta { get; set; }

		[JsonPropertyName("valorJurosMora")]
		public decimal ValorJurosMora { get; set; }

		[JsonPropertyName("dataJurosMora")]
		public DateTime? DataJurosMora { get; set; }

		[JsonPropertyName("numeroDiasProtesto")]
		public int NumeroDiasProtesto { get; set; }

		[JsonPropertyName("numeroDiasNegativacao")]
		public int NumeroDiasNegativacao { get; set; }

		[JsonPropertyName("situacaoBoleto")]
		public string? SituacaoBoleto { get; set; }

		[JsonPropertyName("pagador")]
		public SicoobPagador? Pagador { get; set; }

		/// <summary>
		/// The list starts empty, so a reply without listaHistorico still gives a list. An explicit
		/// JSON null sets it to null.
		/// </summary>
		[JsonPropertyName("listaHistorico")]
		public List<SicoobHistorico> ListaHistorico { get; set; } = new List<SicoobHistorico>();

	}

	public sealed class SicoobPagador {

		[JsonPropertyName("numeroCpfCnpj")]
		public string? NumeroCpfCnpj { get; set; }

		[JsonPropertyName("nome")]
		public string? Nome { get; set; }

		[JsonPropertyName("endereco")]
		public string? Endereco { get; set; }

		[JsonPropertyName("bairro")]
		public string? Bairro { get; set; }

		[JsonPropertyName("cidade")]
		public string? Cidade { get; set; }

		[JsonPropertyName("uf")]
		public string? Uf { get; set; }

		[JsonPropertyName("cep")]
		public string? Cep { get; set; }

	}

	public sealed class SicoobHistorico {

		[JsonPropertyName("dataHistorico")]
		public DateTime? DataHistorico { get; set; }

		[JsonPropertyName("descricaoHistorico")]
		public string? DescricaoHistorico { get; set; }

	}
}
