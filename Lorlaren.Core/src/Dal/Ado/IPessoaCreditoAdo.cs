/*
 * Declares an internal contract for PessoaCredito records keyed by long ids, with separate calls
 * that link a credit id to a Devolucao or a DevolucaoFornecedor, and a decimal Saldo per Pessoa
 * and FaturaTipo.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IPessoaCreditoAdo
    {
        void Salvar(PessoaCredito credito);
        void LinkarDevolucao(long id, Devolucao devolucao);
        void LinkarDevolucaoFornecedor(long id, DevolucaoFornecedor devolucao);
        void Excluir(long id);
        decimal Saldo(Pessoa pessoa, FaturaTipo tipo);
        PessoaCredito Carregar(long id);
        List<PessoaCredito> ListarPorDevolucaoFornecedor(DevolucaoFornecedor devolucao);

        List<PessoaCredito> Listar(FaturaTipo tipo, 
            Pessoa pessoa, 
            Devolucao devolucao, 
            DateTimeOffset? datai, 
            DateTimeOffset? dataf,
            CargaBusca carga);
    }
}
