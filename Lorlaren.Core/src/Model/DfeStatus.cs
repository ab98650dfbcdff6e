/*
 * Pendente is 0 and the default; Cancelado jumps to 9 and Denegado to 99.
 */
namespace Lorlaren.Core.Model
{
    public enum DfeStatus
    {
        Pendente = 0, Emitido = 1, Cancelado = 9, Denegado = 99
    }
}
