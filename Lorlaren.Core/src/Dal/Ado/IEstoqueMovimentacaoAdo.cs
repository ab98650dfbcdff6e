/*
 * Persistence contract for stock movements: save them, process one by id, read a current balance,
 * and list movements or stock balances with optional filters.
 */
using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (EstoqueMovimentacao) de EstoqueMovimentacao de Lançamento
    /// </summary>
    interface IEstoqueMovimentacaoAdo
    {
        void Salvar(EstoqueMovimentacao movimentacao);
        void Processar(long id);

        /// <summary>
        /// Deposito and lote default to null, so a call may pass only the product; the result is a
        /// decimal quantity.
        /// </summary>
        decimal EstoqueAtual(Produto produto, Deposito deposito = null, string lote = null);
        /// <summary>
        /// Takes an origin string, one required id and one optional id, the same kinds of values
        /// Listar filters on.
        /// </summary>
        List<EstoqueMovimentacao> GetSaldos(string origem, long id1, long? id2);
        List<EstoqueMovimentacao> Listar(DateTimeOffset datai, DateTimeOffset dataf, Empresa empresa, Usuario usuario, Deposito deposito
            , Produto produto, string lote, string origem, long? id1, long? id2, bool? processado, CargaBusca carga);
        /// <summary>
        /// Returns Estoque rows rather than movements, and takes a plain DateTime where Listar
        /// takes DateTimeOffset.
        /// </summary>
        List<Estoque> ListarSaldoEstoque(DateTime data, Empresa empresa, Deposito deposito, Produto produto, CargaBusca carga);
    }
}
