/*
 * Declares an internal contract to save, delete, load by long id and list the ProdutoFoto records
 * of one Produto.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IProdutoFotoAdo
    {
        void Salvar(ProdutoFoto foto);
        void Excluir(long id);
        ProdutoFoto Carregar(long id);

        List<ProdutoFoto> Listar(Produto produto);
    }
}
