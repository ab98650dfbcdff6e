/*
 * Declares an internal contract for PromocaoItem records; an item is deleted as a whole object,
 * loaded by Produto and listed per Promocao with a CargaBusca.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IPromocaoItemAdo
    {
        void Salvar(PromocaoItem item);
        void Excluir(PromocaoItem item);
        PromocaoItem Carregar(Produto produto);
        List<PromocaoItem> Listar(Promocao promocao, CargaBusca carga);
    }
}
