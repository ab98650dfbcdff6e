/*
 * Nenhum is 0 and thus the default; Vencimento and Documento follow.
 */
namespace Lorlaren.Core.Model
{
    public enum DespesaFiltroData
    {
        Nenhum = 0, Vencimento = 1, Documento = 2
    }
}
