/*
 * Contract for CompraPedidoFatura records keyed by long id, listed per CompraPedido within
 * nullable DateTime bounds.
 */
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
	internal interface ICompraPedidoFaturaAdo
	{
		void Salvar(CompraPedidoFatura fatura);
		void Excluir(long id);
		CompraPedidoFatura Carregar(long id);
        List<CompraPedidoFatura> Listar(CompraPedido pedido, DateTime? datai, DateTime? dataf, CargaBusca carga);
    }
}
