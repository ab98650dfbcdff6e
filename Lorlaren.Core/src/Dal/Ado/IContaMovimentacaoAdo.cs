/*
 * Contract for ContaMovimentacao records keyed by long id, with calls that set isConciliado, link
 * a Cheque, run CalcularSaldo for a Conta from a start day, and fetch the Ultima entry for a Conta
 * at a nullable timestamp.
 */
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IContaMovimentacaoAdo
    {
        void Salvar(ContaMovimentacao movimentacao);
        void Excluir(long id);
        void AlterarIsConciliado(long id, bool isConciliado);
        void CalcularSaldo(Conta conta, DateTime diaInicio);
        void LinkarCheque(long id, Cheque cheque);
        ContaMovimentacao Carregar(long id); 
        ContaMovimentacao Ultima(Conta conta, DateTimeOffset? datahora);
        List<ContaMovimentacao> Listar(Conta conta, Empresa empresa, DateTime? datai, DateTime? dataf, Cheque cheque, PlanoConta plano, string documento, bool? isFiscal, bool? isConciliado, CargaBusca carga);
        /// <summary>
        /// Takes only conta, empresa and date bounds, with no CargaBusca argument.
        /// </summary>
        List<ContaMovimentacao> ListarExcel(Conta conta, Empresa empresa, DateTime? datai, DateTime? dataf);
    }
}
