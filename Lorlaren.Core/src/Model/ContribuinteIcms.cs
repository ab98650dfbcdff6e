/*
 * Only NaoContribuinte has a Description; it is 0, the default value.
 */
using System.ComponentModel;

namespace Lorlaren.Core.Model
{
    public enum ContribuinteIcms
    {
        [Description("Não Contribuinte")] NaoContribuinte = 0, Contribuinte = 1, Isento = 2
    }
}
