/*
 * Values 1 to 5, each Description opening with the value as two digits, as 01 for 1; 0 names no
 * member.
 */
using System.ComponentModel;

namespace Lorlaren.Core.Model
{
    public enum DfeTipoNotaCredito
    {
        [Description("01 - Multa e juros")]	MultaEJuros = 1,
		[Description("02 - Apropriação de crédito presumido de IBS sobre o saldo devedor na ZFM (art. 450, § 1º, LC 214/25)")]	ApropriacaoCreditoPresumido = 2,
		[Description("03 - Retorno por recusa na entrega ou por não localização do destinatário na tentativa de entrega")]	RetornoRecusaNaoLocalizacaoEntrega = 3,
		[Description("04 - Redução de valores")]	ReducaoValores = 4,
		/// <summary>
		/// Also 5 in DfeTipoNotaDebito, under the same member name.
		/// </summary>
		[Description("05 - Transferência de crédito na sucessão")]	TransferenciaCreditoSucessao = 5
    }
}
