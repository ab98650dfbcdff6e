/*
 * Declares an internal contract for ProdutoFornecedor records keyed by long ids, listed by
 * Produto, fornecedor Pessoa, a codigofornec string and a CargaBusca.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IProdutoFornecedorAdo
    {
        void Salvar(ProdutoFornecedor prodforn);
        void Excluir(long id);
        ProdutoFornecedor Carregar(long id);
        List<ProdutoFornecedor> Listar(Produto produto, Pessoa fornecedor, string codigofornec, CargaBusca carga);
    }
}
