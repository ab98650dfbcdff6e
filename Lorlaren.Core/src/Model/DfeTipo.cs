/*
 * Two members: Entrada is 0, the default, and Saida is 1.
 */
namespace Lorlaren.Core.Model
{
    public enum DfeTipo
    {
        Entrada = 0, Saida = 1
    }
}
