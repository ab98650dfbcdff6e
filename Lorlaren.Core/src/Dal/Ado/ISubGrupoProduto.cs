/*
 * Declares save, delete by int id, load by id, and listing of the subgroups that belong to one
 * GrupoProduto.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface ISubGrupoProduto
    {
        void Salvar(SubGrupoProduto sub);
        void Excluir(int id);
        SubGrupoProduto Carregar(int id);
        List<SubGrupoProduto> Listar(GrupoProduto grupo);
    }
}
