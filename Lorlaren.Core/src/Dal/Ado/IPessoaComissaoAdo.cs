/*
 * Declares an internal contract for PessoaComissao records keyed by long ids, with balance calls
 * per Pessoa and an Ultima lookup.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IPessoaComissaoAdo
    {
        void Salvar(PessoaComissao comissao);
        void Excluir(long id);
        /// <summary>
        /// CalcularSaldo returns nothing and takes a DateTime start day, while GetSaldo returns a
        /// decimal for a DateTimeOffset moment.
        /// </summary>
        void CalcularSaldo(Pessoa pessoa, DateTime diaInicio);
        decimal GetSaldo(Pessoa pessoa, DateTimeOffset datahora);
        PessoaComissao Carregar(long id);
        List<PessoaComissao> Listar(Pessoa pessoa, DateTimeOffset? datai, DateTimeOffset? dataf, Fatura fatura, Devolucao devolucao, string origem, string descricao, Empresa empresa, GrupoPessoa grupopessoa, CargaBusca carga);
        PessoaComissao Ultima(Pessoa comissionado);
    }
}
