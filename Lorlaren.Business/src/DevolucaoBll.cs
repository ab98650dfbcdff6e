/*
 * Applies the business rules for returns (Devolucao): validating one, finalizing it inside the
 * caller's database transaction, and building one from a sale. Finalizar reloads the return,
 * requires it to be pending, reloads its items, then runs the stock, credit, commission and NFe
 * steps in that order before marking it Finalizado. Every finalize step uses the caller's Conexao
 * and refuses to run unless it is in a transaction, so their writes commit or roll back together
 * at the caller's decision. Several steps also read the current company and user from
 * Sessao.Current. FromVenda derives return lines from a sale's remaining quantities and returns
 * the object without saving it.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
    public static class DevolucaoBll
    {
        /// <summary>
        /// Wraps the throwing Validar as a bool plus message. On any exception, including a
        /// database failure during the pending-returns lookup, resposta receives the exception
        /// message and false is returned. On success resposta is left unchanged.
        /// </summary>
        public static bool Validar(this Devolucao devolucao, ref string resposta)
        {
            try
            {
                devolucao.Validar();
                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Collects every problem as one line in a StringBuilder and throws a single
        /// ArgumentException holding all of them. The pending-returns lookup is gated on the text
        /// collected so far, so it runs only after the client check, which guarantees Cliente is
        /// set. The item check runs in every case.
        /// </summary>
        public static void Validar(this Devolucao devolucao)
        {
            StringBuilder erros = new StringBuilder();
            if (devolucao.Cliente is null || devolucao.Cliente.Id == 0)
                erros.AppendLine("O cliente não foi selecionado");
            var erro = erros.ToString().Trim();
            // Excluding the return's own Id keeps an already saved pending return from blocking
            // its own revalidation.
            if (erro.IsNull())
                using (var conexao = new Conexao())
                    if (new DevolucaoDal(conexao).Listar(Sessao.Current.Acesso.Empresa, null, null, devolucao.Cliente, StatusDevolucao.Pendente).Exists(d => d.Id != devolucao.Id))
                        erros.AppendLine("O cliente selecionado já tem devoluções pendêntes. Finalize ou cancele as devoluções pendêntes antes de continuar");
            if (!devolucao.Itens.Any())
            {
                erros.AppendLine("A devolução deve ter ao menos um item");
            }
            // Rebuilt because the pending-returns lookup may have appended a message after the
            // first ToString.
            erro = erros.ToString().Trim();
            if (!erro.IsNull())
                throw new ArgumentException(erro);
        }

        /// <summary>
        /// The return is reloaded by company and id instead of trusting the passed object, so its
        /// status and items reflect the database. The status change runs last, so if any earlier
        /// step throws, the status update is never reached. Undoing the earlier writes is left to
        /// the caller's rollback.
        /// </summary>
        public static void Finalizar(Devolucao dev, Conexao conexao)
        {
            if (conexao is null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");
            Devolucao devolucao = new DevolucaoDal(conexao).Carregar(dev.IdEmpresa, dev.Id);
            if (!devolucao.IsPendente)
                throw new Exception("A devolução selecionada não está pendente");
            // The items are loaded with CargaBusca.Completa because the steps below read
            // VendaItem, Venda, Produto, Deposito and Lote from each item.
            devolucao.Itens = new DevolucaoItemDal(conexao).Listar(devolucao, null, null, null, null, null, null, null, CargaBusca.Completa);
            Finalizar_AjustarEstoque(devolucao, conexao);
            Finalizar_GerarCredito(devolucao, conexao);
            Finalizar_GerarComissoes(devolucao, conexao);
            Finalizar_GerarNFe(devolucao, conexao);
            new DevolucaoDal(conexao).AlterarStatus(devolucao.IdEmpresa, devolucao.Id, StatusDevolucao.Finalizado);
        }

        /// <summary>
        /// Writes negative commission entries that reverse what the sale paid. The rate is the sale
        /// item's ProdutoComissao when above zero, otherwise the person's own Comissao. Vendor
        /// entries share the rate across the sale's vendor count, while any other type gets the
        /// full rate. Example: item Total 200 at 5% with two vendors gives each vendor
        /// -(200*5/2/100) = -5.00, and a non-vendor gets -10.00. Amounts are summed per person
        /// across all items, so one entry is saved per person.
        /// </summary>
        public static void Finalizar_GerarComissoes(Devolucao devolucao, Conexao conexao)
        {
            if (conexao is null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");
            List<PessoaComissao> comissoes = new List<PessoaComissao>();

            foreach (DevolucaoItem item in devolucao.Itens)
            {
                VendaItem vendaItem = new VendaItemDal(conexao).Carregar(item.VendaItem.Id);
                Venda venda = new VendaDal(conexao).Carregar(item.VendaItem.Venda.IdEmpresa, item.VendaItem.Venda.Id);
                var comissionados = new VendaComissionadosDal(conexao).Listar(venda);
                // The vendor count is only divided by for a vendor entry, so it is at least one
                // whenever it is used.
                var comissionadosVendedor = comissionados.Where(v => v.Tipo == ComissionadoTipo.Vendedor);

                foreach (var pc in comissionados)
                {
                    // The person is reloaded to read the current Comissao rate used as the
                    // fallback.
                    pc.Pessoa = new PessoaDal(conexao).Carregar(pc.Pessoa.Id);
                    decimal comissao = vendaItem.ProdutoComissao > 0 ? vendaItem.ProdutoComissao : pc.Pessoa.Comissao;
                    PessoaComissao pessoaComissao = new PessoaComissao
                    {
                        Pessoa = pc.Pessoa,
                        Devolucao = devolucao,
                        DataHora = devolucao.DataHora,
                        Origem = $"Devolução",
                        Descricao = $"Devolução n. {devolucao.Id} de {devolucao.DataHora} do cliente {devolucao.Cliente.RazaoSocial} (Id: {devolucao.Cliente.Id})",
                        Valor = pc.Tipo == ComissionadoTipo.Vendedor ? -(item.Total * comissao / comissionadosVendedor.Count() / 100).Arredondar(2) : -(item.Total * comissao / 100).Arredondar(2)
                    };

                    //Verifica se já tem alguma comissão criada para a pessoa
                    if (!comissoes.Exists(c => c.Pessoa.Id == pessoaComissao.Pessoa.Id))
                        comissoes.Add(pessoaComissao);
                    else
                        comissoes.Find(c => c.Pessoa.Id == pessoaComissao.Pessoa.Id).Valor += pessoaComissao.Valor;
                }
            }

            // Each saved entry carries the description and date of the first item that created it.
            // Later items only add to its Valor.
            foreach (var item in comissoes)
            {
                PessoaComissaoBll.Salvar(item, conexao);
            }
        }
        /// <summary>
        /// Handles the two item kinds differently. A cancellation raises the sale item's cancelled
        /// quantity, handles custom orders (encomenda) and releases the reservation. A return
        /// (IsDevolucao) raises the returned quantity and adds Quantidade back as stock in the
        /// return item's own Deposito.
        /// </summary>
        public static void Finalizar_AjustarEstoque(Devolucao devolucao, Conexao conexao)
        {
            if (conexao is null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");
            foreach (var item in devolucao.Itens)
            {
                // A cancellation covers goods that were never delivered. The reservation is
                // released by a negative Reservado on the sale item's deposit, and only when that
                // deposit id is above zero. For tinted items, the base product is used instead of
                // the product.
                if (item.IsCancelamento)
                {
                    // Checked before anything is written for this item, because the sale id
                    // appears in the stock movement and notifications below.
                    if (item.VendaItem.Venda.Id == 0)
                        throw new ArgumentException($"Não foi possível determinar o número da venda de origem do item devolvido. Item {item.VendaItem.Id}, Produto: {item.VendaItem.Produto.Id}");
                    // New total is the already cancelled amount plus this line, e.g. 2 already
                    // cancelled + 3 now = 5.
                    new VendaItemDal(conexao).AlterarCancelamento(item.VendaItem.Id, item.VendaItem.QuantidadeCancelada + item.Quantidade);
                    if (item.VendaItem.Encomenda)
                    {
                        //Gerar um aviso de que a encomenda foi cancelada
                        Notificacao not = new Notificacao
                        {
                            Empresa = Sessao.Current.Acesso.Empresa,
                            Usuario = Sessao.Current.Acesso.Usuario,
                            Permissao = 1006,
                            Tipo = NotificacaoTipo.Notificacao,
                            Origem = $"Devolução",
                            Id1 = item.Devolucao.Id,
                            Id2 = item.Id,
                            Titulo = $"Produto encomendado e Cancelado/Devolvido",
                            Descricao = $"O produto {item.Produto.Id}-{item.Produto.Nome} era encomenda e está presente na devolução nº {devolucao.Id} " +
                                            $"do cliente {devolucao.Cliente.Id} - {devolucao.Cliente.NomeFantasia}.{Environment.NewLine}" +
                                            $"A venda original foi a nº {item.VendaItem.Venda.Id}, realizada em {item.VendaItem.Venda.DataHora:dd/MM/yyyy HH:mm}"
                        };
                        // This notification is saved through the same transaction, so it
                        // disappears on rollback.
                        new NotificacaoDal(conexao).Salvar(not);

                        //Procurar algum Pedido de Compra com o produto para tirar o Link
                        var items = new CompraPedidoItemDal(conexao).Listar(null, null, null, item.VendaItem, null, null, null, false, CompraPedidoStatus.Pendente);
                        // Walks the pending purchase-order lines linked to this sale item,
                        // subtracting each line's quantity from the cancelled amount. It stops at
                        // the first line that would take it below zero. Example: cancelling 5 with
                        // lines of 3 and 4 unlinks the first (2 left) and stops at the second
                        // (-2), leaving it linked. A line that brings it exactly to zero is
                        // unlinked.
                        decimal qtd = item.Quantidade;
                        foreach (var it in items)
                        {
                            qtd = qtd - it.Quantidade;
                            if (qtd < 0)
                                break;
                            //Notificar
                            Notificacao not1 = new Notificacao
                            {
                                Empresa = Sessao.Current.Acesso.Empresa,
                                Usuario = Sessao.Current.Acesso.Usuario,
                                Tipo = NotificacaoTipo.Notificacao,
                                Permissao = 1007,
                                Origem = $"Venda-Itens",
                                Id1 = item.VendaItem.Venda.Id,
                                Id2 = item.VendaItem.Id,
                                Titulo = $"Deslinkar venda-item do pedido de compra",
                                Descricao = $"Deslinkou #venda-item {item.VendaItem.Id}, da venda no. {item.VendaItem.Venda.Id:N0}/{item.VendaItem.Venda.IdEmpresa:D3}" +
                                            $"do pedido-item {it.Id}, pedido no. {it.Pedido.Id:N0}/{it.Pedido.IdEmpresa:D3}"
                            };
                            // One notification is saved per unlinked purchase-order line, just
                            // before that line's link is removed.
                            new NotificacaoDal(conexao).Salvar(not1);
                            ///Deslincar o itemd e venda do pedido
                            new CompraPedidoItemDal(conexao).DeslikarVendaItem(it);
                        }
                    }
                    /// Tirar a Reserva
                    if ((item.VendaItem?.Deposito?.Id ?? 0) > 0)
                        EstoqueMovimentacaoBll.Salvar(new EstoqueMovimentacao
                        {
                            IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                            Usuario = Sessao.Current.Acesso.Usuario,
                            Deposito = item.VendaItem.Deposito,
                            Produto = item.VendaItem.IsTinta ? item.VendaItem.BaseTinta : item.VendaItem.Produto,
                            Lote = item.Lote,
                            Origem = $"Venda-Itens",
                            Operacao = "Cancelamento",
                            Id1 = item.VendaItem.Venda.Id,
                            Id2 = item.VendaItem.Id,
                            Reservado = -item.Quantidade,
                            Descricao = $"Devolução {item.Devolucao.IdEmpresa:D3}/{item.Devolucao.Id:N0}"
                        }, conexao);

                }
                else if (item.IsDevolucao)
                {
                    //Marcar a devolução no item da venda
                    new VendaItemDal(conexao).AlterarDevolucao(item.VendaItem.Id, item.VendaItem.QuantidadeDevolvida + item.Quantidade);
                    //Movimentar o estoque de acordo com o depósito do item
                    EstoqueMovimentacaoBll.Salvar(new EstoqueMovimentacao
                    {
                        IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                        Usuario = Sessao.Current.Acesso.Usuario,
                        Deposito = item.Deposito,
                        Produto = item.Produto,
                        Lote = item.Lote,
                        Origem = $"Venda-Itens",
                        Operacao = "Devolução",
                        Id1 = item.VendaItem.Venda.Id,
                        Id2 = item.VendaItem.Id,
                        Estoque = item.Quantidade,
                        Descricao = $"Devolução {item.Devolucao.IdEmpresa:D3}/{item.Devolucao.Id:N0}"
                    }, conexao);
                }
            }
        }

        /// <summary>
        /// Creates one credit for the whole return Total in favour of the client. Salvar must run
        /// before LinkarDevolucao, because the link uses credito.Id.
        /// </summary>
        public static void Finalizar_GerarCredito(Devolucao devolucao, Conexao conexao)
        {
            if (conexao is null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");
            PessoaCredito credito = new PessoaCredito
            {
                IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                Pessoa = devolucao.Cliente,
                Tipo = FaturaTipo.ContasReceber,
                Valor = devolucao.Total,
                Descricao = $"Credíto gerado automáticamente pela devolução {devolucao.Id} da empresa {devolucao.IdEmpresa}",
                Devolucao = devolucao
            };
            new PessoaCreditoDal(conexao).Salvar(credito);
            new PessoaCreditoDal(conexao).LinkarDevolucao(credito.Id, devolucao);
        }

        /// <summary>
        /// Issues a fiscal document only if at least one item comes from a sale flagged IsFiscal.
        /// The loop stops at the first such sale, and one document covers the whole return,
        /// non-fiscal items included.
        /// </summary>
        public static void Finalizar_GerarNFe(Devolucao devolucao, Conexao conexao)
        {
            if (conexao is null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");
            bool fiscal = false;
            foreach (var item in devolucao.Itens)
            {
                // The sale item and sale are reloaded from the database, so the IsFiscal flag
                // reflects the stored sale.
                VendaItem vi = new VendaItemDal(conexao).Carregar(item.VendaItem.Id);
                if (new VendaDal(conexao).Carregar(vi.Venda.IdEmpresa, vi.Venda.Id).IsFiscal)
                {
                    fiscal = true;
                    break;
                }
            }
            if (fiscal)
                DfeBll.Novo(devolucao, conexao, true);
        }

        /// <summary>
        /// Each sale item with QuantidadeAtiva above zero can produce up to two lines, both priced
        /// at TotalUnitario. One is a cancellation for the undelivered balance. The other is a
        /// return for delivered minus already returned. Example: SaldoEntregaPendente 3,
        /// QuantidadeEntregue 6, QuantidadeDevolvida 2 gives a cancellation of 3 and a return of 4.
        /// </summary>
        public static Devolucao FromVenda(Venda venda, Conexao conexao)
        {
            Venda vd = new VendaDal(conexao).Carregar(venda.IdEmpresa, venda.Id);
            Devolucao devolucao = new Devolucao
            {
                IdEmpresa = vd.IdEmpresa,
                Cliente = vd.Cliente,
                Observacao = $"Devolução gerada de forma automatizada com base na venda \"{vd.IdEmpresa:D3}/{vd.Id:N0}\""
            };
            vd.Itens = new VendaItemDal(conexao).Listar(venda: vd);
            foreach (var item in vd.Itens.Where(i => i.QuantidadeAtiva > 0))
            {
                // Sets the back-reference so later steps reading item.VendaItem.Venda (sale id,
                // company, date) get the loaded sale.
                item.Venda = vd;
                if (item.SaldoEntregaPendente > 0)
                {
                    // The cancellation line has no Deposito. Finalizing releases the reservation
                    // through the sale item's own deposit instead.
                    DevolucaoItem devIt = new DevolucaoItem
                    {
                        Devolucao = devolucao,
                        VendaItem = item,
                        Produto = item.Produto,
                        Lote = item.Lote,
                        Deposito = null,
                        Tipo = TipoDevolucaoItem.Cancelamento,
                        Quantidade = item.SaldoEntregaPendente,
                        ValorUnitario = item.TotalUnitario
                    };
                    devolucao.Itens.Add(devIt);
                }
                if (item.QuantidadeEntregue > item.QuantidadeDevolvida)
                {
                    // The return line takes the sale item's deposit, which is where finalizing
                    // puts the stock back.
                    DevolucaoItem devIt = new DevolucaoItem
                    {
                        Devolucao = devolucao,
                        VendaItem = item,
                        Produto = item.Produto,
                        Lote = item.Lote,
                        Deposito = item.Deposito,
                        Tipo = TipoDevolucaoItem.Devolucao,
                        Quantidade = item.QuantidadeEntregue - item.QuantidadeDevolvida,
                        ValorUnitario = item.TotalUnitario
                    };
                    devolucao.Itens.Add(devIt);
                }
            }

            // An empty result means every active quantity was already delivered-and-returned or
            // has no pending balance. Throwing here stops an itemless return from being created.
            if (!devolucao.Itens.Any())
            {
                throw new ArgumentException("A devolução não gerou nenhum item, provavelmente a venda já foi toda devolvida ou cancelada");
            }
            return devolucao;
        }
    }
}
