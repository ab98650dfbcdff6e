/*
 * Contract for AdquirenteMovimentacaoCentroCusto entries, listed per AdquirenteMovimentacao.
 */
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IAdquirenteMovimentacaoCentroCustoAdo
    {
        void Salvar(AdquirenteMovimentacaoCentroCusto adquirentecentro);
        /// <summary>
        /// Delete and load take an AdquirenteMovimentacaoCentroCusto as the key instead of an id,
        /// and load returns one of the same type.
        /// </summary>
        void Excluir(AdquirenteMovimentacaoCentroCusto adquirentecentro);
        AdquirenteMovimentacaoCentroCusto Carregar(AdquirenteMovimentacaoCentroCusto adquirentecentro);
        List<AdquirenteMovimentacaoCentroCusto> Listar(AdquirenteMovimentacao adquirente, CargaBusca carga);
    }
}
