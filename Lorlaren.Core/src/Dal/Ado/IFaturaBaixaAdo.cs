/*
 * Persistence contract for FaturaBaixa records: save, delete and load by id, a source of
 * transaction numbers, and two listings with different filter sets.
 */
using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (FaturaBaixa) de FaturaBaixa de Lançamento
    /// </summary>
    interface IFaturaBaixaAdo
    {
        void Salvar(FaturaBaixa baixa);
        void Excluir(long id);
        /// <summary>
        /// Returns a long, the same type as the idtransacao filter of the first Listar.
        /// </summary>
        long GetNextTransacao();

        FaturaBaixa Carregar(long id);
        /// <summary>
        /// Filters by invoice, transaction, period and linked movements; the nullable arguments let
        /// the caller pass null.
        /// </summary>
        List<FaturaBaixa> Listar(Fatura fatura, long? idtransacao, DateTimeOffset? datai, DateTimeOffset? dataf, ContaMovimentacao contaMov
            , AdquirenteMovimentacao adqMov, Cheque cheque, PessoaCredito pessoaCredito, CargaBusca carga);
        /// <summary>
        /// Unlike the other overload, FaturaTipo and both period bounds are non-nullable, so every
        /// call must supply them.
        /// </summary>
        List<FaturaBaixa> Listar(FaturaTipo tipo, DateTimeOffset datai, DateTimeOffset dataf, Empresa empresa
            , FormaCobranca formacobranca, Pessoa pessoa, PlanoConta plano, Pessoa comissionado, string documento, CargaBusca carga);
    }
}
