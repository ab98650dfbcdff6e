/*
 * Contract for Devolucao records where delete, status change and load each take an Empresa
 * together with the long id; the list filters by dates, pessoa, status, produto, comissionado and
 * Indicacao.
 */
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IDevolucaoAdo
    {
        void Salvar(Devolucao devolucao);
        void Excluir(Empresa empresa, long id);
        void AlterarStatus(Empresa empresa, long id, StatusDevolucao status);
        Devolucao Carregar(Empresa empresa, long id);
        List<Devolucao> Listar(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf, Pessoa pessoa, StatusDevolucao? status, Produto produto, Pessoa comissionado, Indicacao indicacao, CargaBusca carga);
    }
}
