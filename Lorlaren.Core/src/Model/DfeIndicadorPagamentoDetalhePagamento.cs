/*
 * Two members: Vista is 0 and so the default, Prazo is 1.
 */
namespace Lorlaren.Core.Model
{
    public enum DfeIndicadorPagamentoDetalhePagamento
    {
        Vista = 0,
        Prazo = 1
    }
}
