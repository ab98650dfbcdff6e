/*
 * Values 0 to 5, then Outros at 9, leaving 6 to 8 unused; Nao is 0 and the default, and only three
 * members have Descriptions.
 */
using System.ComponentModel;

namespace Lorlaren.Core.Model
{
    public enum DfePresencaComprador
    {
        [Description("Não")]	    Nao = 0,
        Presencial = 1,
        Internet = 2,
        Teleatendimento = 3,
        [Description("NFCe com entrega à domicílio")]	EntregaDomicilio = 4,
        [Description("Presencial fora do estabelecimento")]	PresencialForaEstabelecimento = 5,
        Outros = 9
    }
}
