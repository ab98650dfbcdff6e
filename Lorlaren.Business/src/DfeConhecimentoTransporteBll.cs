/*
 * Links a Conhecimento to a Dfe and spreads the link's Valor over the VendaItem rows the Dfe's
 * items serve. Salvar estimates freight per item as ProdutoBll.CalcularFrete times quantity. It
 * records a notification listing sale-linked items whose unit estimate is zero. It then prorates
 * Valor by each item's share of the total estimate and stores a per-unit CustoFrete on each linked
 * VendaItem before saving the link. Excluir sets those CustoFrete values to zero and deletes the
 * link. Both methods require an open transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
	public static class DfeConhecimentoTransporteBll
	{
		public static void Salvar(DfeConhecimentoTransporte ligacao, Conexao conexao)
		{
			if (conexao == null || !conexao.InTransaction) throw new System.ArgumentException("A conexão deve estar aberta e transacionando");

			// Collects one line per item reported in the notification.
			string resposta = string.Empty;
			// Estimated freight per DfeItem Id, rounded to 2 places; Add throws if two items share
			// an Id.
			var dicFrete = new Dictionary<long, decimal>();
			var itens = new DfeItemDal(conexao).Listar(ligacao.Dfe);
			foreach (var item in itens)
			{
				Produto produto = new ProdutoDal(conexao).Carregar(item.Produto.Id);
				decimal freteEstimadoUnitario = ProdutoBll.CalcularFrete(produto);
				var freteEstimado = freteEstimadoUnitario * item.Quantidade;
				dicFrete.Add(item.Id, freteEstimado.Arredondar(2));

				// Purchase data and atendimentos are attached to the item because the proration
				// below reads QuantidadeConvertida and the linked VendaItem.
				item.DadosCompra = new DfeItemCompraDal(conexao).Carregar(item);
				item.DadosAtendimentos = new DfeItemCompraAtendimentoDal(conexao).Listar(item);

				if (item.DadosAtendimentos.Any())
				{
					foreach (var atendimento in item.DadosAtendimentos)
						atendimento.PedidoCompraItem = new CompraPedidoItemDal(conexao).Carregar(atendimento.PedidoCompraItem.Id);

					// Only zero-estimate items that serve a sale are reported. These still take
					// part in the proration below with a share of zero.
					if (freteEstimadoUnitario == 0) // O frete não foi calculado
					{
						if (item.DadosAtendimentos.Exists(a => a.PedidoCompraItem?.VendaItem?.Id > 0)) // Estava sendo entregue em uma venda
							resposta += string.Format("#{0} Produto: {1} - {2}.{3}", item.Id, item.Produto.Id, produto.Nome, Environment.NewLine);
					}
				}
			}

			// The notification is tied to the current session's company and user and identified by
			// the Conhecimento and Dfe ids.
			if (resposta.Trim().IsNotNull())
			{
				// Está sendo entregue em uma venda
				Notificacao notificacao = new Notificacao
				{
					Empresa = Sessao.Current.Acesso.Empresa,
					Usuario = Sessao.Current.Acesso.Usuario,
					Tipo = NotificacaoTipo.Notificacao,
					Permissao = null,
					Status = StatusNotificacao.Pendente,
					Origem = "Dfe-Conhecimento",
					Id1 = ligacao.Conhecimento.Id,
					Id2 = ligacao.Dfe.Id,
					Titulo = "Problema ao calcular custo do frete (venda-item)",
					Descricao = string.Format("DFe no. {0} série {1} do fornecedor #{2} {3}{4}", ligacao.Dfe.Numero, ligacao.Dfe.Serie, ligacao.Dfe.Emitente.Id, ligacao.Dfe.Emitente.RazaoSocial, Environment.NewLine)
						+ "Os itens abaixo tiveram o custo estimado de frete resultante em zero, o que prejudica o calculo correto do custo dos itens em cima do conhecimento." + Environment.NewLine
						+ resposta.Trim()
				};
				new NotificacaoDal(conexao).Salvar(notificacao);
			}

			// Example: Valor 100 with estimates A 30 and B 10 gives a total of 40 and a fator of
			// 2.5. A's share is 75.00 and B's is 25.00. With A's QuantidadeConvertida at 3, A's
			// VendaItem CustoFrete becomes 25.0000.
			decimal totalFreteEstimado = dicFrete.Sum(d => d.Value);
			// When every estimate is zero, no VendaItem is changed.
			if (totalFreteEstimado > 0) // Rateio
			{
				// The factor is rounded to 4 places, so the rounded shares may not add up exactly
				// to Valor.
				decimal fator = (ligacao.Valor / totalFreteEstimado).Arredondar(4);
				foreach (var dic in dicFrete.Where(d => d.Key > 0).ToList())
				{
					decimal freteRateado = (dic.Value * fator).Arredondar(2);
					DfeItem item = itens.Find(i => i.Id == dic.Key);

					foreach (var atendimento in item.DadosAtendimentos.Where(d => d.PedidoCompraItem?.VendaItem?.Id > 0))
					{
						// Every sale-linked atendimento of the item gets the same per-unit cost:
						// the item's whole share divided by its converted quantity.
						atendimento.PedidoCompraItem.VendaItem.CustoFrete = (freteRateado / item.DadosCompra.QuantidadeConvertida).Arredondar(4);
						new VendaItemDal(conexao).AlterarCustoFrete(atendimento.PedidoCompraItem.VendaItem);
					}
				}
			}

			// The link itself is saved only after the sale costs are updated.
			new DfeConhecimentoTransporteDal(conexao).Salvar(ligacao);
		}

		public static void Excluir(DfeConhecimentoTransporte ligacao, Conexao conexao)
		{
			if (conexao == null || !conexao.InTransaction) throw new System.ArgumentException("A conexão deve estar aberta e transacionando");

			var itens = new DfeItemDal(conexao).Listar(ligacao.Dfe);
			foreach (var item in itens)
			{
				// PedidoCompraItem is not reloaded here, so only atendimentos whose listed
				// PedidoCompraItem already carries a VendaItem Id are reset.
				item.DadosAtendimentos = new DfeItemCompraAtendimentoDal(conexao).Listar(item);
				foreach (var atendimento in item.DadosAtendimentos.Where(d => d.PedidoCompraItem?.VendaItem?.Id > 0))
				{
					atendimento.PedidoCompraItem.VendaItem.CustoFrete = 0;
					new VendaItemDal(conexao).AlterarCustoFrete(atendimento.PedidoCompraItem.VendaItem);
				}
			}

			// Deleted by the Dfe and Conhecimento pair rather than by an Id.
			new DfeConhecimentoTransporteDal(conexao).Excluir(ligacao.Dfe, ligacao.Conhecimento);
		}
	}
}
