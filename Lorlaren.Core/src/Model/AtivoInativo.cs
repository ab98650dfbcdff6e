/*
 * Inativo is 0, so an unset value of this enum reads as Inativo.
 */
namespace Lorlaren.Core.Model
{
    public enum AtivoInativo
    {
        Inativo = 0,
        Ativo = 1
    }
}
