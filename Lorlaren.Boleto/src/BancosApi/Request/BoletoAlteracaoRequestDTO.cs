/*
 * Carries the fields of a boleto change request as plain settable properties with no serializer
 * attributes, so the names sent over the wire depend on the serializer options that consume it.
 * Each change group is a separate nested object that stays null unless it is assigned.
 */
using System;

namespace Lorlaren.Boleto.BancosApi.Request
{
	public class BoletoAlteracaoRequestDTO
	{
		public long NumeroCliente { get; set; }
		public int CodigoModalidade { get; set; }
		/// <summary>
		/// Nullable, so an unset contract number can be told apart from zero; the other numeric
		/// identifiers read 0 when not assigned.
		/// </summary>
		public int? NumeroContratoCobranca { get; set; }
		public string NossoNumero { get; set; }
		public BoletoAlteracaoSeuNumero SeuNumero { get; set; }
		public BoletoAlteracaoDesconto Desconto { get; set; }
		public BoletoAlteracaoAbatimento Abatimento { get; set; }
		public BoletoAlteracaoMulta Multa { get; set; }
		public BoletoAlteracaoJurosMora JurosMora { get; set; }
		public BoletoAlteracaoRateioCredito RateioCredito { get; set; }
		public BoletoAlteracaoPix Pix { get; set; }
		public BoletoAlteracaoProrrogacaoVencimento ProrrogacaoVencimento { get; set; }
		public BoletoAlteracaoProrrogacaoLimitePagamento ProrrogacaoLimitePagamento { get; set; }
		public BoletoAlteracaoValorNominal ValorNominal { get; set; }
	}

	public class BoletoAlteracaoSeuNumero
	{
		public string SeuNumero { get; set; }
		public string IdentificacaoBoletoEmpresa { get; set; }
	}

	public class BoletoAlteracaoDesconto
	{
		public int TipoDesconto { get; set; }
		/// <summary>
		/// Each discount date is nullable while its value is not, so an unused tier has a null date
		/// paired with a value of 0.
		/// </summary>
		public DateTime? DataPrimeiroDesconto { get; set; }
		public decimal ValorPrimeiroDesconto { get; set; }
		public DateTime? DataSegundoDesconto { get; set; }
		public decimal ValorSegundoDesconto { get; set; }
		public DateTime? DataTerceiroDesconto { get; set; }
		public decimal ValorTerceiroDesconto { get; set; }
	}

	public class BoletoAlteracaoAbatimento
	{
		public decimal ValorAbatimento { get; set; }
	}

	public class BoletoAlteracaoMulta
	{
		public int TipoMulta { get; set; }
		/// <summary>
		/// Not nullable, so an unset date holds DateTime.MinValue rather than null; DataJurosMora
		/// below behaves the same way.
		/// </summary>
		public DateTime DataMulta { get; set; }
		public decimal ValorMulta { get; set; }
	}

	public class BoletoAlteracaoJurosMora
	{
		public int TipoJurosMora { get; set; }
		public DateTime DataJurosMora { get; set; }
		public decimal ValorJurosMora { get; set; }
	}
}
