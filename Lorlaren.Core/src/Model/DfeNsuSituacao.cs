/*
 * Transmitido is 0, the default; Cancelado is 1 here, not 9 as in DfeStatus.
 */
namespace Lorlaren.Core.Model
{
    public enum DfeNsuSituacao
    {
        Transmitido = 0, Cancelado = 1, Denegado = 2
    }
}
