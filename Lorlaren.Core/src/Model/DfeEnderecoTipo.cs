/*
 * Entrega is 0 and therefore the default; Retirada is 1.
 */
namespace Lorlaren.Core.Model
{
    public enum DfeEnderecoTipo
    {
        Entrega = 0, Retirada = 1
    }
}
