/*
 * Data access contract for AdquirenteMovimentacao records keyed by long id: save, delete, load, a
 * filtered list, and a call that ties one record to a ContaMovimentacao.
 */
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IAdquirenteMovimentacaoAdo
    {
        void Salvar(AdquirenteMovimentacao movimentacao);
        void Excluir(long id);
        /// <summary>
        /// Takes the record's id and the ContaMovimentacao to associate with it, not a whole
        /// AdquirenteMovimentacao.
        /// </summary>
        void LinkarMovimentacao(long id, ContaMovimentacao movimentacao);
        AdquirenteMovimentacao Carregar(long id);
        List<AdquirenteMovimentacao> Listar(Empresa empresa, Adquirente adquirente, ContaMovimentacao movimentacao, DateTimeOffset? datai, DateTimeOffset? dataf, TipoMovimentacaoAdquirente? tipo, string nsu, bool? conciliado, CargaBusca carga);
    }
}
