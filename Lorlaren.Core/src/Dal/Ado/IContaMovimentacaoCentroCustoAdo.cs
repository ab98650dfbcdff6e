/*
 * Contract for ContaMovimentacaoCentroCusto entries, where delete and load take the entry itself
 * as key rather than an id, and listing is per ContaMovimentacao with a CargaBusca argument.
 */
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IContaMovimentacaoCentroCustoAdo
    {
        void Salvar(ContaMovimentacaoCentroCusto movimentacaocentro);
        void Excluir(ContaMovimentacaoCentroCusto movimentacaocentro);
        ContaMovimentacaoCentroCusto Carregar(ContaMovimentacaoCentroCusto movimentacaocentro);
        List<ContaMovimentacaoCentroCusto> Listar(ContaMovimentacao movimentacao, CargaBusca carga);
    }
}
