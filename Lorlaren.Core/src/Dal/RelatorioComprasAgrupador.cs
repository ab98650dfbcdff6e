/*
 * Grouping options for the compras report, with explicit int values 0 to 6.
 */
namespace Lorlaren.Core.Dal
{
    public enum RelatorioComprasAgrupador
    {
        Modelo = 0,
        Cfop = 1,
        Ncm = 2,
        Marca = 3,
        Emitente = 4,
        Similaridade = 5,
        Produto = 6,
    }
}
