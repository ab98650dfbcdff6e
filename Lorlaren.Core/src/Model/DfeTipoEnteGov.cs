/*
 * Four members numbered 1 to 4, each with a Description; the default 0 names no member.
 */
using System.ComponentModel;

namespace Lorlaren.Core.Model
{
    public enum DfeTipoEnteGov
    {
        [Description("União")] Uniao = 1,
        [Description("Estado")] Estado = 2,
        [Description("Distrito Federal")] DistritoFederal = 3,
        [Description("Município")] Municipio = 4
    }
}
