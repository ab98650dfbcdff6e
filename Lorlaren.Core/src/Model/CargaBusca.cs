/*
 * Three levels numbered 0 to 2; Simples is 0 and therefore the default.
 */
namespace Lorlaren.Core.Model
{
    public enum CargaBusca
    {
        Simples = 0, Grade = 1, Completa = 2
    }
}
