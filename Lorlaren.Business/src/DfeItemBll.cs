/*
 * Business rules for the items of a fiscal document (DFe): building a new product from an incoming
 * item, validating an item and its links to purchase orders, recalculating an item's taxes after
 * one field changes, and saving or deleting an item together with its child tax and detail
 * records. Validar, ValidarRelacionamento and ValidarAtendimento each come in two forms: a void
 * form that gathers every failure message in a StringBuilder and throws them as one
 * ArgumentException, and a bool form that logs that exception and returns its message through a
 * ref string. CalcularImpostosItem changes the item in place, running a fixed sequence of blocks
 * in which later results read values set by earlier ones. Salvar and Excluir need a connection
 * that is already in a transaction, and they hand each child record to its own Dal or Bll class.
 */
using Newtonsoft.Json;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lorlaren.Business
{
	/// <summary>
	/// Stateless helpers. Every method works only on the DfeItem and connection it is given, plus
	/// configuration and session data read through Configuracao.Current and Sessao.Current.
	/// </summary>
	public static class DfeItemBll
	{
		/// <summary>
		/// Builds an unsaved Produto from an item read from a document, so a product can be
		/// registered from incoming data. It opens its own short-lived connection just to list
		/// every unit of measure, and matches the item's unit by Sigla, ignoring case. If no unit
		/// matches, it uses an empty UnidadeMedida. The issuer of the DFe is added as the product's
		/// supplier, and the cost fields are filled in before CalcularCusto runs, so the cost is
		/// computed from these values.
		/// </summary>
		public static Produto DfeItemToNovoProduto(DfeItem item)
		{
			List<UnidadeMedida> listaUnidadeMedida;
			using (Conexao con = new Conexao())
			{
				// Listar is called with an empty filter and the connection is closed as soon as
				// the list is loaded. The matching below is done in memory.
				listaUnidadeMedida = new UnidadeMedidaDal(con).Listar(string.Empty);
			}
			// IdEmpresa is filled with the session company only when the configuration keeps
			// registrations separate per company. Otherwise it stays null. "SEM GTIN" (any case)
			// becomes an empty barcode. Freight and discount are spread per unit, for example
			// 30.00 freight over 10 units gives a CustoFrete of 3.00. IPI and ICMS ST rates
			// default to 0 when those tax groups are null.
			Produto produto = new Produto
			{
				IdEmpresa = Configuracao.Current.PadraoCadastroSeparadoEmpresa ? Sessao.Current.Acesso.Empresa.Id : (int?)null,
				Nome = item.ProdutoDescricao,
				Observacao = item.ProdutoAdicionais,
				Barras = string.Equals(item.CEan, "SEM GTIN", StringComparison.CurrentCultureIgnoreCase) ? string.Empty : item.CEan,
				Ncm = item.Ncm,
				Cest = item.Cest,
				UnidadeMedida = listaUnidadeMedida.Find(u => string.Equals(u.Sigla, item.UnidadeMedida, StringComparison.CurrentCultureIgnoreCase)) ?? new UnidadeMedida(),
				OrigemMercadoria = item.Icms.OrigemMercadoria,
				Referencia = item.ProdutoCodigo,
				CustoPrecoCompra = item.ValorUnitario,
				CustoTipoFrete = TipoFreteProduto.Valor,
				CustoFrete = Funcoes.Arredondar(item.FreteValor / item.Quantidade, 2),
				CustoDesconto01 = Funcoes.Arredondar(item.DescontoValor / item.Quantidade, 2),
				CustoPorcentagemCompra = 100,
				CustoIpiAliquota = Funcoes.Arredondar(item.Ipi?.Aliquota ?? 0, 2),
				CustoIcmsStAliquota = Funcoes.Arredondar(item.Icms?.IcmsStAliquota ?? 0, 2),
				TipoProduto = TipoProduto.Produto,
				BeneficioFiscal = item.CodigoBeneficio ?? string.Empty,
			};
			// The supplier link uses the item's own product code and the unit resolved above, so
			// the supplier's code can be matched again on later documents.
			produto.Fornecedores.Add(new ProdutoFornecedor { Fornecedor = item.Dfe.Emitente, CodigoFornecedor = item.ProdutoCodigo, UnidadeMedida = produto.UnidadeMedida });
			// Must run after all the Custo* fields are set, because the cost is derived from them.
			ProdutoBll.CalcularCusto(produto);
			return produto;
		}
		/// <summary>
		/// Wrapper for callers that want a flag instead of an exception. Any exception from the
		/// void Validar, including database errors while loading, is logged and its message is
		/// returned in resposta. On success resposta is left unchanged.
		/// </summary>
		public static bool Validar(DfeItem item, Conexao conexao, ref string resposta)
		{
			try
			{
				DfeItemBll.Validar(item, conexao);
				return true;
			}
			catch (Exception ex)
			{
				Funcoes.GravarLog(ex);
				resposta = ex.Message;
				return false;
			}
		}
		/// <summary>
		/// Checks an item before it is saved and collects every problem instead of stopping at the
		/// first one. If the product is missing or has Id 0, only that message is produced and
		/// every other check is skipped. Otherwise item.Produto is replaced by a complete load from
		/// the database, so the caller's item is modified even when validation fails. The
		/// purchase-side checks in the final block apply only to documents not issued by the
		/// company itself.
		/// </summary>
		public static void Validar(DfeItem item, Conexao conexao)
		{
			StringBuilder sb = new StringBuilder();
			if (item.Produto == null || item.Produto.Id == 0)
			{
				sb.AppendLine("O produto não foi preenchido");
			}
			else
			{
				// Reloading the product with CargaBusca.Completa gives later checks its
				// UnidadeMedida and MultiploVenda from stored data rather than from what the
				// caller sent.
				item.Produto = new ProdutoDal(conexao).Carregar(item.Produto.Id, CargaBusca.Completa);
				// Quantity and unit value are enforced only for the Normal and Devolucao purposes.
				// Other purposes may carry zero quantities or values.
				if (new[] { DfeFinalidade.Normal, DfeFinalidade.Devolucao }.Contains(item.Dfe.Finalidade))
				{
					if (item.Quantidade <= 0)
						sb.AppendLine("A quantidade deve ser maior que zero");
					if (item.DadosCompra == null)
					{
						if (item.ValorUnitario <= 0)
							sb.AppendLine("O valor unitário deve ser maior que zero");
					}
					else
					{
						// When purchase data exists, one positive value among ValorUnitario2 and
						// ValorUnitario is enough. For example, ValorUnitario 0 with
						// ValorUnitario2 5.00 passes.
						if (item.DadosCompra.ValorUnitario2 <= 0 && item.ValorUnitario <= 0)
							sb.AppendLine("O valor unitário deve ser maior que zero");
					}
				}
				if (item.Dfe.EmissaoPropria)
				{
					// On documents the company issues itself, the direction of the CFOP must match
					// the document type.
					if (item.Dfe.Tipo != item.CfopTipoProxy)
						sb.AppendLine($"O DFe é do tipo \"{item.Dfe.Tipo}\" e o Cfop do tipo \"{item.CfopTipoProxy}\"");
				}
				// An incoming item priced only through ValorUnitario2 is accepted only on a
				// document whose model is SN.
				if (!item.Dfe.EmissaoPropria && item.Dfe.Modelo != DfeModelo.SN && item.ValorUnitario == 0 && item.DadosCompra.ValorUnitario2 > 0)
				{
					sb.AppendLine("O dfe deve ser do modelo SN para item somente com valor 2");
				}
				if (Funcoes.IsNull(item.Ncm))
				{
					sb.AppendLine("O NCM não foi preenchido");
				}
				if (Funcoes.IsNull(item.UnidadeMedida))
				{
					sb.AppendLine("A unidade de medida não foi preenchida");
				}
				// Own-issued items must use the product's stock unit, compared by exact,
				// case-sensitive Sigla.
				if (item.Dfe.EmissaoPropria && !string.Equals(item.UnidadeMedida, item.Produto.UnidadeMedida.Sigla))
				{
					sb.AppendLine("A unidade de medida deve ser a unidade de medida padrão do produto (estoque)");
				}
				if (item.Rastro != null && item.Rastro.Any())
				{
					foreach(DfeItemRastro rastro in item.Rastro)
					{
						// The back-reference is set before validation so the trace validator can
						// reach the parent item.
						rastro.DfeItem = item;
						string rastroResposta = string.Empty;
						if (!DfeItemRastroBll.Validar(rastro, ref rastroResposta))
						{
							sb.AppendLine(rastroResposta);
						}
					}
				}
				// When the CFOP marks an import, at least one import document is required and each
				// one is validated in turn. Export below follows the same rule.
				if (item.CfopImportacaoProxy)
				{
					if (!item.DadosImportacao.Any())
					{
						sb.AppendLine("O CFOP indica importação e nenhum documento de importação foi relacionado ao item");
					}
					else
					{
						foreach(DfeItemImportacao importacao in item.DadosImportacao)
						{
							string importacaoResp = string.Empty;
							if (!DfeItemImportacaoBll.Validar(importacao, ref importacaoResp))
							{
								sb.AppendLine(importacaoResp);
							}
						}
					}
				}
				if (item.CfopExportacaoProxy)
				{
					if (!item.DadosExportacao.Any())
					{
						sb.AppendLine("O CFOP indica exportação e nenhum documento de exportação foi relacionado ao item");
					}
					else
					{
						foreach (DfeItemExportacao exportacao in item.DadosExportacao)
						{
							string exportacaoResp = string.Empty;
							if (!DfeItemExportacaoBll.Validar(exportacao, ref exportacaoResp))
							{
								sb.AppendLine(exportacaoResp);
							}
						}
					}
				}
				// Only the Armamento and Medicamento types have extra required data here. Any
				// other ProdutoEspecifico value adds no message.
				switch (item.ProdutoEspecifico)
				{
					case DfeProdutoEspecifico.Armamento:
						if (item.DadosArmamento == null || !item.DadosArmamento.Any())
						{
							sb.AppendLine("O tipo de produto está como armamento e nenhuma especificação de armamento foi adicionada ao item");
						}
						else
						{
							foreach (DfeItemArmamento armamento in item.DadosArmamento)
							{
								string respostaArmamento = string.Empty;
								if (!DfeItemArmamentoBll.Validar(armamento, ref respostaArmamento))
								{
									sb.AppendLine(respostaArmamento);
								}
							}
						}
						break;
					case DfeProdutoEspecifico.Medicamento:
						if (item.DadosMedicamento == null || !item.DadosMedicamento.Any())
						{
							sb.AppendLine("O tipo de produto está como medicamento e nenhuma especificação de medicamento foi adicionada ao item");
						}
						else
						{
							foreach (DfeItemMedicamento medicamento in item.DadosMedicamento)
							{
								string respostaMedicamento = string.Empty;
								if (!DfeItemMedicamentoBll.Validar(medicamento, ref respostaMedicamento))
								{
									sb.AppendLine(respostaMedicamento);
								}
							}
						}
						break;
				}
				// Purchase-side rules for documents received from others. The converted quantity
				// must be in the product's stock unit and be a whole multiple of MultiploVenda.
				// For example, 12 with multiple 6 passes, while 10 leaves a remainder of 4 and
				// fails. Both values are rounded to 4 places before the remainder is taken.
				if (!item.Dfe.EmissaoPropria)
				{
					if (item.Produto.UnidadeMedida.Id != item.DadosCompra.UnidadeMedida.Id)
					{
						sb.AppendLine("A unidade de medida destino (unidade de medida convertida para Dados da Compra) deve ser a mesma do produto selecionado (" + item.Produto.UnidadeMedida.Sigla + ")");
					}
					if (Math.Round(item.DadosCompra.QuantidadeConvertida, 4) % Math.Round(item.Produto.MultiploVenda, 4) != 0)
					{
						sb.AppendLine($"O multiplo do produto deve ser de {item.Produto.MultiploVenda:N4}. A quantidade atual é de {item.DadosCompra.QuantidadeConvertida:N4}");
					}
					string relacionamentoResposta = string.Empty;
					if (!DfeItemBll.ValidarRelacionamento(item, ref relacionamentoResposta))
					{
						sb.AppendLine(relacionamentoResposta);
					}
					// The total of all order fulfilments may not exceed the converted quantity.
					// For example, fulfilments of 8 and 5 against 12 converted units fail.
					if (item.DadosAtendimentos.Sum(at => at.QuantidadeAtendimento) > item.DadosCompra.QuantidadeConvertida)
					{
						sb.AppendLine("Os atendimentos superam a quantidade convertida");
					}
					foreach (DfeItemCompraAtendimento atendimento in item.DadosAtendimentos)
					{
						// Each fulfilment gets its back-reference, and its order item is reloaded
						// in full when it has an Id. This way ValidarAtendimento compares against
						// the stored product, order status and pending quantity.
						atendimento.DfeItem = item;
						if (atendimento.PedidoCompraItem.Id != 0)
						{
							atendimento.PedidoCompraItem = new CompraPedidoItemDal(conexao).Carregar(atendimento.PedidoCompraItem.Id, CargaBusca.Completa);
						}
						relacionamentoResposta = string.Empty;
						if (!DfeItemBll.ValidarAtendimento(atendimento, conexao, ref relacionamentoResposta))
						{
							sb.AppendLine(relacionamentoResposta);
						}
					}
				}
			}
			// Every message was added with AppendLine, so the thrown text lists one problem per
			// line, with the final line break trimmed off.
			if (Funcoes.IsNotNull(sb.ToString().Trim()))
				throw new ArgumentException(sb.ToString().Trim());
		}
		/// <summary>
		/// Tax-code checks that apply only to own-issued documents whose model is not SN. Unlike
		/// Validar, it throws on the first failure. The order is CFOP, then ICMS, PIS and COFINS
		/// CST, then IPI. Each tax group gets its DfeItem back-reference before its CST is checked,
		/// and IPI is checked only when the group exists and has a CST filled in.
		/// </summary>
		public static void ValidarRegrasNegocio(DfeItem item, Conexao conexao, ref string resposta)
		{
			if (item.Dfe.Modelo != DfeModelo.SN && item.Dfe.EmissaoPropria)
			{
				if (!CodigoSituacaoTributariaBll.IsCfopCorreto(item))
				{
					throw new ArgumentException("O CFOP informado está incorreto ou não é compatível com a opereção da DFe (entrada/saída)");
				}
				item.Icms.DfeItem = item;
				if (!CodigoSituacaoTributariaBll.IsCstCorreto(item.Icms))
				{
					throw new ArgumentException("O CST do Icms informado está incorreto ou não é compatível com o regime tributário do emitente do DFe");
				}
				item.Pis.DfeItem = item;
				if (!CodigoSituacaoTributariaBll.IsCstCorreto(item.Pis))
				{
					throw new ArgumentException("O CST do PIS informado está incorreto ou não é compatível com o regime tributário do emitente do DFe");
				}
				item.Cofins.DfeItem = item;
				if (!CodigoSituacaoTributariaBll.IsCstCorreto(item.Cofins))
				{
					throw new ArgumentException("O CST do COFINS informado está incorreto ou não é compatível com o regime tributário do emitente do DFe");
				}
				if (item.Ipi != null)
				{
					item.Ipi.DfeItem = item;
					if (Funcoes.IsNotNull(item.Ipi.Cst) && !CodigoSituacaoTributariaBll.IsCstCorreto(item.Ipi))
					{
						throw new ArgumentException("O CST do IPI informado está incorreto ou não é compatível com o regime tributário do emitente do DFe");
					}
				}
			}
		}
		/// <summary>
		/// Flag form of the purchase-link check: logs the exception and returns its message in
		/// resposta instead of throwing.
		/// </summary>
		public static bool ValidarRelacionamento(DfeItem item, ref string resposta)
		{
			try
			{
				ValidarRelacionamento(item);
				return true;
			}
			catch (Exception ex)
			{
				Funcoes.GravarLog(ex);
				resposta = ex.Message;
				return false;
			}
		}
		/// <summary>
		/// Checks that an incoming item is linked to a product and has purchase conversion data.
		/// The conversion factor is checked before the unit, so a zero or negative factor hides a
		/// missing unit until it is corrected.
		/// </summary>
		public static void ValidarRelacionamento(DfeItem item)
		{
			StringBuilder sb = new StringBuilder();
			if (item.Produto == null || item.Produto.Id == 0)
			{
				sb.AppendLine("Produto não relacionado");
			}
			else
			{
				if (item.DadosCompra == null)
				{
					sb.AppendLine("Não existe o objeto \"DadosCompra\"");
				}
				else
				{
					if (item.DadosCompra.Conversao <= 0)
					{
						sb.AppendLine("A conversão deve ser maior que zero");
					}
					else if (item.DadosCompra.UnidadeMedida == null || item.DadosCompra.UnidadeMedida.Id == 0)
					{
						sb.AppendLine("Unidade de medida não selecionada");
					}
				}
			}
			if (Funcoes.IsNotNull(sb.ToString().Trim()))
				throw new ArgumentException(sb.ToString().Trim());
		}
		/// <summary>
		/// Flag form of ValidarAtendimento: logs the exception and returns its message in resposta
		/// instead of throwing.
		/// </summary>
		public static bool ValidarAtendimento(DfeItemCompraAtendimento atendimento, Conexao conexao, ref string resposta)
		{
			try
			{
				DfeItemBll.ValidarAtendimento(atendimento, conexao);
				return true;
			}
			catch (Exception ex)
			{
				Funcoes.GravarLog(ex);
				resposta = ex.Message;
				return false;
			}
		}
		/// <summary>
		/// Validates one link between this item and a purchase order item. The stored fulfilment
		/// for the same pair is loaded first, so that editing an existing fulfilment can reuse the
		/// quantity it already took. Needs atendimento.DfeItem.Produto and PedidoCompraItem with
		/// its Pedido and Produto loaded, as Validar prepares them.
		/// </summary>
		public static void ValidarAtendimento(DfeItemCompraAtendimento atendimento, Conexao conexao)
		{
			StringBuilder sb = new StringBuilder();
			DfeItemCompraAtendimento atendimentoExistente = new DfeItemCompraAtendimentoDal(conexao).Carregar(atendimento.DfeItem, atendimento.PedidoCompraItem);
			CompraPedidoItem pedidoItem = atendimento.PedidoCompraItem;
			CompraPedido pedido = pedidoItem.Pedido;
			if (atendimento.DfeItem.Produto.Id != pedidoItem.Produto.Id)
			{
				sb.AppendLine("O produto da entrada e o produto atendido não é o mesmo");
			}
			if (atendimento.QuantidadeAtendimento <= 0)
			{
				sb.AppendLine("A quantidade do atendimento deve ser maior quero zero");
			}
			// With no stored fulfilment, the lifted comparison against null is false, so the
			// Pendente status rule applies only when a stored fulfilment is being raised above its
			// previous quantity.
			if (atendimento.QuantidadeAtendimento > atendimentoExistente?.QuantidadeAtendimento && pedido.Status != CompraPedidoStatus.Pendente)
			{
				sb.AppendLine("O status do pedido de compra deve estar \"Pendênte\" para lançar atendimentos");
			}
			// A fully fulfilled order item still accepts edits to a fulfilment that already
			// exists, but not new ones.
			if (pedidoItem.IsAtendido && atendimentoExistente == null)
			{
				sb.AppendLine("O item do pedido de compra já está atendido");
			}
			// The limit is the pending quantity plus what this same fulfilment already holds. For
			// example, pending 4 with a stored 6 allows up to 10.
			if (atendimento.QuantidadeAtendimento > pedidoItem.QuantidadePendenteAtendimento + (atendimentoExistente?.QuantidadeAtendimento ?? 0))
			{
				sb.AppendLine("A quantidade atendida deve ser IGUAL ou MENOR que a quantidade pendênte");
			}
			// The fulfilled quantity must be an exact multiple of the product's MultiploVenda. For
			// example, 9 with multiple 3 passes and 10 fails.
			if (atendimento.QuantidadeAtendimento % pedidoItem.Produto.MultiploVenda != 0)
			{
				sb.AppendLine($"A quantidade atendida deve respeitar o mulitplo de venda (quantidade mantida em estoque) - {pedidoItem.Produto.MultiploVenda:N4}");
			}
			if (Funcoes.IsNotNull(sb.ToString().Trim()))
				throw new ArgumentException(sb.ToString().Trim());
		}
		/// <summary>
		/// Recalculates the item's tax fields after the field named in _attr changes, and does
		/// nothing when automatic calculation is off or no product is linked. Each list below names
		/// the fields whose change must refresh one output. Each block runs only when _attr is in
		/// its list. Rates are copied from _tabelaFiscal only in blocks that also require it to be
		/// non-null. The blocks run top to bottom, so values derived early, such as IcmsBaseCalculo
		/// and IcmsValor, are read by later ones.
		/// </summary>
		public static void CalcularImpostosItem(DfeItem item, string _attr, TabelaFiscalItem _tabelaFiscal)
		{
			if (!item.AutoCalcularImpostos || item.Produto == null || item.Produto.Id == 0)
				return;
			// These are the base fields that affect almost every amount: product, quantity, unit
			// value, discount, freight, insurance and other expenses. Many lists below are built
			// by adding this list or other lists to a few extra names, so one changed field
			// ripples into every value that depends on it.
			List<string> attProduto = new List<string> { "Produto", "Quantidade", "ValorUnitario", "Desconto", "Frete", "Seguro", "OutrasDespesas" };
			List<string> attPorduto_IcmsCst = new List<string> { "Produto", "IcmsCst" };
			List<string> attIcmsObrigatorio = new List<string> { "IcmsCst", "IcmsModalidade", "IcmsReducao" };
			attIcmsObrigatorio.AddRange(attProduto);
			List<string> attProdutoIcmsCst_IcmsIgnorarCreditoSn = new List<string> { "IcmsBaseCalculo", "IcmsAliquota" };
			attProdutoIcmsCst_IcmsIgnorarCreditoSn.AddRange(attIcmsObrigatorio);
			List<string> attProdutoIcmsCst_IcmsIgnorarCalculoCredito = new List<string> { "IcmsCreditoSNAliquota" };
			attProdutoIcmsCst_IcmsIgnorarCalculoCredito.AddRange(attProduto);
			List<string> attProdutoCfop_IcmsDiferimentoIgnorarCalculo = new List<string>();
			attProdutoCfop_IcmsDiferimentoIgnorarCalculo.AddRange(attProduto);
			attProdutoCfop_IcmsDiferimentoIgnorarCalculo.AddRange(attIcmsObrigatorio);
			attProdutoCfop_IcmsDiferimentoIgnorarCalculo.AddRange(attProdutoIcmsCst_IcmsIgnorarCreditoSn);
			List<string> attIcmsDiferimentoIgnorarCalculo = new List<string> { "IcmsDiferimentoAliquota" };
			attIcmsDiferimentoIgnorarCalculo.AddRange(attProdutoCfop_IcmsDiferimentoIgnorarCalculo);
			List<string> attIcmsDiferimentoCalculo = new List<string>();
			attIcmsDiferimentoCalculo.AddRange(attProdutoIcmsCst_IcmsIgnorarCreditoSn);
			List<string> attIcmsSubstituidoCalcularPor = new List<string>();
			attIcmsSubstituidoCalcularPor.AddRange(attProdutoIcmsCst_IcmsIgnorarCreditoSn);
			List<string> attIcmsRetidoCalcularPor = new List<string>();
			attIcmsRetidoCalcularPor.AddRange(attProdutoIcmsCst_IcmsIgnorarCreditoSn);
			List<string> attIcmsRetidoCalcular = new List<string>();
			attIcmsRetidoCalcular.AddRange(attIcmsObrigatorio);
			List<string> attIcmsRetidoIgnorarCalculo = new List<string> { "IcmsRetidoBase" };
			attIcmsRetidoIgnorarCalculo.AddRange(attIcmsRetidoCalcular);
			List<string> attProduto_IcmsModalidadeSt = new List<string> { "Produto" };
			List<string> attIcmsModalidadeStCalcular = new List<string> { "IcmsStModalidade" };
			attIcmsModalidadeStCalcular.AddRange(attProduto_IcmsModalidadeSt);
			List<string> attIcmsModalidadeStIgnorarCalcular = new List<string> { "IcmsStModalidade" };
			attIcmsModalidadeStIgnorarCalcular.AddRange(attProduto_IcmsModalidadeSt);
			List<string> attIcmsStIgnorarCalcular = new List<string> { "IcmsStIva", "IcmsStReducao" };
			attIcmsStIgnorarCalcular.AddRange(attIcmsObrigatorio);
			attIcmsStIgnorarCalcular.AddRange(attIcmsModalidadeStIgnorarCalcular);
			attIcmsStIgnorarCalcular.AddRange(attIcmsModalidadeStCalcular);
			List<string> attProdutoIcmsCst_IcmsStAliquota = new List<string> { "Produto", "IcmsCst" };
			List<string> attIcmsStValor = new List<string> { "IcmsStAliquota" };
			attIcmsStValor.AddRange(attIcmsStIgnorarCalcular);
			List<string> attIcmsInterestadualPartilhaCalcularPor = new List<string> { "Produto", "Cfop" };
			List<string> attIcmsInterestadualPartilha = new List<string> { "IcmsInterestadualPartilha", "IcmsInterestadualAliquotaInterestadual", "IcmsInterestadualAliquotaInterna" };
			attIcmsInterestadualPartilha.AddRange(attIcmsObrigatorio);
			attIcmsInterestadualPartilha.AddRange(attIcmsInterestadualPartilhaCalcularPor);
			List<string> attIcmsInterestadualUfDestinoBaseCalculo = new List<string> { "IcmsInterestadualPartilha" };
			attIcmsInterestadualUfDestinoBaseCalculo.AddRange(attIcmsInterestadualPartilha);
			List<string> attIcmsInterestadualUfDestinoValor = new List<string>();
			attIcmsInterestadualUfDestinoValor.AddRange(attIcmsInterestadualUfDestinoBaseCalculo);
			attIcmsInterestadualUfDestinoValor.AddRange(attIcmsInterestadualPartilhaCalcularPor);
			List<string> attIcmsInterestadualFcpAliquota = new List<string> { "Produto", "Cfop" };
			attIcmsInterestadualFcpAliquota.AddRange(attProduto);
			List<string> attIcmsInterestadual_FcpBaseCalculo = new List<string> { "Produto", "Cfop" };
			List<string> attIcmsInterestadual_FcpValor = new List<string> { "IcmsInterestadualFcpAliquota" };
			attIcmsInterestadual_FcpValor.AddRange(attIcmsInterestadualFcpAliquota);
			attIcmsInterestadual_FcpValor.AddRange(attIcmsInterestadual_FcpBaseCalculo);
			List<string> attIpiCalcular = new List<string> { "IpiCst" };
			attIpiCalcular.AddRange(attProduto);
			List<string> attIpiCalcularPor = new List<string> { "Produto", "IpiCst" };
			List<string> attIpiBaseCalculo = new List<string>();
			attIpiBaseCalculo.AddRange(attIpiCalcularPor);
			List<string> attIpiQuantidadeValorTributavel = new List<string>();
			attIpiQuantidadeValorTributavel.AddRange(attIpiCalcularPor);
			List<string> attIpiValor = new List<string> { "IpiQuantidadeUnidade", "IpiValorUnidade", "IpiAliquota" };
			attIpiValor.AddRange(attIpiCalcular);
			List<string> attPisCstCalcular = new List<string> { "PisCst" };
			attPisCstCalcular.AddRange(attProduto);
			attPisCstCalcular.AddRange(attProdutoIcmsCst_IcmsIgnorarCreditoSn);
			List<string> attPisCstCalcularValor = new List<string> { "Produto", "PisCst" };
			List<string> attPisCalcularQuantidadeAliquotaValor = new List<string> { "PisCst" };
			attPisCalcularQuantidadeAliquotaValor.AddRange(attProduto);
			List<string> attPisSomenteQuantidadeValor = new List<string>();
			attPisSomenteQuantidadeValor.AddRange(attPisCalcularQuantidadeAliquotaValor);
			List<string> attPisValor = new List<string> { "PisQuantidadeVendida", "PisAliquotaReais", "PisAliquota" };
			attPisValor.AddRange(attPisCstCalcular);
			List<string> attCofinsCstCalcular = new List<string> { "CofinsCst" };
			attCofinsCstCalcular.AddRange(attProduto);
			attCofinsCstCalcular.AddRange(attProdutoIcmsCst_IcmsIgnorarCreditoSn);
			List<string> attCofinsCstCalcularAliquota = new List<string>();
			attCofinsCstCalcularAliquota.Add("Produto");
			attCofinsCstCalcularAliquota.Add("CofinsCst");
			List<string> attCofinsCalculoQuantidadeAliquotaValor = new List<string> { "CofinsCst" };
			attCofinsCalculoQuantidadeAliquotaValor.AddRange(attProduto);
			List<string> attCofinsSomenteQuantidadeValor = new List<string>();
			attCofinsSomenteQuantidadeValor.AddRange(attCofinsCalculoQuantidadeAliquotaValor);
			List<string> attCofinsValor = new List<string> { "CofinsAliquota" };
			attCofinsValor.AddRange(attCofinsCstCalcular);
			List<string> attIbsCalcular = new List<string> { "Produto", "IbsCbsCst", "IbsCbsClassTrib", "IcmsValor", "PisValor", "CofinsValor" };
			attIbsCalcular.AddRange(attProduto);
			attIbsCalcular.AddRange(attProdutoIcmsCst_IcmsIgnorarCreditoSn);
			attIbsCalcular.AddRange(attPisValor);
			attIbsCalcular.AddRange(attCofinsValor);
			List<string> attIbsCalcularPor = new List<string> { "Produto", "IbsCbsCst", "IbsCbsClassTrib" };
			List<string> attIbsMonoAdRemQuantidade = new List<string> { "IbsCbsMonoBaseCalculoMonoQuantidade" };
			attIbsMonoAdRemQuantidade.AddRange(attIbsCalcular);
			attIbsMonoAdRemQuantidade.AddRange(attIbsCalcularPor);
			List<string> attIbsUfAliquota = new List<string> { "IbsCbsBaseCalculo", "IbsUfAliquota" };
			attIbsUfAliquota.AddRange(attIbsCalcularPor);
			attIbsUfAliquota.AddRange(attIbsCalcular);
			List<string> attIbsUfDiferimentoValor = new List<string> { "IbsCbsBaseCalculo", "IbsUfDiferimentoAliquota" };
			attIbsUfAliquota.AddRange(attIbsCalcularPor);
			attIbsUfDiferimentoValor.AddRange(attIbsCalcular);
			List<string> attIbsMunValor = new List<string> { "IbsCbsBaseCalculo", "IbsMunAliquota" };
			attIbsUfAliquota.AddRange(attIbsCalcularPor);
			attIbsMunValor.AddRange(attIbsCalcular);
			List<string> attIbsMunDiferimentoValor = new List<string> { "IbsCbsBaseCalculo", "IbsMunDiferimentoAliquota" };
			attIbsUfAliquota.AddRange(attIbsCalcularPor);
			attIbsMunDiferimentoValor.AddRange(attIbsCalcular);
			List<string> attCbsValor = new List<string> { "IbsCbsBaseCalculo", "CbsAliquota" };
			attIbsUfAliquota.AddRange(attIbsCalcularPor);
			attCbsValor.AddRange(attIbsCalcular);
			List<string> attIbsMonoRetValor = new List<string> { "IbsCbsBaseCalculoMonoRetQuantidade", "IbsMonoRetAdRem", "CbsMonoRetAdRem" };
			attIbsMonoRetValor.AddRange(attIbsCalcular);
			attIbsMonoRetValor.AddRange(attIbsCalcularPor);

			// This test uses a string search, so any _attr name that contains "Produto" loads CFOP
			// and every CST and IBS/CBS classification from the fiscal table. The later blocks
			// then read those codes.
			if (_attr.Contains("Produto")&&_tabelaFiscal != null)
			{
				item.Cfop = _tabelaFiscal.Cfop;
				item.Icms.IcmsCstCsonsn = _tabelaFiscal.IcmsCst;
				item.Ipi.Cst = _tabelaFiscal.IpiCst;
				item.Pis.Cst = _tabelaFiscal.PisCst;
				item.Cofins.Cst = _tabelaFiscal.CofinsCst;
				item.IbsCbs.Cst = _tabelaFiscal.IbsCbsCst;
				item.IbsCbs.ClassTrib = _tabelaFiscal.IbsCbsClassTrib;
			}
			// The base reduction is cleared for CSTs outside the listed set. For a listed CST it
			// is copied from the table only when the base is the operation value. Under any other
			// modality the current value is kept.
			if(attPorduto_IcmsCst.Contains(_attr) && _tabelaFiscal != null)
			{
				if (!new[] { 20, 30, 51, 70, 90, 900 }.Contains(item.Icms.IcmsCstCsonsn.StrToIntDef(-1)))
				{
					item.Icms.IcmsReducao = 0;
				}
				else if (item.Icms.IcmsModalidadeBc is DfeDeterminacaoBaseIcms modalidadeBaseCalculo && modalidadeBaseCalculo == DfeDeterminacaoBaseIcms.ValorOperacao)
				{
					item.Icms.IcmsReducao = _tabelaFiscal.IcmsReducao;
				}
			}
			if (attIcmsObrigatorio.Contains(_attr))
			{
				if (!new[] { 0, 10, 20, 51, 70, 90, 900 }.Contains(item.Icms.IcmsCstCsonsn.StrToIntDef(-1)))
				{
					item.Icms.IcmsBaseCalculo = 0;
				}
				else if (item.Icms.IcmsModalidadeBc is DfeDeterminacaoBaseIcms modalidadeBaseCalculo && modalidadeBaseCalculo == DfeDeterminacaoBaseIcms.ValorOperacao)
				{
					// Example: TotalSemImposto 1000 with IcmsReducao 20 gives a base of 1000 × 0.8
					// = 800. When the modality is not ValorOperacao, the base stays as entered.
					item.Icms.IcmsBaseCalculo = (item.TotalSemImposto * (1 - (item.Icms.IcmsReducao / 100))).Arredondar(2);
				}
			}
			if (attPorduto_IcmsCst.Contains(_attr) && _tabelaFiscal != null)
			{
				if (!new[] { 0, 10, 20, 51, 70, 90, 900 }.Contains(item.Icms.IcmsCstCsonsn.StrToIntDef(-1)))
				{
					item.Icms.IcmsAliquota = 0;
				}
				else
				{
					// The ICMS rate from the table is taken only for CSTs that carry their own
					// ICMS. Any other CST gets 0.
					item.Icms.IcmsAliquota = _tabelaFiscal.IcmsAliquota;
				}
			}
			if (attProdutoIcmsCst_IcmsIgnorarCreditoSn.Contains(_attr))
			{
				if (!new[] { 0, 10, 20, 51, 70, 90, 900 }.Contains(item.Icms.IcmsCstCsonsn.StrToIntDef(-1)))
				{
					item.Icms.IcmsValor = 0;
				}
				else
				{
					// Example: a base of 800 at 18% gives an IcmsValor of 144.
					item.Icms.IcmsValor = (item.Icms.IcmsBaseCalculo * (item.Icms.IcmsAliquota / 100)).Arredondar(2);
				}
			}
			if (attProdutoIcmsCst_IcmsIgnorarCalculoCredito.Contains(_attr) && _tabelaFiscal != null)
			{
				if (!new[] { 101, 201, 900 }.Contains(item.Icms.IcmsCstCsonsn.StrToIntDef(-1)))
				{
					item.Icms.IcmsCreditoSnAliquota = 0;
				}
				else
				{
					// The Simples Nacional credit rate applies only to CSOSN 101, 201 and 900.
					item.Icms.IcmsCreditoSnAliquota = _tabelaFiscal.IcmsCredito;
				}
			}
			if (attProdutoIcmsCst_IcmsIgnorarCalculoCredito.Contains(_attr))
			{
				if (!new[] { 101, 201, 900 }.Contains(item.Icms.IcmsCstCsonsn.StrToIntDef(-1)))
				{
					item.Icms.IcmsCreditoSnValor = 0;
				}
				else
				{
					// The credit is taken on the full value, not the reduced base. For example,
					// 1000 at 2.5% gives 25.
					item.Icms.IcmsCreditoSnValor = (item.TotalSemImposto * (item.Icms.IcmsCreditoSnAliquota / 100)).Arredondar(2);
				}
			}
			if (attProdutoCfop_IcmsDiferimentoIgnorarCalculo.Contains(_attr) && _tabelaFiscal != null)
			{
				if (!new[] { 51 }.Contains(item.Icms.IcmsCstCsonsn.StrToIntDef(-1)))
				{
					item.Icms.IcmsDiferimentoAliquota = 0;
				}
				else
				{
					// The deferral rate is used only for CST 51.
					item.Icms.IcmsDiferimentoAliquota = _tabelaFiscal.IcmsAliquotaDiferimento;
				}
			}
			if (attIcmsDiferimentoIgnorarCalculo.Contains(_attr))
			{
				if (!new[] { 51 }.Contains(item.Icms.IcmsCstCsonsn.StrToIntDef(-1)))
				{
					item.Icms.IcmsDiferimentoValor = 0;
				}
				else
				{
					// Example: a base of 800 with 50% deferral gives 400.
					item.Icms.IcmsDiferimentoValor = (item.Icms.IcmsBaseCalculo * (item.Icms.IcmsDiferimentoAliquota / 100)).Arredondar(2);
				}
			}
			// The relief amount is recalculated on the same triggers as deferral. It is the tax on
			// the full value minus the ICMS actually charged. For example, 1000 at 18% is 180,
			// less an IcmsValor of 144, which gives 36.
			if (attIcmsDiferimentoIgnorarCalculo.Contains(_attr))
			{
				if (!new[] { 20, 30, 40, 41, 50, 70, 90 }.Contains(item.Icms.IcmsCstCsonsn.StrToIntDef(-1)))
				{
					item.Icms.IcmsValorDesonerado = 0;
				}
				else
				{
					decimal valor = (item.TotalSemImposto * item.Icms.IcmsAliquota / 100).Arredondar(2);
					item.Icms.IcmsValorDesonerado = valor - item.Icms.IcmsValor;
				}
			}
			// For CST 60 and CSOSN 500, the substituted and retained amounts are only cleared for
			// other codes. Their values are never computed here, so whatever was entered is kept.
			if (attIcmsSubstituidoCalcularPor.Contains(_attr))
			{
				if (!new[] { 60, 500 }.Contains(item.Icms.IcmsCstCsonsn.StrToIntDef(-1)))
				{
					item.Icms.IcmsSubstituidoValor = 0;
				}
			}
			if (attIcmsRetidoCalcular.Contains(_attr))
			{
				if (!new[] { 60, 500 }.Contains(item.Icms.IcmsCstCsonsn.StrToIntDef(-1)))
				{
					item.Icms.IcmsStRetidoBaseCalculo = 0;
				}
			}
			if (attIcmsRetidoCalcular.Contains(_attr))
			{
				if (!new[] { 60, 500 }.Contains(item.Icms.IcmsCstCsonsn.StrToIntDef(-1)))
				{
					item.Icms.IcmsStRetidoValor = 0;
				}
			}
			// The ST margin (IVA) is only cleared for codes without ST. It is not loaded from the
			// table, so it keeps what was entered.
			if (attIcmsModalidadeStCalcular.Contains(_attr))
			{
				if (!new int[] { 10, 30, 70, 90, 201, 202, 900 }.Contains(item.Icms.IcmsCstCsonsn.StrToIntDef(-1)))
				{
					item.Icms.IcmsStIva = 0;
				}
			}
			// The ST reduction comes from the table only under the value-added margin modality.
			// With other modalities the current value is kept.
			if (attIcmsModalidadeStIgnorarCalcular.Contains(_attr) && _tabelaFiscal != null)
			{
				if (!new int[] { 10, 30, 70, 90, 201, 202, 900 }.Contains(item.Icms.IcmsCstCsonsn.StrToIntDef(-1)))
				{
					item.Icms.IcmsStReducao = 0;
				}
				else if (item.Icms.IcmsStModalidadeBc is DfeDeterminacaoBaseIcmsSt modalidade && modalidade == DfeDeterminacaoBaseIcmsSt.MargemValorAgregado)
				{
					item.Icms.IcmsStReducao = _tabelaFiscal.IcmsStReducao;
				}
			}
			if (attIcmsStIgnorarCalcular.Contains(_attr))
			{
				if (!new int[] { 10, 30, 70, 90, 201, 202, 900 }.Contains(item.Icms.IcmsCstCsonsn.StrToIntDef(-1)))
				{
					item.Icms.IcmsStBaseCalculo = 0;
				}
				else if (item.Icms.IcmsStModalidadeBc is DfeDeterminacaoBaseIcmsSt modalidade && modalidade == DfeDeterminacaoBaseIcmsSt.MargemValorAgregado)
				{
					// Example: an ICMS base of 800, IVA 40 and ST reduction 10 give 800 × 1.4 ×
					// 0.9 = 1008.
					item.Icms.IcmsStBaseCalculo = (item.Icms.IcmsBaseCalculo * (1 + (item.Icms.IcmsStIva / 100)) * (1 - (item.Icms.IcmsStReducao / 100))).Arredondar(2);
				}
			}
			if (attProdutoIcmsCst_IcmsStAliquota.Contains(_attr) && _tabelaFiscal != null)
			{
				if (!new int[] { 10, 30, 70, 90, 201, 202, 900 }.Contains(item.Icms.IcmsCstCsonsn.StrToIntDef(-1)))
				{
					item.Icms.IcmsStAliquota = 0;
				}
				else
				{
					item.Icms.IcmsStAliquota = _tabelaFiscal.IcmsStAliquota;
				}
			}
			if (attIcmsStValor.Contains(_attr))
			{
				if (!new int[] { 10, 30, 70, 90, 201, 202, 900 }.Contains(item.Icms.IcmsCstCsonsn.StrToIntDef(-1)))
				{
					item.Icms.IcmsStValor = 0;
				}
				else
				{
					// ST is the tax on the ST base minus the ICMS already charged, with negatives
					// raised to 0. For example, 1008 at 18% is 181.44, minus 144, which gives
					// 37.44.
					item.Icms.IcmsStValor = ((item.Icms.IcmsStBaseCalculo * item.Icms.IcmsStAliquota / 100).Arredondar(2)) - item.Icms.IcmsValor;

					if (item.Icms.IcmsStValor < 0)
					{
						item.Icms.IcmsStValor = 0;
					}
				}
			}
			if (attIcmsRetidoCalcularPor.Contains(_attr))
			{
				if (!new[] { 60, 500 }.Contains(item.Icms.IcmsCstCsonsn.StrToIntDef(-1)))
				{
					item.Icms.Pst = 0;
				}
				else
				{
					// For CST 60 and CSOSN 500, Pst is the ST rate plus the FCP ST rate. For
					// example, 18 + 2 = 20.
					item.Icms.Pst = item.Icms.IcmsStAliquota + item.Icms.FcpStAliquota;
				}
			}
			// Only CFOPs strictly between 6000 and 7000 get a 100% share for the destination state
			// and the table's internal and interstate rates. Any other CFOP zeroes all three. The
			// destination group is created on demand.
			if (attIcmsInterestadualPartilhaCalcularPor.Contains(_attr) && _tabelaFiscal != null)
			{
				item.IcmsUfDestino = item.IcmsUfDestino ?? new DfeItemIcmsUfDest();
				item.IcmsUfDestino.AliquotaPartilha = item.Cfop > 6000 && item.Cfop < 7000 ? 100 : 0;
				item.IcmsUfDestino.UfDestinoAliquotaInterna = item.Cfop > 6000 && item.Cfop < 7000 ? _tabelaFiscal.IcmsAliquotaInterna : 0;
				item.IcmsUfDestino.AliquotaInterestadual = item.Cfop > 6000 && item.Cfop < 7000 ? _tabelaFiscal.IcmsAliquota : 0;
			}
			if (attIcmsInterestadualPartilha.Contains(_attr))
			{
				item.IcmsUfDestino = item.IcmsUfDestino ?? new DfeItemIcmsUfDest();
				// The sender state's amount uses the part of the ICMS base not shared. With a 100%
				// share that part is 0, so UfRemetValor is 0.
				var baseCalculoDecimal = (item.Icms.IcmsBaseCalculo * (1 - (item.IcmsUfDestino.AliquotaPartilha / 100))).Arredondar(2);
				var diferencial = (item.IcmsUfDestino.UfDestinoAliquotaInterna - item.IcmsUfDestino.AliquotaInterestadual) / 100;
				item.IcmsUfDestino.UfRemetValor = (baseCalculoDecimal * diferencial).Arredondar(2);
			}
			if (attIcmsInterestadualUfDestinoBaseCalculo.Contains(_attr))
			{
				item.IcmsUfDestino = item.IcmsUfDestino ?? new DfeItemIcmsUfDest();

				// Example: a base of 1000 with a 100% share gives a destination base of 1000.
				item.IcmsUfDestino.UfDestinoBaseCalculo = (item.Icms.IcmsBaseCalculo * (item.IcmsUfDestino.AliquotaPartilha / 100)).Arredondar(2);
			}

			if (attIcmsInterestadualUfDestinoValor.Contains(_attr))
			{
				item.IcmsUfDestino = item.IcmsUfDestino ?? new DfeItemIcmsUfDest();
				var diferencial = (item.IcmsUfDestino.UfDestinoAliquotaInterna - item.IcmsUfDestino.AliquotaInterestadual) / 100;
				// The rate difference is applied to the destination base. For example, (18 − 12) /
				// 100 on 1000 gives 60.
				item.IcmsUfDestino.UfDestValor = (item.IcmsUfDestino.UfDestinoBaseCalculo * diferencial).Arredondar(2);
			}
			if (attIcmsInterestadualFcpAliquota.Contains(_attr) && _tabelaFiscal != null)
			{
				item.IcmsUfDestino = item.IcmsUfDestino ?? new DfeItemIcmsUfDest();
				// The FCP base copies the ICMS base only for CFOPs in the 6000–7000 range when the
				// table's FCP rate is positive. Otherwise it is 0.
				item.IcmsUfDestino.FcpUfDestinoBaseCalculo = item.Cfop > 6000 && item.Cfop < 7000 ? _tabelaFiscal.Fcp > 0 ? item.Icms.IcmsBaseCalculo : 0 : 0;
			}
			if (attIcmsInterestadual_FcpBaseCalculo.Contains(_attr) && _tabelaFiscal != null)
			{
				item.IcmsUfDestino = item.IcmsUfDestino ?? new DfeItemIcmsUfDest();
				item.IcmsUfDestino.FcpUfDestinoAliquota = item.Cfop > 6000 && item.Cfop < 7000 ? _tabelaFiscal.Fcp : 0;
			}
			if (attIcmsInterestadual_FcpValor.Contains(_attr))
			{
				item.IcmsUfDestino = item.IcmsUfDestino ?? new DfeItemIcmsUfDest();
				// Example: an FCP base of 1000 at 2% gives 20.
				item.IcmsUfDestino.FcpUfDestinoValor = (item.IcmsUfDestino.FcpUfDestinoBaseCalculo * item.IcmsUfDestino.FcpUfDestinoAliquota / 100).Arredondar(2);
			}
			// IPI is charged by percentage on the full value only for CST 0, 49, 50 and 99 when
			// the table's rate is above 0. Otherwise the base is 0.
			if (attIpiCalcular.Contains(_attr) && _tabelaFiscal != null)
			{
				bool calcular = new[] { 0, 49, 50, 99 }.Contains(item.Ipi.Cst.StrToIntDef(-1));
				item.Ipi.BaseCalculo = calcular ? _tabelaFiscal.IpiAliquota > 0 ? item.TotalSemImposto : 0 : 0;
			}
			if (attIpiCalcularPor.Contains(_attr) && _tabelaFiscal != null)
			{
				bool calcular = new[] { 0, 49, 50, 99 }.Contains(item.Ipi.Cst.StrToIntDef(-1));
				item.Ipi.Aliquota = calcular ? _tabelaFiscal.IpiAliquota : 0;
			}
			// When an IPI CST in the set has a zero rate, the item quantity becomes the taxable
			// quantity, for a fixed amount per unit. A positive rate zeroes the quantity instead.
			if (attIpiBaseCalculo.Contains(_attr))
			{
				if (new[] { 0, 49, 50, 99 }.Contains(item.Ipi.Cst.StrToIntDef(-1)) && item.Ipi.Aliquota == 0)
				{
					item.Ipi.QuantidadeUnidadeTributavel = item.Quantidade;
				}
				else
				{
					item.Ipi.QuantidadeUnidadeTributavel = 0;
				}
			}
			// The per-unit IPI amount is cleared when the CST is outside the set or a percentage
			// rate is in use, so the two methods never add up.
			if (attIpiQuantidadeValorTributavel.Contains(_attr) && (!new[] { 0, 49, 50, 99 }.Contains(item.Ipi.Cst.StrToIntDef(-1)) || item.Ipi.Aliquota > 0))
			{
				item.Ipi.ValorUnidadeTributavel = 0;
			}
			if (attIpiValor.Contains(_attr))
			{
				if (!new[] { 0, 49, 50, 99 }.Contains(item.Ipi.Cst.StrToIntDef(-1)))
				{
					item.Ipi.Valor = 0;
				}
				else
				{
					if (item.Ipi.Aliquota > 0)
					{
						// Example: a base of 1000 at 10% gives 100. With no rate, 5 units at 3.20
						// each give 16.
						item.Ipi.Valor = (item.Ipi.BaseCalculo * item.Ipi.Aliquota / 100).Arredondar(2);
					}
					else
					{
						item.Ipi.Valor = (item.Ipi.QuantidadeUnidadeTributavel * item.Ipi.ValorUnidadeTributavel).Arredondar(2);
					}
				}
			}
			if (attPisCstCalcular.Contains(_attr))
			{
				bool calcular = new[] { 1, 49, 50, 51, 52, 53, 54, 55, 56, 60, 61, 62, 63, 64, 65, 66, 67, 70, 71, 72, 73, 74, 75, 98, 99 }.Contains(item.Pis.Cst.StrToIntDef(-1));
				// The PIS base is the value without taxes minus the ICMS charged. For example,
				// 1000 − 144 gives 856. The COFINS block below uses the same rule.
				item.Pis.BaseCalculo = calcular ? item.TotalSemImposto - item.Icms.IcmsValor : 0;
			}
			// The PIS rate is taken from the table only for own-issued documents. On received
			// documents it keeps the value it already has.
			if (attPisCstCalcularValor.Contains(_attr) && item.Dfe.EmissaoPropria && _tabelaFiscal != null)
			{
				bool calcular = new[] { 1, 49, 50, 51, 52, 53, 54, 55, 56, 60, 61, 62, 63, 64, 65, 66, 67, 70, 71, 72, 73, 74, 75, 98, 99 }.Contains(item.Pis.Cst.StrToIntDef(-1));
				item.Pis.Aliquota = calcular ? _tabelaFiscal.PisAliquota : 0;
			}
			if (attPisCalcularQuantidadeAliquotaValor.Contains(_attr))
			{
				bool calcular = new[] { 3, 49, 50, 51, 52, 53, 54, 55, 56, 60, 61, 62, 63, 64, 65, 66, 67, 70, 71, 72, 73, 74, 75, 98, 99 }.Contains(item.Pis.Cst.StrToIntDef(-1));
				// The quantity applies only to the per-unit method: a positive percentage rate
				// sets it to 0. When the quantity method is in use, the percentage base is
				// cleared.
				item.Pis.QuantidadeVendida = calcular ? item.Pis.Aliquota > 0 ? 0 : item.Quantidade : 0;
				if (item.Pis.Aliquota == 0 && item.Pis.QuantidadeVendida > 0)
				{
					item.Pis.BaseCalculo = 0;
				}
			}
			if (attPisSomenteQuantidadeValor.Contains(_attr))
			{
				bool calcular = new[] { 3, 49, 50, 51, 52, 53, 54, 55, 56, 60, 61, 62, 63, 64, 65, 66, 67, 70, 71, 72, 73, 74, 75, 98, 99 }.Contains(item.Pis.Cst.StrToIntDef(-1));
				// The amount in currency per unit is kept only for a CST in the set with no
				// percentage rate. When it ends at 0, the quantity is cleared too, so no per-unit
				// value remains.
				item.Pis.AliquotaEmReais = !calcular || item.Pis.Aliquota > 0 ? 0 : item.Pis.AliquotaEmReais;
				if (item.Pis.AliquotaEmReais == 0)
				{
					item.Pis.QuantidadeVendida = 0;
				}
			}
			if (attPisValor.Contains(_attr))
			{
				if (!new[] { 1, 3, 49, 50, 51, 52, 53, 54, 55, 56, 60, 61, 62, 63, 64, 65, 66, 67, 70, 71, 72, 73, 74, 75, 98, 99 }.Contains(item.Pis.Cst.StrToIntDef(-1)))
				{
					item.Pis.Valor = 0;
				}
				else
				{
					if (item.Pis.Aliquota > 0)
					{
						// Example: a base of 856 at 1.65% gives 14.124 before Arredondar(2). With
						// a zero rate, the value is quantity × amount per unit.
						item.Pis.Valor = (item.Pis.BaseCalculo * item.Pis.Aliquota / 100).Arredondar(2);
					}
					else if (item.Pis.Aliquota == 0)
					{
						item.Pis.Valor = (item.Pis.QuantidadeVendida * item.Pis.AliquotaEmReais).Arredondar(2);
					}
				}
			}
			if (attCofinsCstCalcular.Contains(_attr))
			{
				bool calcular = new[] { 1, 49, 50, 51, 52, 53, 54, 55, 56, 60, 61, 62, 63, 64, 65, 66, 67, 70, 71, 72, 73, 74, 75, 98, 99 }.Contains(item.Cofins.Cst.StrToIntDef(-1));
				item.Cofins.BaseCalculo = calcular ? item.TotalSemImposto - item.Icms.IcmsValor : 0;
			}
			// The COFINS rate from the table is refreshed on the same triggers as the COFINS base.
			if (attCofinsCstCalcular.Contains(_attr) && _tabelaFiscal != null)
			{
				bool calcular = new[] { 1, 49, 50, 51, 52, 53, 54, 55, 56, 60, 61, 62, 63, 64, 65, 66, 67, 70, 71, 72, 73, 74, 75, 98, 99 }.Contains(item.Cofins.Cst.StrToIntDef(-1));
				item.Cofins.Aliquota = calcular ? _tabelaFiscal.CofinsAliquota : 0;
			}
			if (attCofinsCalculoQuantidadeAliquotaValor.Contains(_attr))
			{
				bool calcular = new[] { 3, 49, 50, 51, 52, 53, 54, 55, 56, 60, 61, 62, 63, 64, 65, 66, 67, 70, 71, 72, 73, 74, 75, 98, 99 }.Contains(item.Cofins.Cst.StrToIntDef(-1));
				item.Cofins.QuantidadeVendida = calcular ? item.Cofins.Aliquota > 0 ? 0 : item.Quantidade : 0;
				if (item.Cofins.Aliquota == 0 && item.Cofins.QuantidadeVendida > 0)
				{
					item.Cofins.BaseCalculo = 0;
				}
			}
			if (attCofinsSomenteQuantidadeValor.Contains(_attr))
			{
				bool calcular = new[] { 3, 49, 50, 51, 52, 53, 54, 55, 56, 60, 61, 62, 63, 64, 65, 66, 67, 70, 71, 72, 73, 74, 75, 98, 99 }.Contains(item.Cofins.Cst.StrToIntDef(-1));
				item.Cofins.AliquotaEmReais = !calcular || item.Cofins.Aliquota > 0 ? 0 : item.Cofins.AliquotaEmReais;
				if (item.Cofins.AliquotaEmReais == 0)
				{
					item.Cofins.QuantidadeVendida = 0;
				}
			}
			if (attCofinsValor.Contains(_attr))
			{
				if (!new[] { 1, 3, 49, 50, 51, 52, 53, 54, 55, 56, 60, 61, 62, 63, 64, 65, 66, 67, 70, 71, 72, 73, 74, 75, 98, 99 }.Contains(item.Cofins.Cst.StrToIntDef(-1)))
				{
					item.Cofins.Valor = 0;
				}
				else
				{
					if (item.Cofins.Aliquota > 0)
					{
						// Example: a base of 856 at 7.6% gives 65.056 before Arredondar(2). The
						// per-unit path works the same way as for PIS.
						item.Cofins.Valor = (item.Cofins.BaseCalculo * item.Cofins.Aliquota / 100).Arredondar(2);
					}
					else if (item.Cofins.Aliquota == 0)
					{
						item.Cofins.Valor = (item.Cofins.QuantidadeVendida * item.Cofins.AliquotaEmReais).Arredondar(2);
					}
				}
			}
			// IBS/CBS blocks run after ICMS, PIS and COFINS, because the base subtracts their
			// values computed above. Each missing tax group counts as 0.
			if (attIbsCalcular.Contains(_attr))
			{
				// I16-C01
				if (item.IbsCbs.Ind_gIbsCbs)
					item.IbsCbs.BaseCalculo = item.TotalSemImposto + (item.Ii?.Valor ?? 0) - (item.Pis?.Valor ?? 0) - (item.Cofins?.Valor ?? 0) - (item.Icms?.IcmsValor ?? 0) - (item.IcmsUfDestino?.UfDestValor ?? 0) - (item.IcmsUfDestino?.FcpUfDestinoValor ?? 0) - (item.Issqn?.ValorIssqn ?? 0);
				else
					item.IbsCbs.BaseCalculo = 0;

				// I16-C07
				if (item.IbsCbs.Ind_gMonoPadrao)
					item.IbsCbs.BaseCalculoMonoQuantidade = item.Quantidade;
				else
					item.IbsCbs.BaseCalculoMonoQuantidade = 0;

				// I16B-B04
				if (item.IbsCbs.Ind_gMonoReten || item.IbsCbs.Ind_gMonoRet)
					item.IbsCbs.BaseCalculoMonoRetQuantidade = item.Quantidade;
				else
					item.IbsCbs.BaseCalculoMonoRetQuantidade = 0;
			}
			if (attIbsCalcularPor.Contains(_attr))
			{
				// All IBS and CBS rates, including the reduced and effective rates and the fixed
				// per-quantity amounts, are copied from the table. When no table is given, every
				// one becomes 0.
				item.IbsCbs.IbsUfAliquota = _tabelaFiscal?.IbsUfAliquota ?? 0;
				item.IbsCbs.IbsUfDiferimentoAliquota = _tabelaFiscal?.IbsUfDiferimentoAliquota ?? 0;
				item.IbsCbs.IbsUfReducaoAliquota = _tabelaFiscal?.IbsUfReducaoAliquota ?? 0;
				item.IbsCbs.IbsUfEfetivaAliquota = _tabelaFiscal?.IbsUfEfetivaAliquota ?? 0;
				item.IbsCbs.IbsMunAliquota = _tabelaFiscal?.IbsMunAliquota ?? 0;
				item.IbsCbs.IbsMunDiferimentoAliquota = _tabelaFiscal?.IbsMunDiferimentoAliquota ?? 0;
				item.IbsCbs.IbsMunReducaoAliquota = _tabelaFiscal?.IbsMunReducaoAliquota ?? 0;
				item.IbsCbs.IbsMunEfetivaAliquota = _tabelaFiscal?.IbsMunEfetivaAliquota ?? 0;
				item.IbsCbs.CbsAliquota = _tabelaFiscal?.CbsAliquota ?? 0;
				item.IbsCbs.CbsDiferimentoAliquota = _tabelaFiscal?.CbsDiferimentoAliquota ?? 0;
				item.IbsCbs.CbsReducaoAliquota = _tabelaFiscal?.CbsReducaoAliquota ?? 0;
				item.IbsCbs.CbsEfetivaAliquota = _tabelaFiscal?.CbsEfetivaAliquota ?? 0;
				item.IbsCbs.IbsMonoAdRem = _tabelaFiscal?.IbsMonoAdRem ?? 0;
				item.IbsCbs.CbsMonoAdRem = _tabelaFiscal?.CbsMonoAdRem ?? 0;
				item.IbsCbs.IbsMonoRetAdRem = _tabelaFiscal?.IbsMonoRetAdRem ?? 0;
				item.IbsCbs.CbsMonoRetAdRem = _tabelaFiscal?.CbsMonoRetAdRem ?? 0;
			}
			if (attIbsMonoAdRemQuantidade.Contains(_attr))
			{
				// The single-phase amounts are quantity × fixed amount. For example, 100 units ×
				// 0.50 gives 50.
				item.IbsCbs.IbsMonoValor = (item.IbsCbs.BaseCalculoMonoQuantidade * item.IbsCbs.IbsMonoAdRem).Arredondar(2);
				item.IbsCbs.CbsMonoValor = (item.IbsCbs.BaseCalculoMonoQuantidade * item.IbsCbs.CbsMonoAdRem).Arredondar(2);
			}
			if (attIbsUfAliquota.Contains(_attr))
			{
				// The state IBS uses the full state rate on the IBS/CBS base.
				item.IbsCbs.IbsUfValor = (item.IbsCbs.BaseCalculo * item.IbsCbs.IbsUfAliquota / 100).Arredondar(2);
			}
			if (attIbsUfDiferimentoValor.Contains(_attr))
			{
				if (item.IbsCbs.IbsUfDiferimentoAliquota > 0)
				{
					// Deferral uses the effective rate when a reduction exists, and the full rate
					// otherwise. For example, a base of 800 with an effective 10% and 50% deferral
					// gives 40.
					if (item.IbsCbs.IbsUfReducaoAliquota > 0)
						item.IbsCbs.IbsUfDiferimentoValor = (item.IbsCbs.BaseCalculo * (item.IbsCbs.IbsUfEfetivaAliquota / 100) * (item.IbsCbs.IbsUfDiferimentoAliquota / 100)).Arredondar(2);
					else
						item.IbsCbs.IbsUfDiferimentoValor = (item.IbsCbs.BaseCalculo * (item.IbsCbs.IbsUfAliquota / 100) * (item.IbsCbs.IbsUfDiferimentoAliquota / 100)).Arredondar(2);
				}
				else
				{
					item.IbsCbs.IbsUfDiferimentoValor = 0;
				}
			}
			if (attIbsMunValor.Contains(_attr))
			{
				// The municipal IBS uses the effective municipal rate, while CBS below uses its
				// full rate.
				item.IbsCbs.IbsMunValor = (item.IbsCbs.BaseCalculo * (item.IbsCbs.IbsMunEfetivaAliquota) / 100).Arredondar(2);
			}
			if (attIbsMunDiferimentoValor.Contains(_attr))
			{
				// The municipal deferral follows the same choice between effective and full rate
				// as the state deferral above.
				if (item.IbsCbs.IbsMunDiferimentoAliquota > 0)
				{
					if (item.IbsCbs.IbsMunReducaoAliquota > 0)
						item.IbsCbs.IbsMunDiferimentoValor = (item.IbsCbs.BaseCalculo * (item.IbsCbs.IbsMunEfetivaAliquota / 100) * (item.IbsCbs.IbsMunDiferimentoAliquota / 100)).Arredondar(2);
					else
						item.IbsCbs.IbsMunDiferimentoValor = (item.IbsCbs.BaseCalculo * (item.IbsCbs.IbsMunAliquota / 100) * (item.IbsCbs.IbsMunDiferimentoAliquota / 100)).Arredondar(2);
				}
				else
				{
					item.IbsCbs.IbsMunDiferimentoValor = 0;
				}
			}
			if (attCbsValor.Contains(_attr))
			{
				item.IbsCbs.CbsValor = (item.IbsCbs.BaseCalculo * (item.IbsCbs.CbsAliquota) / 100).Arredondar(2);
			}
			if (attIbsMonoRetValor.Contains(_attr))
			{
				// The retained single-phase amounts multiply the retention quantity by each fixed
				// amount.
				item.IbsCbs.IbsMonoRetValor = (item.IbsCbs.BaseCalculoMonoRetQuantidade * item.IbsCbs.IbsMonoRetAdRem).Arredondar(2);
				item.IbsCbs.CbsMonoRetValor = (item.IbsCbs.BaseCalculoMonoRetQuantidade * item.IbsCbs.CbsMonoRetAdRem).Arredondar(2);
			}
		}
		/// <summary>
		/// Saves the item and then each child group. A group is saved when present, and its stored
		/// row is deleted when the group is now empty but the previous version had one. The
		/// previous version is loaded in full before anything is written, so it shows what is
		/// stored. Every child gets its DfeItem back-reference before its Dal saves it.
		/// </summary>
		public static void Salvar(DfeItem item, Conexao conexao)
		{
			// Throws unless a transaction is open, so that a failure in any child write can be
			// rolled back together with the item.
			if (conexao == null || !conexao.InTransaction)
				throw new ArgumentException("A conexão deve estar aberta e transacionando");

			DfeItem itemAnterior = null;
			if (item.Id > 0)
			{
				itemAnterior = new DfeItemDal(conexao).Carregar(item.Id, CargaBusca.Completa, false);
			}
			// The item row is written before any child, because each child is saved with a link to
			// the item.
			new DfeItemDal(conexao).Salvar(item);
			if (item.Icms != null)
			{
				item.Icms.DfeItem = item;
				new DfeItemIcmsDal(conexao).Salvar(item.Icms);
			}
			else if (itemAnterior != null && itemAnterior.Icms != null)
			{
				new DfeItemIcmsDal(conexao).Excluir(item);
			}
			if (item.Ipi != null)
			{
				item.Ipi.DfeItem = item;
				new DfeItemIpiDal(conexao).Salvar(item.Ipi);
			}
			else if (itemAnterior != null && itemAnterior.Ipi != null)
			{
				new DfeItemIpiDal(conexao).Excluir(item);
			}
			if (item.Pis != null)
			{
				item.Pis.DfeItem = item;
				new DfeItemPisDal(conexao).Salvar(item.Pis);
			}
			else if (itemAnterior != null && itemAnterior.Pis != null)
			{
				new DfeItemPisDal(conexao).Excluir(item);
			}
			if (item.Cofins != null)
			{
				item.Cofins.DfeItem = item;
				new DfeItemCofinsDal(conexao).Salvar(item.Cofins);
			}
			else if (itemAnterior != null && itemAnterior.Cofins != null)
			{
				new DfeItemCofinsDal(conexao).Excluir(item);
			}
			if (item.IcmsUfDestino != null)
			{
				item.IcmsUfDestino.DfeItem = item;
				new DfeItemIcmsUfDestDal(conexao).Salvar(item.IcmsUfDestino);
			}
			else if (itemAnterior != null && itemAnterior.IcmsUfDestino != null)
			{
				new DfeItemIcmsUfDestDal(conexao).Excluir(item);
			}
			// Returned-tax data is saved only when IsPreenchido reports it filled. An unfilled
			// group is treated like a missing one, and the stored row is deleted.
			if (item.ImpostoDevolvido != null && item.ImpostoDevolvido.IsPreenchido)
			{
				item.ImpostoDevolvido.DfeItem = item;
				new DfeItemImpostoDevolDal(conexao).Salvar(item.ImpostoDevolvido);
			}
			else if (itemAnterior != null && itemAnterior.ImpostoDevolvido != null && itemAnterior.ImpostoDevolvido.IsPreenchido)
			{
				new DfeItemImpostoDevolDal(conexao).Excluir(item);
			}
			// ISSQN is saved only when filled. If it is null or unfilled, any stored ISSQN row
			// from the previous version is deleted.
			if (item.Issqn != null && item.Issqn.IsPreenchido)
			{
				item.Issqn.DfeItem = item;
				new DfeItemIssqnDal(conexao).Salvar(item.Issqn);
			}
			else if (itemAnterior != null && itemAnterior.Issqn != null)
			{
				new DfeItemIssqnDal(conexao).Excluir(item);
			}
			if (item.Ii != null)
			{
				item.Ii.DfeItem = item;
				new DfeItemIiDal(conexao).Salvar(item.Ii);
			}
			else if (itemAnterior != null && itemAnterior.Ii != null)
			{
				new DfeItemIiDal(conexao).Excluir(item);
			}
			if (item.PisSt != null)
			{
				item.PisSt.DfeItem = item;
				new DfeItemPisStDal(conexao).Salvar(item.PisSt);
			}
			else if (itemAnterior != null && itemAnterior.PisSt != null)
			{
				new DfeItemPisStDal(conexao).Excluir(item);
			}
			if (item.CofinsSt != null)
			{
				item.CofinsSt.DfeItem = item;
				new DfeItemCofinsStDal(conexao).Salvar(item.CofinsSt);
			}
			else if (itemAnterior != null && itemAnterior.CofinsSt != null)
			{
				new DfeItemCofinsStDal(conexao).Excluir(item);
			}
			if (item.IbsCbs != null)
			{
				item.IbsCbs.DfeItem = item;
				new DfeItemIbsCbsDal(conexao).Salvar(item.IbsCbs);
			}
			else if (itemAnterior != null && itemAnterior.IbsCbs != null)
			{
				new DfeItemIbsCbsDal(conexao).Excluir(item);
			}
			// These three Bll classes handle their own lists of trace, import and export records
			// for the item.
			DfeItemRastroBll.Salvar(item, conexao);
			DfeItemImportacaoBll.Salvar(item, conexao);
			DfeItemExportacaoBll.Salvar(item, conexao);
			// Fuel and new-vehicle data are saved only when ProdutoEspecifico matches. Changing
			// the type deletes the previously stored data even if the object is still attached.
			if (item.DadosCombustivel != null && item.ProdutoEspecifico == DfeProdutoEspecifico.Combustivel)
			{
				item.DadosCombustivel.DfeItem = item;
				new DfeItemCombustivelDal(conexao).Salvar(item.DadosCombustivel);
			}
			else if (itemAnterior != null && itemAnterior.DadosCombustivel != null)
			{
				new DfeItemCombustivelDal(conexao).Excluir(item);
			}
			if (item.DadosVeiculoNovo != null && item.ProdutoEspecifico == DfeProdutoEspecifico.VeiculoNovo)
			{
				item.DadosVeiculoNovo.DfeItem = item;
				new DfeItemVeiculoNovoDal(conexao).Salvar(item.DadosVeiculoNovo);
			}
			else if (itemAnterior != null && itemAnterior.DadosVeiculoNovo != null)
			{
				new DfeItemVeiculoNovoDal(conexao).Excluir(item);
			}
			// Medicine and weapon lists are handed to their own Bll classes only when the item has
			// that type.
			if (item.ProdutoEspecifico == DfeProdutoEspecifico.Medicamento)
			{
				DfeItemMedicamentoBll.Salvar(item, conexao);
			}
			if (item.ProdutoEspecifico == DfeProdutoEspecifico.Armamento)
			{
				DfeItemArmamentoBll.Salvar(item, conexao);
			}
			// Purchase data is stored only for documents received from others. An own-issued item
			// removes any stored purchase data.
			if (!item.Dfe.EmissaoPropria && item.DadosCompra != null)
			{
				item.DadosCompra.DfeItem = item;
				new DfeItemCompraDal(conexao).Salvar(item.DadosCompra);
			}
			else if (itemAnterior != null && itemAnterior.DadosCompra != null)
			{
				new DfeItemCompraDal(conexao).Excluir(item);
			}
			DfeItemCompraAtendimentoBll.Salvar(item, conexao);
		}
		/// <summary>
		/// Deletes the stored item and all its child data. It reloads the item by Id with a simple
		/// load and returns quietly if the item no longer exists. The item is given the supplied
		/// Dfe before the child deletes, so the fulfilment removal and other steps that use
		/// item.Dfe have it. The item row itself is deleted last, after every record that points to
		/// it.
		/// </summary>
		public static void Excluir(DfeItem item, Dfe dfe, Conexao conexao)
		{
			if (conexao == null || !conexao.InTransaction)
				throw new ArgumentException("A conexão deve estar aberta e transacionando");

			item = new DfeItemDal(conexao).Carregar(item.Id, CargaBusca.Simples, false);
			if (item == null)
				return;
			item.Dfe = dfe;
			new DfeItemIcmsDal(conexao).Excluir(item);
			new DfeItemIpiDal(conexao).Excluir(item);
			new DfeItemPisDal(conexao).Excluir(item);
			new DfeItemCofinsDal(conexao).Excluir(item);
			new DfeItemIcmsUfDestDal(conexao).Excluir(item);
			new DfeItemImpostoDevolDal(conexao).Excluir(item);
			new DfeItemIssqnDal(conexao).Excluir(item);
			new DfeItemIiDal(conexao).Excluir(item);
			new DfeItemPisStDal(conexao).Excluir(item);
			new DfeItemCofinsStDal(conexao).Excluir(item);
			DfeItemRastroBll.Excluir(item, conexao);
			DfeItemImportacaoBll.Excluir(item, conexao);
			DfeItemExportacaoBll.Excluir(item, conexao);
			new DfeItemCombustivelDal(conexao).Excluir(item);
			new DfeItemVeiculoNovoDal(conexao).Excluir(item);
			DfeItemMedicamentoBll.Excluir(item, conexao);
			DfeItemArmamentoBll.Excluir(item, conexao);
			new DfeItemCompraDal(conexao).Excluir(item);
			DfeItemCompraAtendimentoBll.Excluir(item, dfe, conexao);
			new DfeItemDal(conexao).Excluir(item.Id);
		}
		/// <summary>
		/// Creates a new, unsaved item for a document from a product, with automatic tax
		/// calculation on. NumeroItem follows the current count; for example, a document with 3
		/// items gets 4. The barcode is copied as digits only, and only when ValidarBarras accepts
		/// it; otherwise CEan is empty. The product must have a UnidadeMedida, because its Sigla is
		/// read directly.
		/// </summary>
		public static DfeItem Novo(Dfe dfe, Produto produto)
		{
			return new DfeItem
			{
				Dfe = dfe,
				NumeroItem = dfe.Itens.Count() + 1,
				Produto = produto,
				AutoCalcularImpostos = true,
				CEan = Funcoes.ValidarBarras(Funcoes.OnlyNumber(produto.Barras, false, false)) ? Funcoes.OnlyNumber(produto.Barras, false, false) : string.Empty,
				Ncm = Funcoes.OnlyNumber(produto.Ncm, false, false),
				Cest = Funcoes.OnlyNumber(produto.Cest, false, false),
				UnidadeMedida = produto.UnidadeMedida.Sigla,
			};
		}
	}
}
