/*
 * Grouping options for the venda report, with explicit int values 0 to 9; GrupoSubGrupoProduto is
 * 8 and Indicacao is 9, both after Departamento.
 */
namespace Lorlaren.Core.Dal
{
    public enum RelatorioVendaAgrupador
    {
        Vendedor = 0,
        Marca = 1,
        Produto = 2,
        GrupoProduto = 3,
        SubGrupoProduto = 4,
        Parceiro = 5,
        Empresa = 6,
        Departamento = 7,
        GrupoSubGrupoProduto = 8,
        Indicacao = 9
    }
}
