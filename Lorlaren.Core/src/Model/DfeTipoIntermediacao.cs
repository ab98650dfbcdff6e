/*
 * Three members numbered 1 to 3, each with a Description; the default 0 names no member.
 */
using System.ComponentModel;

namespace Lorlaren.Core.Model
{
    public enum DfeTipoIntermediacao
    {
        [Description("Conta própria")] ContaPropria = 1,
        [Description("Conta e ordem")] ContaeOrdem = 2,
        [Description("Encomenda")] PorEncomenda = 3
    }
}
