/*
 * Eight members numbered 1 to 8, each Description opening with the value as two digits; the
 * default 0 names no member.
 */
using System.ComponentModel;

namespace Lorlaren.Core.Model
{
    public enum DfeTipoNotaDebito
    {
		[Description("01 - Transferência de créditos para Cooperativas")]	TransferenciaCreditoCooperativa = 1,
		[Description("02 - Anulação de Crédito por Saídas Imunes/Isentas")]	AnulacaoCreditoSaidasImunesIsentas = 2,
		[Description("03 - Débitos de notas fiscais não processadas na apuração")]	DebitosNotasFiscaisNaoProcessadas = 3,
		/// <summary>
		/// MultaJuros is 4 here, while the matching DfeTipoNotaCredito member, MultaEJuros, is 1,
		/// so the two enums do not align by number.
		/// </summary>
		[Description("04 - Multa e juros")]	MultaJuros = 4,
		[Description("05 - Transferência de crédito na sucessão")]	TransferenciaCreditoSucessao = 5,
		[Description("06 - Pagamento antecipado")]	PagamentoAntecipado = 6,
		[Description("07 - Perda em estoque")]	PerdaEmEstoque = 7,
		[Description("08 - Desenquadramento do Simples Nacional")]	DesenquadramentoSN = 8
    }
}
