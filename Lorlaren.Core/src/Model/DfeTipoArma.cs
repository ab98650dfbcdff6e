/*
 * UsoPermitido is 0 and so the default; UsoRestrito is 1.
 */
using System.ComponentModel;

namespace Lorlaren.Core.Model
{
    public enum DfeTipoArma
    {
        [Description("Uso Permitido")] UsoPermitido = 0,
        [Description("Uso Restrito")] UsoRestrito = 1
    }
}
