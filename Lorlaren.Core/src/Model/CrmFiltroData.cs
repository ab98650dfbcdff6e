/*
 * Data is 0, the default; Previsao is 1 and displays with its accent.
 */
using System.ComponentModel;

namespace Lorlaren.Core.Model
{
    public enum CrmFiltroData
    {
        Data = 0, [Description("Previsão")] Previsao = 1
    }
}
