/*
 * Two-member choice; Antes is 0 and therefore the default value.
 */
namespace Lorlaren.Core.Model
{
    public enum AntesDepois
    {
        Antes = 0,
        Depois = 1
    }
}
