/*
 * Units load two ways, by int id or by sigla string; save, delete by id and name-filtered listing
 * complete the contract.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IUnidadeMedidaAdo
    {
        void Salvar(UnidadeMedida unidade);
        void Excluir(int id);
        UnidadeMedida Carregar(int id);
        UnidadeMedida Carregar(string sigla);
        List<UnidadeMedida> Listar(string nome);
    }
}
