using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;

namespace Lorlaren.Business
{
	public static class DfeItemCompraAtendimentoBll
	{
		/// <summary>
		/// Stored fulfilments whose order item is no longer in DadosAtendimentos are deleted, then
		/// each listed one is validated and saved. Each order item's attended quantity follows
		/// these changes.
		/// </summary>
		public static void Salvar(DfeItem item, Conexao conexao)
		{
			if (conexao == null || !conexao.InTransaction) throw new System.ArgumentException("A conexão deve estar aberta e transacionando");

			foreach (var atendimento in new DfeItemCompraAtendimentoDal(conexao).Listar(dfeitem: item, carga: CargaBusca.Simples).Where(a => item.DadosAtendimentos == null || !item.DadosAtendimentos.Exists(d => d.PedidoCompraItem.Id == a.PedidoCompraItem.Id)))
			{
				new DfeItemCompraAtendimentoDal(conexao).Excluir(item, atendimento.PedidoCompraItem);
				SomarAtendido(atendimento.PedidoCompraItem.Id, -atendimento.QuantidadeAtendimento, conexao);
			}

			if (item.DadosAtendimentos != null)
			{
				foreach (var atendimento in item.DadosAtendimentos)
				{
					atendimento.DfeItem = item;
					DfeItemBll.ValidarAtendimento(atendimento, conexao);
					decimal anterior = new DfeItemCompraAtendimentoDal(conexao).Carregar(item, atendimento.PedidoCompraItem)?.QuantidadeAtendimento ?? 0;
					new DfeItemCompraAtendimentoDal(conexao).Salvar(atendimento);
					SomarAtendido(atendimento.PedidoCompraItem.Id, atendimento.QuantidadeAtendimento - anterior, conexao);
				}
			}
		}

		public static void Excluir(DfeItem item, Dfe dfe, Conexao conexao)
		{
			if (conexao == null || !conexao.InTransaction) throw new System.ArgumentException("A conexão deve estar aberta e transacionando");

			foreach (var atendimento in new DfeItemCompraAtendimentoDal(conexao).Listar(dfeitem: item, dfe: dfe, carga: CargaBusca.Simples))
			{
				new DfeItemCompraAtendimentoDal(conexao).Excluir(item, atendimento.PedidoCompraItem);
				SomarAtendido(atendimento.PedidoCompraItem.Id, -atendimento.QuantidadeAtendimento, conexao);
			}
		}

		/// <summary>
		/// Removes the one fulfilment that ties the invoice item to the purchase order item.
		/// </summary>
		public static void Excluir(DfeItem item, CompraPedidoItem pedidoitem, Dfe dfe, Conexao conexao)
		{
			if (conexao == null || !conexao.InTransaction) throw new System.ArgumentException("A conexão deve estar aberta e transacionando");

			item.Dfe = dfe;
			decimal anterior = new DfeItemCompraAtendimentoDal(conexao).Carregar(item, pedidoitem)?.QuantidadeAtendimento ?? 0;
			new DfeItemCompraAtendimentoDal(conexao).Excluir(item, pedidoitem);
			SomarAtendido(pedidoitem.Id, -anterior, conexao);
		}

		/// <summary>
		/// The order item's attended quantity is the sum of its fulfilments: each stored change is
		/// added to the stored line.
		/// </summary>
		private static void SomarAtendido(long idPedidoItem, decimal quantidade, Conexao conexao)
		{
			if (quantidade == 0) return;
			var pedidoItem = new CompraPedidoItemDal(conexao).Carregar(idPedidoItem, CargaBusca.Simples);
			pedidoItem.QuantidadeAtendido += quantidade;
			CompraPedidoItemBll.AlterarQuantidadeAtendida(pedidoItem, conexao);
		}
	}
}
