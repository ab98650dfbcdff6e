/*
 * Three types numbered 0 to 2, each with an accented Description for display.
 */
using System.ComponentModel;

namespace Lorlaren.Core.Model
{
    public enum DespesaTipo
    {
        [Description("Água")] Agua = 0, [Description("Energia Elétrica")] EnergiaEletrica = 1, [Description("Telecomunicação")] Telecomunicacao = 2
    }
}
