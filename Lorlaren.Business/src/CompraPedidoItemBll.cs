/*
 * Business rules for purchase-order lines: listing lines still awaiting goods, validating a line,
 * saving or deleting it inside an open transaction, recording received quantities, and pricing new
 * lines from product cost. Salvar and LimparEncomendaComprada keep the bought counters on a linked
 * sale line or occurrence in step. Salvar adds the change against the stored row, while
 * LimparEncomendaComprada takes back the whole stored quantity, and Salvar records removed links
 * as notifications. Salvar and AlterarQuantidadeAtendida refresh the line's received flag, and
 * unless told not to, CompraPedidoBll.ConfereAtendido rechecks the whole order. The Novo overloads
 * build a line from a sale line or occurrence and price it through Calcular.
 */
using System;
using System.Linq;
using System.Text;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
	/// <summary>
	/// Stateless; every method gets the Conexao and builds fresh Dal objects on it, so all reads
	/// and writes go through that one connection.
	/// </summary>
	public static class CompraPedidoItemBll
	{
		/// <summary>
		/// Purchase order lines of the supplier still waiting for goods: lines of pending orders
		/// with a quantity not yet attended. Product and company narrow the list when given.
		/// </summary>
		public static System.Collections.Generic.List<CompraPedidoItem> ListarAtendimentoPendente(Pessoa fornecedor, Produto produto, Empresa empresa, Conexao conexao)
		{
			// The order status is filtered by the Dal query; the pending-quantity filter runs in
			// memory on the returned list.
			return new CompraPedidoItemDal(conexao).Listar(empresa: empresa, produto: produto, fornecedor: fornecedor, statusPedido: CompraPedidoStatus.Pendente)
				.Where(i => i.QuantidadePendenteAtendimento > 0).ToList();
		}

		/// <summary>
		/// Non-throwing wrapper: any exception from the throwing overload, database lookup
		/// included, becomes false with its message in resposta; resposta is left as it was on
		/// success.
		/// </summary>
		public static bool Validar(this CompraPedidoItem item, Conexao conexao, ref string resposta)
		{
			try
			{
				Validar(item, conexao);
				return true;
			}
			catch (Exception ex)
			{
				resposta = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Collects every failed check as its own line so the caller sees all problems at once,
		/// then throws a single ArgumentException carrying them; returns normally when nothing was
		/// collected.
		/// </summary>
		public static void Validar(this CompraPedidoItem item, Conexao conexao)
		{
			var resposta = new StringBuilder();

			if (item.Produto == null || item.Produto.Id == 0)
				resposta.AppendLine("O produto não foi preenchido");

			if (item.Quantidade <= 0M)
				resposta.AppendLine("A quantidde deve ser maior que zero");

			// A reduced line must still cover what was already received; the comparison uses
			// QuantidadeConvertida, the same value AlterarQuantidadeAtendida checks received
			// amounts against.
			if (item.QuantidadeConvertida < item.QuantidadeAtendido)
				resposta.AppendLine("A quantidde não pode ser menor que a quantidade atendida");

			if (item.ConversaoUnidade <= 0M)
				resposta.AppendLine("A conversão da unidade de medida deve ser maior que zero");

			if (item.ValorUnitario < 0M)
				resposta.AppendLine("O valor unitário deve ser igual ou maior que zero");

			if (item.ValorUnitario2 < 0M)
				resposta.AppendLine("O valor unitário 2 deve ser igual ou maior que zero");

			// Each price part may be zero on its own, but TotalUnitario must be positive.
			if (item.TotalUnitario <= 0M)
				resposta.AppendLine("O total unitário deve ser maior que zero");

			if (item.Desconto < 0M)
				resposta.AppendLine("O desconto deve ser igual ou maior que zero");

			if (item.Frete < 0M)
				resposta.AppendLine("O frete deve ser igual ou maior que zero");

			if (item.Adicionais < 0M)
				resposta.AppendLine("O valor adicional deve ser igual ou maior que zero");

			if (item.IcmsSt < 0M)
				resposta.AppendLine("O valor do Icms ST deve ser igual ou maior que zero");

			if (item.Ipi < 0M)
				resposta.AppendLine("O valor do IPI deve ser igual ou maior que zero");

			// A line may feed a sale line or an occurrence but not both, since Salvar moves the
			// bought counter of whichever one is linked.
			if (item.VendaItem?.Id > 0L)
				if(item.Ocorrencia?.Id > 0L)
					resposta.AppendLine("O item não pode estar ligado à um venda-item e uma ocorrência ao mesmo tempo");

			// The supplier lookup runs only when the basic checks passed, so Produto is known to
			// be set before it is used in the query.
			if(resposta.Length == 0)
			{
				// Picks the supplier entry for the line's own unit of measure; with no entry for
				// that unit the multiple check below is skipped.
				var produtoFornecedor = new ProdutoFornecedorDal(conexao)
					.Listar(item.Produto, item.Pedido.Fornecedor)
					.Find(r => r.UnidadeMedida.Id == item.UnidadeMedida.Id);

				// Example: MultiploCompra 12 and Quantidade 30 leaves remainder 6, so the line is
				// rejected, while 36 passes. The check uses Quantidade in the line's unit, not the
				// converted quantity.
				if(produtoFornecedor != null)
					if (item.Quantidade % produtoFornecedor.MultiploCompra != 0)
						resposta.AppendLine($"A quantidade deve ser multipla de {produtoFornecedor.MultiploCompra:N4}");
			}

			// Trim drops the trailing newline AppendLine leaves after the last message.
			var respostaStr = resposta.ToString().Trim();

			if (!Funcoes.IsNull(respostaStr))
				throw new ArgumentException(respostaStr);
		}

		/// <summary>
		/// Needs an open transaction because it writes the line, the linked counters, notifications
		/// and the order status together; on failure it logs and rethrows with the product
		/// prefixed, and does not roll back itself.
		/// </summary>
		public static void Salvar(CompraPedidoItem item, Conexao conexao, bool verificaStatusPedido = true)
		{
			if(conexao == null || !conexao.InTransaction)
				throw new ArgumentException("A conexão deve estar aberta e transacionando");

			try
			{
				var resposta = string.Empty;

				if (!Validar(item, conexao, ref resposta))
					throw new ArgumentException(resposta);

				#region CHECAR O QUE FOI MODIFICADO E ALTERAR A ENCOMENDA
				CompraPedidoItem comprapedidoitemSalvo = null;
				// Ends as the change in converted quantity against the stored row: stored 10, now
				// 15 gives 5; a new line (Id 0) has no stored row, so the change is the full
				// quantity.
				var qtdeitemtotalcomprado = item.QuantidadeConvertida;

				if (item.Id > 0)
					comprapedidoitemSalvo = new CompraPedidoItemDal(conexao).Carregar(item.Id);

				qtdeitemtotalcomprado -= comprapedidoitemSalvo?.QuantidadeConvertida ?? 0;
				#endregion

				// Saved only after the stored copy was read, since the old link and old quantity
				// drive the counter updates below.
				new CompraPedidoItemDal(conexao).Salvar(item);

				if (item.VendaItem?.Id > 0L)
				{
					item.VendaItem = new VendaItemDal(conexao).Carregar(item.VendaItem.Id);
					// Same sale line as before: only the change is added (counter 40, stored 10,
					// now 15 gives 45). A newly linked sale line gets the full converted quantity.
					var novaquantidade = item.VendaItem.QuantidadeEncomendaComprado + (comprapedidoitemSalvo?.VendaItem?.Id == item.VendaItem.Id ? qtdeitemtotalcomprado : item.QuantidadeConvertida);

					VendaItemBll.AlterarQuantidadeComprado(item.VendaItem.Id, novaquantidade, conexao);
				}
				// The link was moved or removed: the old sale line gives back the whole stored
				// quantity and the unlink is recorded as a notification with the order and line
				// ids.
				if (comprapedidoitemSalvo?.VendaItem?.Id > 0L && comprapedidoitemSalvo.VendaItem.Id != item.VendaItem?.Id)
				{
					comprapedidoitemSalvo.VendaItem = new VendaItemDal(conexao).Carregar(comprapedidoitemSalvo.VendaItem.Id);
					var vendacomprado = comprapedidoitemSalvo.VendaItem.QuantidadeEncomendaComprado - comprapedidoitemSalvo.QuantidadeConvertida;

					VendaItemBll.AlterarQuantidadeComprado(comprapedidoitemSalvo.VendaItem.Id, vendacomprado, conexao);

					//registra o log de operação
					var noti = new Notificacao()
					{
						Empresa = Sessao.Current.Acesso.Empresa,
						Usuario = Sessao.Current.Acesso.Usuario,
						Tipo = NotificacaoTipo.Notificacao,
						Permissao = 1007,
						Id1 = comprapedidoitemSalvo.Pedido.Id,
						Id2 = comprapedidoitemSalvo.Id,

						Titulo = "Deslinkar Compra-Item de Venda-Item",
						Descricao = $"Removeu MANUALMENTE a ligação entre o item #{comprapedidoitemSalvo.Id} do pedido de compra #{comprapedidoitemSalvo.Pedido.Id} e o item de venda #{comprapedidoitemSalvo.VendaItem.Id}"
					};

					new NotificacaoDal(conexao).Salvar(noti);
				}

				if (item.Ocorrencia?.Id > 0L)
				{
					item.Ocorrencia = new OcorrenciaDal(conexao).Carregar(item.Ocorrencia.Id);
					// Same rule as for the sale line: the change when the occurrence is unchanged,
					// the full converted quantity when newly linked.
					item.Ocorrencia.QuantidadeComprado += comprapedidoitemSalvo?.Ocorrencia?.Id == item.Ocorrencia.Id ? qtdeitemtotalcomprado : item.QuantidadeConvertida;

					OcorrenciaBll.AlterarQuantidadeComprado(item.Ocorrencia, conexao);
				}
				// Reverses the old occurrence's counter by the stored quantity and logs the
				// unlink, as done for the sale line above.
				if (comprapedidoitemSalvo?.Ocorrencia?.Id > 0L && comprapedidoitemSalvo.Ocorrencia.Id != item.Ocorrencia?.Id)
				{
					comprapedidoitemSalvo.Ocorrencia = new OcorrenciaDal(conexao).Carregar(comprapedidoitemSalvo.Ocorrencia.Id);
					comprapedidoitemSalvo.Ocorrencia.QuantidadeComprado -= comprapedidoitemSalvo.QuantidadeConvertida;

					OcorrenciaBll.AlterarQuantidadeComprado(comprapedidoitemSalvo.Ocorrencia, conexao);

					//registra o log de operação
					var noti = new Notificacao()
					{
						Empresa = Sessao.Current.Acesso.Empresa,
						Usuario = Sessao.Current.Acesso.Usuario,
						Tipo = NotificacaoTipo.Notificacao,
						Permissao = 1007,
						Id1 = comprapedidoitemSalvo.Pedido.Id,
						Id2 = comprapedidoitemSalvo.Id,

						Titulo = "Deslinkar Compra-Item de Ocorrência",
						Descricao = $"Removeu MANUALMENTE a ligação entre o item #{comprapedidoitemSalvo.Id} do pedido de compra #{comprapedidoitemSalvo.Pedido.Id} e a ocorrência #{comprapedidoitemSalvo.Ocorrencia.Id}"
					};

					new NotificacaoDal(conexao).Salvar(noti);
				}

				// Refreshed after every save, since a changed quantity can complete a line or
				// reopen it.
				new CompraPedidoItemDal(conexao).AlterarIsAtendido(item.Id, item.QuantidadePendenteAtendimento == 0M);

				// Passing false skips the order-level recheck and leaves it to the caller.
				if (verificaStatusPedido)
					CompraPedidoBll.ConfereAtendido(item.Pedido.IdEmpresa, item.Pedido.Id, conexao);
			}
			catch (Exception ex)
			{
				// The rethrown exception keeps only the message, prefixed with product id and
				// name; the full exception goes to the log.
				Funcoes.GravarLog($"[{item.Produto.Id} - {item.Produto.Nome}]");
				Funcoes.GravarLog(ex);

				throw new Exception($"[{item.Produto.Id} - {item.Produto.Nome}]{Environment.NewLine}{ex.Message}");
			}
		}

		/// <summary>
		/// An unknown id is a no-op. The product is loaded before the try so its id and name are
		/// there for the error message.
		/// </summary>
		public static void Excluir(long id, Conexao conexao, bool verificaStatusPedido = true)
		{
			if (conexao == null || !conexao.InTransaction)
				throw new ArgumentException("A conexão deve estar aberta e transacionando");

			var item = new CompraPedidoItemDal(conexao).Carregar(id);

			if (item == null)
				return;

			var produto = new ProdutoDal(conexao).Carregar(item.Produto.Id);

			try
			{
				// A new quantity of 0 means any received amount blocks the deletion; the linked
				// counters give back the whole stored quantity before the row is removed.
				LimparEncomendaComprada(id, 0M, conexao);

				new CompraPedidoItemDal(conexao).Excluir(id);

				if (verificaStatusPedido)
				{
					CompraPedidoBll.ConfereAtendido(item.Pedido.IdEmpresa, item.Pedido.Id, conexao);
				}
			}
			catch (Exception ex)
			{
				Funcoes.GravarLog($"[{produto.Id} - {produto.Nome}]");
				Funcoes.GravarLog(ex);

				throw new Exception($"[{produto.Id} - {produto.Nome}]{Environment.NewLine}{ex.Message}");
			}
		}

		/// <summary>
		/// Takes the stored line's converted quantity back from its linked sale line and occurrence
		/// counters without touching the line itself; novaquantidade is only the limit the received
		/// amount may not exceed.
		/// </summary>
		public static void LimparEncomendaComprada(long id, decimal novaquantidade, Conexao conexao)
		{
			if (conexao == null || !conexao.InTransaction)
				throw new ArgumentException("A conexão deve estar aberta e transacionando");

			var itemantigo = new CompraPedidoItemDal(conexao).Carregar(id);

			if (itemantigo == null)
				return;

			// Example: received 5 with novaquantidade 0 throws; a line with nothing received
			// passes.
			if (itemantigo.QuantidadeAtendido > novaquantidade)
				throw new ArgumentException("Não é possível desfazer a encomenda de um item com atendimento");

			if (itemantigo.VendaItem?.Id > 0L)
			{
				itemantigo.VendaItem = new VendaItemDal(conexao).Carregar(itemantigo.VendaItem.Id);
				var qtdeencomenda = itemantigo.VendaItem.QuantidadeEncomendaComprado - itemantigo.QuantidadeConvertida;

				VendaItemBll.AlterarQuantidadeComprado(itemantigo.VendaItem.Id, qtdeencomenda, conexao);
			}

			if (itemantigo.Ocorrencia?.Id > 0L)
			{
				itemantigo.Ocorrencia = new OcorrenciaDal(conexao).Carregar(itemantigo.Ocorrencia.Id);
				itemantigo.Ocorrencia.QuantidadeComprado -= itemantigo.QuantidadeConvertida;

				OcorrenciaBll.AlterarQuantidadeComprado(itemantigo.Ocorrencia, conexao);
			}
		}

		/// <summary>
		/// Writes only the received quantity and flag taken from the given item; its other fields
		/// are not saved.
		/// </summary>
		public static void AlterarQuantidadeAtendida(CompraPedidoItem item, Conexao conexao, bool verificaStatusPedido = true)
		{
			if (conexao == null || !conexao.InTransaction)
				throw new ArgumentException("A conexão deve estar aberta e transacionando");

			// Received quantity must stay within 0..QuantidadeConvertida. The line is flagged
			// received only at exactly QuantidadeConvertida.
			if (item.QuantidadeAtendido < 0)
				throw new ArgumentException("A quantidade atendida deve ser maior ou igual a zero");

			if (item.QuantidadeAtendido > item.QuantidadeConvertida)
				throw new ArgumentException("A quantidade atendida não pode ser superior à quantidade da compra");

			new CompraPedidoItemDal(conexao).AlterarQuantidadeAtendida(item.Id, item.QuantidadeAtendido);
			// The flag is set only at exact equality, so partial receipt leaves the line open.
			new CompraPedidoItemDal(conexao).AlterarIsAtendido(item.Id, item.QuantidadeAtendido == item.QuantidadeConvertida);

			if (verificaStatusPedido)
				CompraPedidoBll.ConfereAtendido(item.Pedido.IdEmpresa, item.Pedido.Id, conexao);
		}

		/// <summary>
		/// Prices from the product's cost breakdown, resetting the unit to the product's own unit
		/// with conversion 1 and clearing discount and extras. Unit values are per unit; freight,
		/// ICMS ST and IPI are totals: quantity 10, per-unit freight 1.234 gives 12.34.
		/// </summary>
		public static void Calcular(CompraPedidoItem item, Conexao conexao)
		{
			if (item.Pedido.Fornecedor == null || item.Pedido.Fornecedor.Id == 0L)
				throw new ArgumentException("Não é possível calcular um item se o pedido não tem fornecedor");

			var produto = new ProdutoDal(conexao).Carregar(item.Produto.Id);

			decimal custo, icmsips, impostos, icms, ipi, icmsst, frete;

			ProdutoBll.CalcularCusto(produto, out custo, out icmsips, out impostos, out icms, out ipi, out icmsst, out frete);

			item.UnidadeMedida = produto.UnidadeMedida;
			item.ConversaoUnidade = 1M;
			// ValorUnitario2 takes the gap between icmsips and icms, so the two unit values add
			// back to icmsips before rounding.
			item.ValorUnitario = Funcoes.Arredondar(icms, 2);
			item.ValorUnitario2 = Funcoes.Arredondar(icmsips - icms, 2);
			item.Desconto = 0;
			item.Adicionais = 0;
			item.Frete = Funcoes.Arredondar(item.Quantidade * item.ConversaoUnidade * frete, 2);
			item.IcmsSt = Funcoes.Arredondar(item.Quantidade * item.ConversaoUnidade * icmsst, 2);
			item.Ipi = Funcoes.Arredondar(item.Quantidade * item.ConversaoUnidade * ipi, 2);
		}

		/// <summary>
		/// Takes unit and conversion from the supplier entry for the line's current unit, else the
		/// supplier's first entry, else the product's unit with 1; all of icmsips goes to
		/// ValorUnitario.
		/// </summary>
		public static void CalcularQuente(CompraPedidoItem item, Conexao conexao)
		{
			if (item.Pedido.Fornecedor == null || item.Pedido.Fornecedor.Id == 0L)
				throw new ArgumentException("Não é possível calcular um item se o pedido não tem fornecedor");

			var produto = new ProdutoDal(conexao).Carregar(item.Produto.Id);

			decimal custo, icmsips, impostos, icms, ipi, icmsst, frete;

			ProdutoBll.CalcularCusto(produto, out custo, out icmsips, out impostos, out icms, out ipi, out icmsst, out frete);

			//buscando as alíquotas do fornecedor. Caso o fornecedor não tenha alíquotas próprias, pegue os dados do produto
			var produtofornecedors = new ProdutoFornecedorDal(conexao).Listar(produto, item.Pedido.Fornecedor);

			var produtofornecedor = produtofornecedors.Find(r => r.UnidadeMedida.Id == item.UnidadeMedida?.Id) ?? produtofornecedors.FirstOrDefault();

			item.UnidadeMedida = produtofornecedor?.UnidadeMedida ?? produto.UnidadeMedida;
			item.ConversaoUnidade = produtofornecedor?.ConversaoUnidade ?? 1;
			item.ValorUnitario = Funcoes.Arredondar(icmsips, 2);
			item.ValorUnitario2 = 0;
			item.Desconto = 0;
			item.Adicionais = 0;
			item.Frete = Funcoes.Arredondar(item.Quantidade * item.ConversaoUnidade * frete, 2);

			// Below 100, IPI and ICMS ST are divided by the remaining share:
			// CustoPorcentagemCompra 40 gives 0.6, so a per-unit IPI of 3 becomes 5 before the
			// quantity multiplies it. The guard also keeps the divisor from reaching zero at 100.
			if (produto.CustoPorcentagemCompra < 100)
			{
				var porcentagem = (100 - produto.CustoPorcentagemCompra) / 100;

				ipi /= porcentagem;
				icmsst /= porcentagem;
			}

			item.IcmsSt = Funcoes.Arredondar(item.Quantidade * item.ConversaoUnidade * icmsst, 2);
			item.Ipi = Funcoes.Arredondar(item.Quantidade * item.ConversaoUnidade * ipi, 2);
		}

		/// <summary>
		/// Picks the unit as CalcularQuente does, but all of icmsips goes to ValorUnitario2, ICMS
		/// ST and IPI are zeroed, and only freight is carried.
		/// </summary>
		public static void CalcularFrio(CompraPedidoItem item, Conexao conexao)
		{
			if (item.Pedido.Fornecedor == null || item.Pedido.Fornecedor.Id == 0L)
				throw new ArgumentException("Não é possível calcular um item se o pedido não tem fornecedor");

			var produto = new ProdutoDal(conexao).Carregar(item.Produto.Id);

			decimal custo, icmsips, impostos, icms, ipi, icmsst, frete;

			ProdutoBll.CalcularCusto(produto, out custo, out icmsips, out impostos, out icms, out ipi, out icmsst, out frete);

			//buscando as alíquotas do fornecedor. Caso o fornecedor não tenha alíquotas próprias, pegue os dados do produto
			var produtofornecedors = new ProdutoFornecedorDal(conexao).Listar(produto, item.Pedido.Fornecedor);

			var produtofornecedor = produtofornecedors.Find(r => r.UnidadeMedida.Id == item.UnidadeMedida?.Id) ?? produtofornecedors.FirstOrDefault();

			item.UnidadeMedida = produtofornecedor?.UnidadeMedida ?? produto.UnidadeMedida;
			item.ConversaoUnidade = produtofornecedor?.ConversaoUnidade ?? 1;
			item.ValorUnitario = 0;
			item.ValorUnitario2 = Funcoes.Arredondar(icmsips, 2);
			item.Desconto = 0;
			item.Adicionais = 0;
			item.Frete = Funcoes.Arredondar(item.Quantidade * item.ConversaoUnidade * frete, 2);
			item.IcmsSt = 0;
			item.Ipi = 0;
		}

		public static CompraPedidoItem Novo(CompraPedido pedido, long idvendaitem, Conexao conexao)
		{
			// Sale line and its sale are both loaded with grade detail before building the
			// purchase line.
			var vendaitem = new VendaItemDal(conexao).Carregar(idvendaitem, CargaBusca.Grade);

			vendaitem.Venda = new VendaDal(conexao).Carregar(vendaitem.Venda.IdEmpresa, vendaitem.Venda.Id, CargaBusca.Grade);

			return Novo(pedido, vendaitem, conexao);
		}

		public static CompraPedidoItem Novo(CompraPedido pedido, VendaItem vendaitem, Conexao conexao)
		{
			if (pedido.Fornecedor == null || pedido.Fornecedor.Id == 0L)
				throw new ArgumentException("Não é possível adicionar um item se o pedido não tem fornecedor");

			// The sale line's balance still to buy becomes the quantity; only exactly zero is
			// rejected.
			var quantidadependente = vendaitem.SaldoEncomendaComprar;

			if (quantidadependente == 0)
				throw new ArgumentException($"O item #{vendaitem.Id}, produto \"{vendaitem.Produto.Nome}\", não está pendênte para compra");

			var comprapedidoitem = new CompraPedidoItem()
			{
				Pedido = pedido,
				Produto = vendaitem.Produto,
				VendaItem = vendaitem,
				Quantidade = quantidadependente,
				UnidadeMedida = vendaitem.UnidadeMedida,
				ConversaoUnidade = 1
			};

			// Calcular overwrites UnidadeMedida and ConversaoUnidade with the product's own unit
			// and 1.
			Calcular(comprapedidoitem, conexao);

			return comprapedidoitem;
		}

		public static CompraPedidoItem Novo(CompraPedido pedido, Ocorrencia ocorrecia, Conexao conexao)
		{
			if (pedido.Fornecedor == null || pedido.Fornecedor.Id == 0L)
				throw new ArgumentException("Não é possível adicionar um item se o pedido não tem fornecedor");

			if (!ocorrecia.IsPendenteCompra)
				throw new ArgumentException($"Ocorrência #{ocorrecia.Id}, produto \"{ocorrecia.Produto.Nome}\", não está pendênte para compra");

			// The pending amount is in product units, the unit Calcular prices the line in.
			var quantidadependente = ocorrecia.Quantidade - ocorrecia.QuantidadeComprado;

			// Only the supplier's first entry is taken, whatever its unit.
			var produtofornecedor = new ProdutoFornecedorDal(conexao).Listar(ocorrecia.Produto, pedido.Fornecedor).FirstOrDefault();

			var comprapedidoitem = new CompraPedidoItem()
			{
				Pedido = pedido,
				Produto = ocorrecia.Produto,
				Ocorrencia = ocorrecia,
				Quantidade = quantidadependente,
				UnidadeMedida = produtofornecedor?.UnidadeMedida ?? ocorrecia.Produto.UnidadeMedida,
				ConversaoUnidade = produtofornecedor?.ConversaoUnidade ?? 1
			};

			Calcular(comprapedidoitem, conexao);

			return comprapedidoitem;
		}
	}
}
