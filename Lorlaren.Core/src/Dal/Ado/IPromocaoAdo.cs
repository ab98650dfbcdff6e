/*
 * Declares an internal contract for Promocao records keyed by long ids; Listar takes no filter
 * arguments.
 */
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IPromocaoAdo
    {
        void Salvar(Promocao promocao);
        void Excluir(long id);
        Promocao Carregar(long id);
        List<Promocao> Listar();
    }
}
