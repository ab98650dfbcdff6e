/*
 * Four states numbered 0 to 3 on one line; SemBoleto is 0, the default, and displays as Nenhum.
 */
using System.ComponentModel;

namespace Lorlaren.Core.Model
{
    public enum BoletoStatus
    {
        [Description("Nenhum")] SemBoleto = 0, [Description("Emitido")] Emitido = 1, [Description("Registrado")] Registrado = 2, [Description("Liquidado")] Liquidado = 3
    }
}
