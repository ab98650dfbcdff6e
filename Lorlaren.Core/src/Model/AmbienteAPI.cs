/*
 * Values start at 1, so the enum's default of 0 names no member.
 */
using System.ComponentModel;

namespace Lorlaren.Core.Model
{
    public enum AmbienteAPI
    {
        [Description("Produção")]        Producao = 1,
        [Description("Homologação")]        Homologacao = 2
    }
}
