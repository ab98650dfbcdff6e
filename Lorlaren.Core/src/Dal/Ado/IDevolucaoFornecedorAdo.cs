/*
 * Contract for DevolucaoFornecedor records keyed by long id, with calls that set only status or
 * observacao, tie a record to a Dfe, load it by Dfe id, and Bloquear it.
 */
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IDevolucaoFornecedorAdo
	{
		void Salvar(DevolucaoFornecedor devolucao);
		void Excluir(long id);
		void AlterarStatus(long id, StatusDevolucaoFornecedor status);
		void AlterarObservacao(long id, string observacao);
        void VincularDfe(long id, Dfe dfe);
		DevolucaoFornecedor Carregar(long id);
        /// <summary>
        /// Looks up by the Dfe's long id rather than the DevolucaoFornecedor id.
        /// </summary>
        DevolucaoFornecedor CarregarPorDfe(long idDfe);
        void Bloquear(long id);
        List<DevolucaoFornecedor> Listar(Empresa empresa, Pessoa fornecedor, DateTimeOffset? datai, DateTimeOffset? dataf, StatusDevolucaoFornecedor? status, Produto produto, string chaveAcesso, CargaBusca carga);
	}
}
