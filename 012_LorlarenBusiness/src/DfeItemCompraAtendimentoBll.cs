using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;

namespace Lorlaren.Business
{
	public static class DfeItemCompraAtendimentoBll
	{
		/// <summary>
		/// Stored fulfilments whose order item is no longer in DadosAtendimentos are deleted, then
		/// each listed one is validated and saved.
		/// </summary>
		public static void Salvar(DfeItem item, Conexao conexao)
		{
			if (conexao == null || !conexao.InTransaction) throw new System.ArgumentException("A conexão deve estar aberta e transacionando");

			foreach (var atendimento in new DfeItemCompraAtendimentoDal(conexao).Listar(dfeitem: item, carga: CargaBusca.Simples).Where(a => item.DadosAtendimentos == null || !item.DadosAtendimentos.Exists(d => d.PedidoCompraItem.Id == a.PedidoCompraItem.Id)))
				new DfeItemCompraAtendimentoDal(conexao).Excluir(item, atendimento.PedidoCompraItem);

			if (item.DadosAtendimentos != null)
			{
				foreach (var atendimento in item.DadosAtendimentos)
				{
					atendimento.DfeItem = item;
					DfeItemBll.ValidarAtendimento(atendimento, conexao);
					new DfeItemCompraAtendimentoDal(conexao).Salvar(atendimento);
				}
			}
		}

		public static void Excluir(DfeItem item, Dfe dfe, Conexao conexao)
		{
			if (conexao == null || !conexao.InTransaction) throw new System.ArgumentException("A conexão deve estar aberta e transacionando");

			foreach (var atendimento in new DfeItemCompraAtendimentoDal(conexao).Listar(dfeitem: item, dfe: dfe, carga: CargaBusca.Simples))
				new DfeItemCompraAtendimentoDal(conexao).Excluir(item, atendimento.PedidoCompraItem);
		}

		/// <summary>
		/// Removes the one fulfilment that ties the invoice item to the purchase order item.
		/// </summary>
		public static void Excluir(DfeItem item, CompraPedidoItem pedidoitem, Dfe dfe, Conexao conexao)
		{
			if (conexao == null || !conexao.InTransaction) throw new System.ArgumentException("A conexão deve estar aberta e transacionando");

			item.Dfe = dfe;
			new DfeItemCompraAtendimentoDal(conexao).Excluir(item, pedidoitem);
		}
	}
}
