/*
 * Contract for DevolucaoFornecedorItem records keyed by long id, plus calls that work on Dfe item
 * ids.
 */
using Lorlaren.Core.Model;
using System.Collections.Generic;
namespace Lorlaren.Core.Dal.Ado
{
    internal interface IDevolucaoFornecedorItemAdo
	{
		void Salvar(DevolucaoFornecedorItem item);
		void Excluir(long id);
		DevolucaoFornecedorItem Carregar(long id);
		List<DevolucaoFornecedorItem> Listar(DevolucaoFornecedor devolucao, Produto produto, CargaBusca carga);
        void BloquearSaldos(List<long> idsDfeItem);
        /// <summary>
        /// idDfeItem is nullable, while idDevolucaoIgnorar must always be given.
        /// </summary>
        List<DevolucaoFornecedorEntrada> ListarEntradas(Produto produto, Pessoa fornecedor, long? idDfeItem, long idDevolucaoIgnorar);
    }
}
