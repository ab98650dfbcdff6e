/*
 * Payment forms with explicit, non-contiguous values, each with a Description; 0, the enum's
 * default, names no member.
 */
using System.ComponentModel;

namespace Lorlaren.Core.Model
{
    public enum DfeFormaPagamento
    {
        [Description("Dinheiro")]           Dinheiro = 1,
        [Description("Cheque")]             Cheque = 2,
        [Description("Cartão de Crédito")]  CartaoCredito = 3,
        [Description("Cartão de Débito")]   CartaoDebito = 4,
        [Description("Crédito Loja")]       CreditoLoja = 5,
        /// <summary>
        /// Numbering skips 6 to 9 between CreditoLoja and ValeAlimentacao.
        /// </summary>
        [Description("Vale Alimentação")]   ValeAlimentacao = 10,
        [Description("Vale Refeição")]      ValeRefeicao = 11,
        [Description("Vale Presente")]      ValePresente = 12,
        [Description("Vale Combustível")]   ValeCombustivel = 13,
        [Description("Duplicata Mercantil")] DuplicataMercantil = 14,
        [Description("Boleto Bancário")]    BoletoBancario = 15,
        /// <summary>
        /// Jumps from 15 to 90, then to 99 for Outro, whose Description reads Outros.
        /// </summary>
        [Description("Sem pagamento")]      SemPagamento = 90,
        [Description("Outros")]             Outro = 99
    }
}
