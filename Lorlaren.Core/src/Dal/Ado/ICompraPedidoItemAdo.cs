/*
 * Contract for CompraPedidoItem records keyed by long id, with calls that set only isAtendido or
 * quantidadeAtendida by id.
 */
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
	internal interface ICompraPedidoItemAdo
	{
		void Salvar(CompraPedidoItem item);
		void Excluir(long id);
        void AlterarIsAtendido(long id, bool isAtendido);
        void AlterarQuantidadeAtendida(long id, decimal quantidadeAtendida);
        /// <summary>
        /// This call and DeslikarOcorrencia take the whole item rather than its id; the list call
        /// below can filter on the same VendaItem and Ocorrencia.
        /// </summary>
        void DeslikarVendaItem(CompraPedidoItem item);
        void DeslikarOcorrencia(CompraPedidoItem item);
		CompraPedidoItem Carregar(long id);
        List<CompraPedidoItem> Listar(CompraPedido pedido, Empresa empresa, Produto produto, VendaItem vendaitem, Ocorrencia ocorrencia, GrupoPessoa grupofornecedor, Pessoa fornecedor, bool? isAtendido, CompraPedidoStatus? statusPedido, CargaBusca carga);
    }
}
