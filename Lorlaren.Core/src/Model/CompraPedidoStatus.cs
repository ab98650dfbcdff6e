/*
 * Pendente is 0, the default; Finalizado is 1 and Cancelado jumps to 9.
 */
namespace Lorlaren.Core.Model
{
    public enum CompraPedidoStatus
    {
        Pendente = 0, Finalizado = 1, Cancelado = 9
    }
}
