/*
 * Card brands numbered 1 to 9 with Outros at 99; each has a Description, and 0, the enum's
 * default, names no member.
 */
using System.ComponentModel;

namespace Lorlaren.Core.Model
{
    public enum DfeBandeiraCartao
    {
        [Description("Visa")]               Visa = 1,
        [Description("Mastercard")]         MasterCard = 2,
        [Description("American Express")]   AmericanExpress = 3,
        [Description("Sorocred")]           Sorocred = 4,
        [Description("Diners Club")]        DinersClub = 5,
        [Description("Elo")]                Elo = 6,
        [Description("Hipercard")]          Hipercard = 7,
        [Description("Aura")]               Aura = 8,
        [Description("Cabal")]              Cabal = 9,
        /// <summary>
        /// Jumps to 99, leaving 10 to 98 unassigned.
        /// </summary>
        [Description("Outros")]             Outros = 99
    }
}
