/*
 * Declares an internal contract for EmpresaProdutoAmostra records tied to a Produto and an
 * Empresa; deletion uses the long idProduto and int idEmpresa pair.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IProdutoAmostraEmpresaAdo
    {
        void Salvar(Produto produto, EmpresaProdutoAmostra empresaamostra);
        void Excluir(long idProduto, int idEmpresa);
        EmpresaProdutoAmostra Carregar(Produto amostra, Empresa empresa);
        List<EmpresaProdutoAmostra> Listar(Produto produto);
    }
}
