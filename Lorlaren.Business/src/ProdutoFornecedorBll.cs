/*
 * Compares two product-supplier links by product, supplier, supplier code, unit, purchase multiple
 * and unit conversion, and returns true only when all of them match.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;

namespace Lorlaren.Business
{
    public sealed class ProdutoFornecedorBll
    {
        public static bool Comparar(ProdutoFornecedor v1, ProdutoFornecedor v2)
        {
            bool retorno = true;

            // Each check runs only while retorno is still true, so the first difference decides
            // the result; the nested Produto, Fornecedor and UnidadeMedida are read without null
            // checks.
            if (retorno && v1.Produto.Id != v2.Produto.Id)
            {
                retorno = false;
            }
            if (retorno && v1.Fornecedor.Id != v2.Fornecedor.Id)
            {
                retorno = false;
            }
            if (retorno && v1.CodigoFornecedor != v2.CodigoFornecedor)
            {
                retorno = false;
            }
            if (retorno && v1.UnidadeMedida.Id != v2.UnidadeMedida.Id)
            {
                retorno = false;
            }
            if (retorno && v1.MultiploCompra != v2.MultiploCompra)
            {
                retorno = false;
            }
            if (retorno && v1.ConversaoUnidade != v2.ConversaoUnidade)
            {
                retorno = false;
            }

            return retorno;
        }
    }
}
