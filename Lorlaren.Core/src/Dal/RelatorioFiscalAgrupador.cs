/*
 * Grouping options for the fiscal report, with explicit int values 0 to 4.
 */
namespace Lorlaren.Core.Dal
{
    public enum RelatorioFiscalAgrupador
    {
        Modelo = 0,
        Cfop = 1,
        Ncm = 2,
        Marca = 3,
        Empresa = 4
    }
}
