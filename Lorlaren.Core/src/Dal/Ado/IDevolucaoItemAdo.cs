/*
 * Contract for DevolucaoItem records keyed by long id, listed by devolucao, empresa, venda, venda
 * item, comissionado, produto, lote and deposito.
 */
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IDevolucaoItemAdo
	{
		void Salvar(DevolucaoItem item);
		void Excluir(long id);
		DevolucaoItem Carregar(long id);
		List<DevolucaoItem> Listar(Devolucao devolucao, Empresa empresa, Venda venda, VendaItem vendaItem, Pessoa comissionado, Produto produto, string lote, Deposito deposito, CargaBusca carga);
	}
}
