/*
 * Contract for ChequeCentroCusto entries: delete and load take a ChequeCentroCusto as the key, and
 * listing is per Cheque.
 */
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IChequeCentroCustoAdo
    {
        void Salvar(ChequeCentroCusto chequecentro);
        void Excluir(ChequeCentroCusto chequecentro);
        ChequeCentroCusto Carregar(ChequeCentroCusto chequecentro);
        List<ChequeCentroCusto> Listar(Cheque cheque, CargaBusca carga);
    }
}
