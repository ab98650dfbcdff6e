/*
 * Contract for CondicaoPagamento records keyed by int id, listed by nome and a nullable
 * AtivoInativo status.
 */
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface ICondicaoPagamentoAdo
    {
        void Salvar(CondicaoPagamento condicaoPagamento);
        void Excluir(int id);
        CondicaoPagamento Carregar(int id);
        List<CondicaoPagamento> Listar(string nome, AtivoInativo? status);
    }
}
