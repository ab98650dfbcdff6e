/*
 * Four periods numbered 0 to 3; only Mes carries a Description, adding its accent.
 */
using System.ComponentModel;

namespace Lorlaren.Core.Model
{
    public enum CrmAgenda
    {
        Dia = 0, Semana = 1, [Description("Mês")] Mes = 2, Ano = 3
    }
}
