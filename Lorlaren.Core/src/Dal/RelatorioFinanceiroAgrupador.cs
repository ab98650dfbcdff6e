/*
 * Grouping options for the financeiro report, with explicit int values 0 to 3.
 */
namespace Lorlaren.Core.Dal
{
    public enum RelatorioFinanceiroAgrupador
    {
        Pessoa = 0,
        Vendedor = 1,
        FormaCobranca = 2,
        PlanoContas = 3
    }
}
