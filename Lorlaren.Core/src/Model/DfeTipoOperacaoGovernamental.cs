/*
 * Two members, 1 and 2, each with a Description; the enum default 0 names neither.
 */
using System.ComponentModel;

namespace Lorlaren.Core.Model
{
    public enum DfeTipoOperacaoGovernamental
    {
		[Description("Fornecimento")]	Fornecimento = 1,
		[Description("Recebimento do pagamento, conforme fato gerador do IBS/CBS definido no Art. 10 § 2º")]	RecebimentoPagamento = 2
    }
}
