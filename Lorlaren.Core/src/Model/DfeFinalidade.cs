/*
 * Values 1 to 4, so 0 names no member; only Devolucao has a Description.
 */
using System.ComponentModel;

namespace Lorlaren.Core.Model
{
    public enum DfeFinalidade
    {
        Normal = 1,
        Complementar = 2,
        Ajuste = 3,
        [Description("Devolução")] Devolucao = 4 // DEVOLUÇÃO/RETORNO
    }
}
