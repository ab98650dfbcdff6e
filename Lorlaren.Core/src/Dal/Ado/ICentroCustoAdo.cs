/*
 * Contract for CentroCusto records keyed by int id; Listar takes no filter arguments.
 */
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface ICentroCustoAdo
    {
        void Salvar(CentroCusto centro);
        void Excluir(int id);
        CentroCusto Carregar(int id);
        List<CentroCusto> Listar();
    }
}
