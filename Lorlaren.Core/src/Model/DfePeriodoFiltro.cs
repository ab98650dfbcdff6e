/*
 * Emissao is 0 and the default; both members have accented Descriptions.
 */
using System.ComponentModel;

namespace Lorlaren.Core.Model
{
    public enum DfePeriodoFiltro
    {
        [Description("Emissão")] Emissao = 0, [Description("Operação")] Operacao = 1
    }
}
