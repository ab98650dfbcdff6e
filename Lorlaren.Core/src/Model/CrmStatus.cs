/*
 * Every member carries a Description; values run 0 to 2 and then Cancelado at 9, and Pendente is
 * the default.
 */
using System.ComponentModel;

namespace Lorlaren.Core.Model
{
    public enum CrmStatus
    {
        [Description("Pendênte/Agendado")] Pendente = 0, [Description("Em andamento")] EmAndamento = 1, [Description("Concluído")]Concluido = 2, [Description("Cancelado")] Cancelado = 9
    }
}
