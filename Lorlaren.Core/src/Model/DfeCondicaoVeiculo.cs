/*
 * Values 1 to 3, so the default 0 names no member; only Semiacabado has a Description.
 */
using System.ComponentModel;

namespace Lorlaren.Core.Model
{
    public enum DfeCondicaoVeiculo
    {
        Acabado = 1,
        Inacabado = 2,
        [Description("Semi acabado")]	Semiacabado = 3
    }
}
