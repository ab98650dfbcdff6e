/*
 * Applies business rules to sale items: validating, saving, deleting, pickup, splitting, recording
 * purchases and fulfilling orders, and computing prices. It keeps stock reservations in step
 * through EstoqueMovimentacao postings keyed by Origem "Venda-Itens", the sale id and the item id.
 * Every method that writes requires a caller-owned Conexao that is already in a transaction.
 * Writing paths reverse the stored item's reservation through Desreservar before they persist, and
 * Salvar then reserves active minus delivered again. Dividir calls Salvar twice and may split a
 * linked purchase-order item, and AtenderEncomenda may call Dividir first. The price calculation
 * methods open short-lived connections of their own and read the session user and company from
 * Sessao.Current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
    /// <summary>
    /// Has no state of its own; each item's reservation lives only in the stock postings it
    /// creates, all keyed by Id1 = sale id and Id2 = item id.
    /// </summary>
    public static class VendaItemBll
    {
        public static List<EstoqueMovimentacao> GetSaldoReservado(VendaItem item, Conexao conexao)
        {
            // Keeps only the balance rows for this sale/item key whose Reservado is nonzero, so an
            // item whose postings net to zero yields an empty list.
            return new EstoqueMovimentacaoDal(conexao).GetSaldos("Venda-Itens", item.Venda.Id, item.Id).Where(saldo => saldo.Reservado != 0).ToList();
        }

        /// <summary>
        /// Salva o item
        /// </summary>
        /// <param name="item"></param>
        public static void Salvar(VendaItem item, Venda venda, Conexao conexao, bool validarPromocao)
        {
            // The reversal, the item save and the new posting must commit or roll back together,
            // so a transacting connection is demanded before any read or write.
            if (conexao == null || !conexao.InTransaction) throw new ArgumentException("A conexão deve estar aberta e transacionando");
            // Validation runs before anything is written, so a failure throws with every collected
            // message and leaves stock untouched; the flag is passed on as isVendendoOrcando.
            Validar(item, venda, conexao, validarPromocao);

            // cancelar estoque existente
            VendaItem itemAtual = null;
            // Only an item already stored (Id > 0) can carry a reservation, and the stored copy is
            // read so that the reversal matches what was actually reserved.
            if (item?.Id > 0)
            {
                itemAtual = new VendaItemDal(conexao).Carregar(item.Id, CargaBusca.Simples);
            }
            // The old reservation is reversed in full before the new one is posted, so edits net
            // out: stored active 10 with 2 delivered reserved 8; new active 12 posts -8 and then
            // +10.
            if (itemAtual != null) Desreservar(itemAtual, "Reserva de estoque", conexao);

            // salvar item
            item.Venda = venda;

            // The item is saved before the movement is built because the movement's Id2 is read
            // from item.Id.
            new VendaItemDal(conexao).Salvar(item);

            // validar e salvar movimentação
            var movimentacao = new EstoqueMovimentacao
            {
                IdEmpresa = item.Venda.IdEmpresa,
                Usuario = Sessao.Current.Acesso.Usuario,
                Deposito = item.Deposito,
                Produto = item.IsTinta ? item.BaseTinta : item.Produto,
                Lote = item.Lote,
                Origem = "Venda-Itens",
                Operacao = "Reservar estoque",
                Id1 = item.Venda.Id,
                Id2 = item.Id,
                Reservado = (item.Deposito?.Id > 0) ? (item.QuantidadeAtiva - item.QuantidadeEntregue) : 0, // Efeito: +reservado (Sai de disponível, nao altera em estoque)
                Descricao = $"Venda {item.Venda.IdEmpresa:D3}/{item.Venda.Id:N0}",
            };

            // Reservado is active minus delivered when a depot is set, otherwise 0. Only a
            // positive amount is posted, so order items without a depot and fully delivered items
            // post nothing; for example, active 10 with 4 delivered reserves 6.
            if (movimentacao.Reservado > 0) EstoqueMovimentacaoBll.Salvar(movimentacao, conexao);

            // atendimentos de encomendas
            if (itemAtual != null && itemAtual.Deposito?.Id > 0 && (item.Deposito == null || item.Deposito.Id == 0)) // Efeito: +estoque (Entra em estoque e em reservado ao mesmo tempo, ou seja, n altera disponível) | +reservado
            {
                // This branch runs when the stored item had a depot and the new one has none,
                // which turns a stock item into an order item. A partly delivered item cannot
                // switch and must be split first.
                if (itemAtual.QuantidadeEntregue > 0)
                {
                    throw new ArgumentException("O item já teve entrega, não é possível transforma-lo em encomenda. Por favor, divida o item.");
                }
                // These lines clear the stock and fulfilment fields so the item restarts as an
                // unfulfilled order, and the item is then passed to the DAL's AtenderEncomenda
                // call.
                item.CustoEncomenda = 0;
                item.Deposito = null;
                item.Lote = null;
                item.QuantidadeEncomendaAtendido = 0;
                item.QuantidadeEncomendaComprado = 0;

                new VendaItemDal(conexao).AtenderEncomenda(item);

                // liberar pedidos de compra ligados ao item
                foreach (var pedidoItem in new CompraPedidoItemDal(conexao).Listar(null, null, null, item, null, null, null, null, null, CargaBusca.Simples))
                {
                    // Each purchase-order item listed for this sale item is detached from it,
                    // because the item's purchased and fulfilled counts were just reset to zero.
                    new CompraPedidoItemDal(conexao).DeslikarVendaItem(pedidoItem);
                }

            }
        }

        /// <summary>
        /// Seta item para cancelado.
        /// Se houver valor entregue, altera para retirada
        /// </summary>
        /// <param name="item"></param>
        public static void Excluir(VendaItem item, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction) throw new ArgumentException("A conexão deve estar aberta e transacionando");

            // The stored row, not the caller's object, drives the release, so stale in-memory
            // quantities or depot do not change how much reservation is returned; an unknown Id
            // throws before anything is posted.
            var consistencia = new VendaItemDal(conexao).Carregar(item.Id, CargaBusca.Simples);
            if (consistencia == null)
            {
                throw new ArgumentException($"Id #{item.Id:N0} não encontrado para exclusão");
            }

            // Releases active minus delivered before the row is handled by the DAL; already
            // delivered quantity is not returned to stock.
            Desreservar(consistencia, "Exclusão", conexao);


            new VendaItemDal(conexao).Excluir(item.Id);
        }

        public static void Retirar(VendaItem item, Conexao conexao)
        {

            if (conexao == null || !conexao.InTransaction) throw new ArgumentException("A conexão deve estar aberta e transacionando");
            // Only items flagged as pickup are accepted. The reservation is released first and the
            // pending-delivery balance is then taken from real stock, so the available quantity
            // does not change overall.
            if (!item.IsRetirada) throw new ArgumentException($"O item #{item.Id:N0} não está marcado como retirada");

            // The caller's object is used here, not a reload, so its depot, lot and quantities
            // must match what was reserved.
            Desreservar(item, "Retirada", conexao);

            // movimentação
            var movimentacao = new EstoqueMovimentacao
            {
                IdEmpresa = item.Venda.IdEmpresa,
                Usuario = Sessao.Current.Acesso.Usuario,
                Deposito = item.Deposito,
                Produto = item.IsTinta ? item.BaseTinta : item.Produto,
                Lote = item.Lote,
                Origem = "Venda-Itens",
                Operacao = "Retirada",
                Id1 = item.Venda.Id,
                Id2 = item.Id,
                Estoque = -item.SaldoEntregaPendente, // Efeito: -estoque (Consome estoque real, disponível n altera)
                Descricao = $"Venda {item.Venda.IdEmpresa:D3}/{item.Venda.Id:N0}",
            };
            // Estoque is the negative of SaldoEntregaPendente; for example, pending 6 posts -6.
            EstoqueMovimentacaoBll.Salvar(movimentacao, conexao);

            // quantidade entregue
            item.QuantidadeEntregue += movimentacao.Estoque.ForcaPositivo();
            // The quantity of the posted movement is added to what was already delivered.
            new VendaItemDal(conexao).AlterarQuantidadeEntregue(item);
        }


        /// <summary>
        /// Divide o item em 2 itens com os saldos informados.
        ///  - Ajusta estoque,
        ///  - Divide proporcionalmente Frete, Desconto, Acrescimo
        ///  - Se o item tiver QuantidadeEncomendaComprado > 0 divide o item no pedido de compra (CompraPedidoItem) se possível
        ///    se não for possível, enviar uma notificação
        /// </summary>
        /// <param name="item"></param>
        /// <param name="quantidadenovo"></param>
        public static VendaItem Dividir(VendaItem item, decimal quantidadenovo, bool atendernovo, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction) throw new ArgumentException("A conexão deve estar aberta e transacionando");

            // The split works on the stored item, and the product is reloaded separately for its
            // Nome and Id in the notification text.
            var itematual = new VendaItemDal(conexao).Carregar(item.Id, CargaBusca.Simples);
            itematual.Produto = new ProdutoDal(conexao).Carregar(item.Produto.Id, CargaBusca.Simples);
            var venda = new VendaDal(conexao).Carregar(itematual.Venda.IdEmpresa, itematual.Venda.Id, CargaBusca.Grade);
            if (!venda.IsVenda || !venda.IsFaturado) throw new ArgumentException("Só é possível dividir itens de VENDAS faturadas");
            if (!itematual.EntregaPendente) throw new ArgumentException("Só é possível dividir itens com entrega pendênte");

            // Definindo valores
            var fretenovo = itematual.Frete;
            // The original frete, desconto and acréscimo are kept so the new item can take the
            // remainder, which keeps the two items' sum equal to the original after rounding.
            var descontonovo = itematual.Desconto;
            var acrescimonovo = itematual.Acrescimo;

            // quantidades e proporcionais
            var quantidadeatual = itematual.Quantidade;

            // A quantidadenovo equal to or above the current quantity leaves zero or less, which
            // Validar inside Salvar rejects by throwing.
            itematual.Quantidade -= quantidadenovo;
            // Each amount is scaled by remaining/original quantity and rounded with Arredondar(2).
            // For example, frete 10 over quantity 3, moving 1, keeps 10×2/3 here, and the new item
            // later takes 10 minus what remains, so nothing is lost to rounding.
            itematual.Frete = (itematual.Frete * itematual.Quantidade / quantidadeatual).Arredondar(2);

            itematual.Desconto = (itematual.Desconto * itematual.Quantidade / quantidadeatual).Arredondar(2);
            itematual.Acrescimo = (itematual.Acrescimo * itematual.Quantidade / quantidadeatual).Arredondar(2);
            // Saving the reduced item first reverses its old reservation and then reserves only
            // the remaining quantity. Passing false skips the suspended-product and
            // promotion-presence checks.
            Salvar(itematual, venda, conexao, false);

            // The new item starts as a copy of the already reduced item. Id 0 marks it as new, and
            // the delivered, returned, cancelled and fulfilment counts restart at zero.
            var itemnovo = new VendaItem(itematual);
            itemnovo.Id = 0;
            itemnovo.Frete = fretenovo - itematual.Frete;
            itemnovo.Desconto = descontonovo - itematual.Desconto;
            itemnovo.Acrescimo = acrescimonovo - itematual.Acrescimo;
            itemnovo.Quantidade = quantidadenovo;
            itemnovo.QuantidadeCancelada = 0;
            itemnovo.QuantidadeDevolvida = 0;
            itemnovo.QuantidadeEntregue = 0;
            itemnovo.QuantidadeEncomendaAtendido = 0;
            itemnovo.QuantidadeEncomendaComprado = 0;
            itemnovo.IsRetirada = false;
            // The new item is an order item with no depot, so Salvar posts no reservation for it
            // and Validar does not demand a depot. IsRetirada must be false because a sale item
            // cannot be both pickup and order.
            itemnovo.Encomenda = true;

            itemnovo.Deposito = null;
            itemnovo.Lote = String.Empty;
            Salvar(itemnovo, venda, conexao, false);

            // Divisão no CompraPedidoItem
            if (itematual.QuantidadeEncomendaComprado > 0)
            {
                // Lists the pending purchase-order items linked to the current item, newest Id
                // first. The first one whose pending fulfilment covers the new quantity is split.
                var cpis = new CompraPedidoItemDal(conexao).Listar(null, null, null, itematual, null, null, null, false, CompraPedidoStatus.Pendente, CargaBusca.Completa)
                    .OrderByDescending(i => i.Id).ToList();
                var atendido = false;
                foreach (var cpi in cpis)
                {
                    if (cpi.QuantidadePendenteAtendimento >= itemnovo.Quantidade)
                    {
                        // The same remainder technique is applied to the purchase item: its
                        // original totals are snapshotted, the five amounts are scaled to the
                        // reduced quantity, and the new line takes the differences.
                        quantidadeatual = cpi.Quantidade;
                        fretenovo = cpi.Frete;
                        descontonovo = cpi.Desconto;
                        var adicionaisnovo = cpi.Adicionais;
                        var icmsstnovo = cpi.IcmsSt;
                        var ipinovo = cpi.Ipi;

                        cpi.Quantidade -= itemnovo.Quantidade;
                        cpi.Frete = (cpi.Frete * cpi.Quantidade / quantidadeatual).Arredondar(2);
                        cpi.Desconto = (cpi.Desconto * cpi.Quantidade / quantidadeatual).Arredondar(2);
                        cpi.Adicionais = (cpi.Adicionais * cpi.Quantidade / quantidadeatual).Arredondar(2);
                        cpi.IcmsSt = (cpi.IcmsSt * cpi.Quantidade / quantidadeatual).Arredondar(2);
                        cpi.Ipi = (cpi.Ipi * cpi.Quantidade / quantidadeatual).Arredondar(2);

                        CompraPedidoItemBll.Salvar(cpi, conexao, true);

                        // The split-off purchase line gets the remainders, is linked to the new
                        // sale item with Id 0, and starts with nothing fulfilled.
                        var novo = new CompraPedidoItem(cpi);
                        novo.Id = 0;
                        novo.VendaItem = itemnovo;
                        novo.Quantidade = itemnovo.Quantidade;
                        novo.QuantidadeAtendido = 0;
                        novo.IsAtendido = false;
                        novo.Frete = fretenovo - cpi.Frete;
                        novo.Desconto = descontonovo - cpi.Desconto;
                        novo.Adicionais = adicionaisnovo - cpi.Adicionais;
                        novo.IcmsSt = icmsstnovo - cpi.IcmsSt;
                        novo.Ipi = ipinovo - cpi.Ipi;

                        if (atendernovo)
                        {
                            novo.VendaItem = itemnovo;
                        }
                        CompraPedidoItemBll.Salvar(novo, conexao, true);
                        atendido = true;
                        // At most one purchase-order item is split, and the loop stops at the
                        // first match.
                        break;
                    }
                }

                // When no linked purchase item had enough pending quantity, nothing is adjusted. A
                // notification with Permissao 1002 then records both item ids and the split
                // quantity.
                if (!atendido)
                {
                    var notificacao =
                        new Notificacao
                        {
                            Empresa = Sessao.Current.Acesso.Empresa,
                            Usuario = Sessao.Current.Acesso.Usuario,
                            Tipo = NotificacaoTipo.Notificacao,
                            Permissao = 1002,
                            Origem = "Venda-Itens",
                            Id1 = itematual.Id,
                            Id2 = itemnovo.Id,
                            Titulo = "Pedido de compra - Quebra na quantidade",
                            Descricao = $"O item #{itematual.Id:N0}, produto {itematual.Produto.Id}, da venda {itematual.Venda.Id:N0} da empresa {itematual.Venda.IdEmpresa:D3} teve sua quantidade quebrada em {itemnovo.Quantidade:N4}.{Environment.NewLine}" +
                                        $"O item original tinha pedido de compra ligado e não foi possível ajustar o pedido de compra para as novas quantidades."
                        };
                    new NotificacaoDal(conexao).Salvar(notificacao);
                }
            }

            // A notification describing the split is written in every case, whether or not
            // purchase items were involved.
            var sb = new StringBuilder();
            sb.AppendLine($"O item #{itematual.Id} foi dividido.");
            sb.AppendLine($"Trata-se do produto \"{itematual.Produto.Nome}\" (Id:{itematual.Produto.Id})");
            sb.AppendLine($"na venda {itematual.Venda.IdEmpresa:000}/{itematual.Venda.Id} realizada em {itematual.Venda.DataHora:dd/MM/yyyy} para o cliente \"{itematual.Venda.Cliente.RazaoSocial}\".");
            sb.Append($"O novo item tem o id {itemnovo.Id:N0} com quantidade {itemnovo.Quantidade:N0}");
            var notificacaoNota = new Notificacao
            {
                Empresa = Sessao.Current.Acesso.Empresa,
                Usuario = Sessao.Current.Acesso.Usuario,
                Tipo = NotificacaoTipo.Notificacao,
                Permissao = 1002,
                Origem = "Venda-Itens",
                Id1 = itematual.Venda.Id,
                Id2 = itematual.Id,
                Titulo = "Divisão do item vendido",
                Descricao = sb.ToString()
            };
            new NotificacaoDal(conexao).Salvar(notificacaoNota);

            // The new item is returned so that callers such as AtenderEncomenda can pass it on.
            return itemnovo;
        }

        /// <summary>
        /// This is the non-throwing form: it logs the exception, copies its message (all collected
        /// rule lines) into resposta and returns false.
        /// </summary>
        public static bool Validar(this VendaItem item, Venda venda, Conexao conexao, bool isVendendoOrcando, ref string resposta)
        {
            try
            {
                Validar(item, venda, conexao, isVendendoOrcando);
                return true;
            }
            catch (Exception ex)
            {
                ex.GravarLog();
                resposta = ex.Message;
                return false;
            }
        }
        public static void Validar(this VendaItem item, Venda venda, Conexao conexao, bool isVendendoOrcando)
        {
            if (conexao == null) throw new ArgumentException("A conexão deve estar aberta");
            // Every rule appends to one StringBuilder instead of throwing, so the caller sees all
            // failures at once. Any exception, including database errors, is logged and rethrown.
            try
            {
                // dados da promoção
                PromocaoItem promocao = null;
                // The promotion is loaded only for items flagged EmPromocao, and a missing
                // promotion counts as an error only when isVendendoOrcando is true.
                if (item.EmPromocao)
                {
                    promocao = new PromocaoItemDal(conexao).Carregar(item.Produto);
                }

                var sb = new StringBuilder();

                if (item.Produto == null || item.Produto.Id == 0) sb.AppendLine("O produto não foi selecionado");
                if (item.ValorUnitario <= 0) sb.AppendLine("O valor unitário deve ser maior que zero");

                if (item.Desconto < 0) sb.AppendLine("O valor do desconto deve ser maior ou igual a zero");
                if (item.Frete < 0) sb.AppendLine("O valor do frete deve ser maior ou igual a zero");
                if (item.Acrescimo < 0) sb.AppendLine("O valor do acréscimo deve ser maior ou igual a zero");

                if (item.Total <= 0) sb.AppendLine("O valor total do item deve ser maior que zero");

                // Suspended products are rejected only when the flag is set, so Dividir, which
                // passes false, can save splits of suspended products.
                if (isVendendoOrcando)
                {
                    if (item.Produto != null && item.Produto.Status == StatusProduto.Suspenso) sb.AppendLine("O produto está suspenso, ou seja, não pode ser vendido ou orçado");
                }

                // A lot is required only for lot-tracked products sold from stock, and order items
                // may leave it empty.
                if (item.Produto != null && item.Produto.PossuiLote && item.Lote.IsNull() && !item.Encomenda) sb.AppendLine("O produto usa lote, não teve o lote preenchido e não é encomenda");

                if (!item.Encomenda)
                {
                    if (item.Deposito == null || item.Deposito.Id == 0) sb.AppendLine("O produto não é de encomenda, mas o depósito não foi selecionado");
                }

                if (venda.IsVenda && item.Encomenda && item.Produto != null && item.Produto.Status != StatusProduto.Ativo) sb.AppendLine("O produto é encomenda e o status, mas o status é \"" + item.Produto.Status.GetEnumDescription() + "\"");
                if (venda.IsVenda && item.Encomenda && item.Produto != null && item.Produto.Status != StatusProduto.Ativo) sb.AppendLine("O produto está com status diferente de \"Ativo\", logo não pode receber encomenda");

                if (venda.IsOrcamento && !item.Encomenda) sb.AppendLine("O produto não está como encomenda e se trata de um orçamento");
                if (venda.IsVenda && item.Encomenda && item.IsRetirada) sb.AppendLine("O produto não pode ser retirada e encomenda ao mesmo tempo");

                if (item.Quantidade <= 0) sb.AppendLine("A quantidade deve ser maior que zero");
                // The quantity must be an exact multiple of MultiploVenda: with multiple 0.5,
                // quantity 2.5 passes and 2.3 leaves 0.3 and fails. A MultiploVenda of zero makes
                // decimal % throw DivideByZeroException, which the catch logs and rethrows.
                if (item.Produto != null && item.Quantidade % item.Produto.MultiploVenda != 0) sb.AppendLine($"O multiplo da quantidade deve ser {item.Produto.MultiploVenda:N4}");

                // promocao
                if (item.EmPromocao)
                {
                    if (item.Desconto > 0) sb.AppendLine("Item em promoção não permite desconto");
                    if (isVendendoOrcando)
                    {
                        if (promocao == null) sb.AppendLine("Item em promoção, mas a promoção não foi informada na validação. Contate o adminstador do sistema");
                        if (venda.IsVenda && promocao != null && promocao.SomenteComEstoque && item.Encomenda) sb.AppendLine("A promoção é somente para itens em estoque e o produto foi marcado como encomenda");

                    }
                }

                if (!item.Encomenda && item.Deposito?.Id > 0)
                {

                    // This has a side effect: the item's Deposito is replaced by the stored depot,
                    // so its IdEmpresa and IsCentroDistribuicao are real values for the checks
                    // below.
                    item.Deposito = new DepositoDal(conexao).Carregar(item.Deposito.Id);
                    // A depot belonging to another company than the session's is accepted only for
                    // non-pickup reservations on a distribution-centre depot.
                    if (item.Deposito.IdEmpresa != Sessao.Current.Acesso.Empresa.Id)
                    {
                        if (item.IsRetirada) sb.AppendLine("Não é possível fazer retirada com estoque de outra empresa");
                        if (!item.Deposito.IsCentroDistribuicao) sb.AppendLine("Não é possível fazer fazer reserva de depósitos de outra empresa que não sejam depósitos centrais");
                    }
                }

                // According to the message, active means sold minus cancelled: quantity 10 with 2
                // cancelled gives 8, and delivering 9 fails.
                if (item.QuantidadeEntregue > item.QuantidadeAtiva) sb.AppendLine("A quantidade entregue não pode ser maior que a quantidade ativa (vendido - cancelado)");
                if (item.QuantidadeDevolvida > item.QuantidadeEntregue) sb.AppendLine("A quantidade devolvida não pode ser maior que a quantidade entregue");

                // Change rules compare against the stored row, and an Id not found in the database
                // skips them.
                if (item.Id > 0)
                {
                    var itemExistente = new VendaItemDal(conexao).Carregar(item.Id, CargaBusca.Simples);
                    if (itemExistente != null)
                    {
                        if (item.QuantidadeEntregue > 0)
                        {
                            // Comparing through ?. treats a missing depot as a null Id, so a null
                            // depot against one with Id 0 still counts as a change.
                            if (itemExistente?.Deposito?.Id != item.Deposito?.Id || itemExistente?.Lote != item.Lote)
                            {
                                sb.AppendLine("O produto já teve entrega, não é possível alterar o depósito/lote");
                                if (item.SaldoEntregaPendente > 0) sb.AppendLine("Faça uma divisão do saldo pendente de entrega para alterar o depósito ou lote");
                            }
                        }

                        if (item.IsTinta != itemExistente.IsTinta) sb.AppendLine("Não é possível alterar o campo \"É tinta\"");
                        if (item.BaseTinta?.Id != itemExistente.BaseTinta?.Id) sb.AppendLine("Não é possível alterar a base da tinta do item vendido");
                        if (venda.IsFaturado && item.IsRetirada != itemExistente.IsRetirada) sb.AppendLine("Não é possível alterar o campo \"Retirada\" do item quando a venda já está faturada");
                        if (venda.IsFaturado && item.EmPromocao != itemExistente.EmPromocao) sb.AppendLine("Não é possível alterar o campo \"Em promoção\" do item quando a venda já está faturada");
                        // Turning an order item back into a stock item is blocked once purchases
                        // were recorded against it.
                        if (itemExistente.Encomenda && !item.Encomenda && itemExistente.QuantidadeEncomendaComprado > 0)
                        {
                            sb.AppendLine("Existem atendimentos para esta encomenda.");
                        }
                    }
                }

                // Trim removes the trailing line break left by the last AppendLine before the text
                // becomes the exception message.
                var resultado = sb.ToString().Trim();
                if (!resultado.IsNull()) throw new ArgumentException(resultado);
            }
            catch (Exception ex)
            {
                ex.GravarLog();
                throw;
            }
        }

        public static void CalcularCarregando(VendaItem item)
        {

            PromocaoItem promocao = null;

            // Product, payment condition and promotion are refreshed on a short-lived connection
            // that is disposed before the calculation runs.
            using (var c = new Conexao())
            {
                item.Produto = new ProdutoDal(c).Carregar(item.Produto.Id, CargaBusca.Grade);
                item.Venda.CondicaoPagamento = new CondicaoPagamentoDal(c).Carregar(item.Venda.CondicaoPagamento.Id);
                promocao = new PromocaoItemDal(c).Carregar(item.Produto);
            }

            CalcularSemCarregar(item, promocao);
        }
        public static void CalcularSemCarregar(VendaItem item, PromocaoItem promocao)
        {
            // The tinta flag is copied from the product, and a tinta item must already carry a
            // BaseTinta, because every stock posting in this class uses the base instead of the
            // product.
            item.IsTinta = item.Produto.IsTinta;
            if (item.IsTinta)
            {
                if (item.BaseTinta == null || item.BaseTinta.Id == 0)
                {
                    throw new ArgumentException("O produto selecioando é uma tinta e a base da tinta não foi preenchida");
                }
            }

            // passando valores do cadastro do produto
            item.CustoCadastro = item.Produto.CustoFinal;
            // Catalogue prices, discount multiples and the packaging multiple are copied onto the
            // item, and UsarValorMultiploDesconto is reset to false on each recalculation.
            item.UsarValorMultiploDesconto = false;
            item.CadastroValorVendaPadrao = item.Produto.VendaValor;
            item.CadastroMultiploDescontoQuantidade = item.Produto.MultiploDescontoQuantidade;
            item.CadastroMultiploDescontoValorVenda = item.Produto.MultiploDescontoVendaValor;
            item.MultiploEmbalagemCadastro = item.Produto.MultiploVenda;

            // verificando promoção
            item.EmPromocao = promocao != null && promocao.Promocao.IsValida;
            // A stock-only promotion is dropped when the summed Saldo of the product's stock rows
            // is zero or negative; depots holding 3 and -3 sum to 0 and the item loses the
            // promotion.
            if (item.EmPromocao && promocao.SomenteComEstoque)
            {
                var saldo = 0m;
                using (var c = new Conexao())
                {
                    saldo = new EstoqueDal(c).Listar(item.Produto, CargaBusca.Simples).Sum(x => x.Saldo);
                }
                if (saldo <= 0)
                {
                    item.EmPromocao = false;
                }
            }
            // ValorPromocao is set from the promotion even when EmPromocao ended up false.
            item.ValorPromocao = promocao?.Valor ?? 0;

            // condição de pagamento com juros
            CondicaoPagamento condicaoPagamento = null;
            // The payment condition is loaded again on its own connection. Its Juros rate is
            // assigned to AliquotaJurosCondicao before ValorUnitario is read from ValorComJuros.
            using (var conexao = new Conexao())
            {
                condicaoPagamento = new CondicaoPagamentoDal(conexao).Carregar(item.Venda.CondicaoPagamento.Id);
            }
            item.AliquotaJurosCondicao = condicaoPagamento.Juros;
            item.ValorUnitario = item.ValorComJuros;

            // comissão do produto
            item.ProdutoComissao = item.Produto.ComissaoAliquota;

        }


        public static void AlterarQuantidadeComprado(long id, decimal quantidadeComprada, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction) throw new ArgumentException("A conexão deve estar aberta e transacionando");
            var vendaitem = new VendaItemDal(conexao).Carregar(id, CargaBusca.Simples);
            // Equal values return without a write. Only an increase is checked against
            // QuantidadeAtiva, and a decrease is written unchecked: with active 8 and current 5, 7
            // is stored, 9 throws and 3 is stored.
            if (vendaitem.QuantidadeEncomendaComprado == quantidadeComprada) return; // nada a fazer
            if (quantidadeComprada > vendaitem.QuantidadeEncomendaComprado)
            {
                if (quantidadeComprada > vendaitem.QuantidadeAtiva)
                {
                    throw new ArgumentException($"A quantidade comprada não pode ser maior que a quantidade ativa do item."
                         + Environment.NewLine + "Cheque a quantidade ativa (Quantidade - Cancelado) e a quantidade comprada."
                         + Environment.NewLine + $"Quantidade: {vendaitem.Quantidade:N4} Cancelado: {vendaitem.QuantidadeCancelada:N4} Comprado:{quantidadeComprada:N4}");
                }
            }

            new VendaItemDal(conexao).AlterarQuantidadeComprada(vendaitem.Id, quantidadeComprada);
        }

        /// <summary>
        /// Atendimento de compra pedido para item já salvo, carregar se necessário
        /// </summary>
        /// <param name="vendaitem"></param>
        /// <param name="conexao"></param>
        public static VendaItem AtenderEncomenda(VendaItem vendaitem, DfeItemCompraAtendimento atendimento, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction) throw new ArgumentException("A conexão deve estar aberta e transacionando");

            VendaItem divisao = null;

            // Quebrando item quando  tem atendimento maior que a encomenda
            if (vendaitem.SaldoEncomendaPendente > atendimento.QuantidadeAtendimento)
            {
                // When the pending order balance exceeds the received amount, Dividir moves the
                // received quantity into a new item and this item is reloaded. For example,
                // pending 10 with 4 received creates a new item of 4 and reduces this one's
                // Quantidade by 4.
                divisao = Dividir(vendaitem, atendimento.QuantidadeAtendimento, true, conexao);
                vendaitem = new VendaItemDal(conexao).Carregar(vendaitem.Id, CargaBusca.Simples);
            }


            // Fulfilment runs only if this item's pending balance covers the received amount;
            // otherwise nothing is written and the split item, or null, is returned.
            if (vendaitem.SaldoEncomendaPendente >= atendimento.QuantidadeAtendimento)
            {
                // atendimento
                vendaitem.Deposito = atendimento.Deposito;
                vendaitem.Lote = atendimento.Lote;
                vendaitem.QuantidadeEncomendaAtendido += atendimento.QuantidadeAtendimento;
                // Depot and lot come from the receipt, and the fulfilled count grows by the
                // received amount before the DAL write. A reservation for exactly that amount is
                // then posted, stamped with the session company's Id.
                new VendaItemDal(conexao).AtenderEncomenda(vendaitem);

                // reserva nova
                EstoqueMovimentacaoBll.Salvar(new EstoqueMovimentacao
                {
                    IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                    Usuario = Sessao.Current.Acesso.Usuario,
                    Deposito = vendaitem.Deposito,
                    Produto = vendaitem.IsTinta ? vendaitem.BaseTinta : vendaitem.Produto,
                    Lote = vendaitem.Lote,
                    Origem = "Venda-Itens",
                    Operacao = "Reservar estoque - Entrada de NFe",
                    Id1 = vendaitem.Venda.Id,
                    Id2 = vendaitem.Id,
                    Reservado = atendimento.QuantidadeAtendimento,
                    Descricao = $"Venda {vendaitem.Venda.IdEmpresa:D3}/{vendaitem.Venda.Id:N0}"
                }, conexao);


            }

            // Returns the split-off item, or null when no split happened.
            return divisao;

        }

        /// <summary>
        /// Remove reserva do item demonstrativa
        /// </summary>
        internal static void Desreservar(VendaItem item, string operacao, Conexao conexao)
        {
            // Salvar, Excluir and Retirar share this method, and operacao becomes the movement's
            // Operacao text so each release is labelled by its cause.
            if (conexao == null || !conexao.InTransaction) throw new ArgumentException("A conexão deve estar aberta e transacionando");
            // movimentação
            var movimentacao = new EstoqueMovimentacao
            {
                IdEmpresa = item.Venda.IdEmpresa,
                Usuario = Sessao.Current.Acesso.Usuario,
                Deposito = item.Deposito,
                Produto = item.IsTinta ? item.BaseTinta : item.Produto,
                Lote = item.Lote,
                Origem = "Venda-Itens",
                Operacao = operacao,
                Id1 = item.Venda.Id,
                Id2 = item.Id,
                Reservado = -(item.QuantidadeAtiva - item.QuantidadeEntregue), // Efeito: -reservado (Entra em disponível, n altera estoque)
                Descricao = $"Venda {item.Venda.IdEmpresa:D3}/{item.Venda.Id:N0}",
            };
            // Posts the negation of active minus delivered: active 8 with 3 delivered posts -5.
            // Items without a depot, which Salvar never reserves, and items with nothing
            // outstanding post nothing.
            if (item.Deposito?.Id > 0 && movimentacao.Reservado != 0)
            {
                EstoqueMovimentacaoBll.Salvar(movimentacao, conexao);
            }
        }




    }
}
