/*
 * Exercises the sale workflow against the shared database fixture. Each test builds an unsaved
 * Venda with NovaVenda and prices lines with NovoItem as the sale screen would. It then runs
 * VendaBll and VendaItemBll for installments, saving, stock reservation, pickup, delivery, order
 * fulfilment, cancellation and deletion, and reads the results back through the Dal classes. Stock
 * effects are measured in the fixture's single deposit. Calls that move stock or cancel run
 * between StartTransaction and Commit on the test's own Conexao, while VendaBll.Salvar is called
 * without one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Business.Tests
{
    /// <summary>A sale through the calls Venda_ViewModel makes: item price, validation, installments, reservation, pickup, cancel.</summary>
    [Collection("Database")]
    public sealed class VendaTests
    {
        /// <summary>
        /// Shared fixture supplying the company, client, payment form, city and deposit used by
        /// every sale here.
        /// </summary>
        readonly DatabaseFixture _db;
        public VendaTests(DatabaseFixture db) { _db = db; }

        /// <summary>
        /// Builds a sale for the fixture's client but does not save it; only the client address is
        /// written to the database. The client is also added as the sale's seller, so every sale
        /// made here starts with one commissioned person. Delivery is forecast 30 days out.
        /// </summary>
        Venda NovaVenda(Conexao cx, CondicaoPagamento condicao)
        {
            var endereco = new PessoaEndereco { IdPessoa = _db.Cliente.Id, Endereco = new Endereco { Logradouro = "Rua A", Numero = "1", Bairro = "Centro", Cep = "01001000", Cidade = _db.Cidade } };
            new PessoaEnderecoDal(cx).Salvar(endereco);
            var venda = new Venda
            {
                IdEmpresa = _db.Empresa.Id, Tipo = TipoVenda.Venda, Cliente = _db.Cliente, ClienteEndereco = endereco,
                FormaCobranca = _db.Forma, CondicaoPagamento = condicao, PrevisaoEntrega = DateTime.Today.AddDays(30),
            };
            venda.Comissionados.Add(new VendaComissionado { Venda = venda, Pessoa = _db.Cliente, Tipo = ComissionadoTipo.Vendedor });
            return venda;
        }

        /// <summary>The item as the sale window adds it: priced from the product, its promotion and the payment condition.</summary>
        VendaItem NovoItem(Venda venda, Produto produto, decimal quantidade, Produto baseTinta = null)
        {
            VendaItem item;
            PromocaoItem promocao;
            // Product, promotion and unit are loaded on a separate short-lived connection, and
            // pricing then runs on those objects without touching the database.
            using (var cx = new Conexao())
            {
                var p = new ProdutoDal(cx).Carregar(produto.Id);
                promocao = new PromocaoItemDal(cx).Carregar(p);
                item = new VendaItem { Venda = venda, Produto = p, UnidadeMedida = new UnidadeMedidaDal(cx).Carregar(p.UnidadeMedida.Id), BaseTinta = baseTinta };
            }
            // Pricing runs before Quantidade is set, so the unit value and cost come only from the
            // product, its promotion and the sale's condition; the quantity is applied afterwards.
            VendaItemBll.CalcularSemCarregar(item, promocao);
            item.Quantidade = quantidade;
            item.Deposito = _db.Deposito;
            return item;
        }

        /// <summary>
        /// Reserved quantity of the product in the fixture deposit, or 0 when no stock row exists
        /// yet.
        /// </summary>
        decimal Reservado(Conexao cx, Produto produto) => new EstoqueDal(cx).Carregar(produto, _db.Deposito, null)?.Reservado ?? 0;

        [Fact]
        public void Venda_ItemComJurosDaCondicao_FaturasSomamOTotalEReservaERetiradaMovemOEstoque()
        {
            using var cx = new Conexao();
            var produto = _db.NovoProduto(cx);
            _db.Entrada(cx, produto, 10);
            var venda = NovaVenda(cx, _db.NovaCondicao(cx, "30.60.90", juros: 3));

            var item = NovoItem(venda, produto, 1);
            // The condition's 3% interest is built into the unit price: 10.30 corresponds to a
            // price of 10 raised by 3%.
            Assert.Equal(10.30m, item.ValorUnitario);
            Assert.Equal(6m, item.CustoCadastro);
            item.Validar(venda, cx, true);
            venda.Itens.Add(item);

            VendaBll.CalcularFaturas(venda, cx);
            // The '30.60.90' condition gives three installments: 10.30 / 3 = 3.4333, so the first
            // two are 3.43 and the last takes the remainder, 10.30 − 6.86 = 3.44, keeping the sum
            // equal to the total.
            Assert.Equal(new[] { 3.43m, 3.43m, 3.44m }, venda.Faturas.Select(f => f.Valor));
            Assert.Equal(new short[] { 1, 2, 3 }, venda.Faturas.Select(f => f.Parcela));
            // The last installment falls due 90 days from today, matching the condition's last
            // term.
            Assert.Equal(DateTime.Today.AddDays(90), venda.Faturas.Last().Vencimento);
            Assert.Equal(venda.Total, venda.TotalFaturas);
            VendaBll.Salvar(venda);
            // The saved installments, read back in parcel order, match the computed ones.
            Assert.Equal(new[] { 3.43m, 3.43m, 3.44m }, new VendaFaturaDal(cx).Listar(venda).OrderBy(f => f.Parcela).Select(f => f.Valor));
            // Saving reserves the sold quantity, 1 unit, both in the stock row and in the item's
            // reserved balance.
            Assert.Equal(1m, Reservado(cx, produto));
            Assert.Equal(1m, Assert.Single(VendaItemBll.GetSaldoReservado(item, cx)).Reservado);

            // Marking the item as picked up and calling Retirar inside a transaction turns the
            // reservation into an exit: stock goes from 10 to 9, reserved from 1 to 0, and
            // delivered to 1.
            item.IsRetirada = true;
            cx.StartTransaction();
            VendaItemBll.Retirar(item, cx);
            cx.Commit();
            var estoque = new EstoqueDal(cx).Carregar(produto, _db.Deposito, null);
            Assert.Equal(9m, estoque.Quantidade);
            Assert.Equal(0m, estoque.Reservado);
            Assert.Equal(1m, new VendaItemDal(cx).Carregar(item.Id, CargaBusca.Simples).QuantidadeEntregue);
        }

        [Fact]
        public void VendaItemBll_Retirar_SomaOPendenteAoJaEntregue()
        {
            using var cx = new Conexao();
            var produto = _db.NovoProduto(cx);
            _db.Entrada(cx, produto, 10);
            var venda = NovaVenda(cx, _db.NovaCondicao(cx, "0"));
            var item = NovoItem(venda, produto, 3);
            venda.Itens.Add(item);
            VendaBll.CalcularFaturas(venda, cx);
            VendaBll.Salvar(venda);

            // One unit goes on a delivery run, and the rest is picked up.
            cx.StartTransaction();
            // One of the 3 units is delivered through a delivery-run item, and Retirar then
            // handles the rest. The pickup adds the 2 still pending to the 1 already delivered, so
            // delivered ends at 3 and stock at 10 − 3 = 7.
            RomaneioEntregaItemBll.Entregar(new RomaneioEntregaItem { Romaneio = new RomaneioEntrega { IdEmpresa = venda.IdEmpresa }, VendaItem = item, Quantidade = 1 }, item, cx);
            item.IsRetirada = true;
            VendaItemBll.Retirar(item, cx);
            cx.Commit();
            Assert.Equal(3m, new VendaItemDal(cx).Carregar(item.Id, CargaBusca.Simples).QuantidadeEntregue);
            Assert.Equal(7m, new EstoqueDal(cx).Carregar(produto, _db.Deposito, null).Quantidade);
        }

        [Fact]
        public void VendaItemBll_AtenderEncomendaDeTinta_ReservaABaseQueAExclusaoLibera()
        {
            using var cx = new Conexao();
            var baseTinta = _db.NovoProduto(cx);
            _db.Entrada(cx, baseTinta, 5);
            var tinta = _db.NovoProduto(cx);
            // Only the base, passed to NovoItem as BaseTinta, is expected to be reserved; the tint
            // product itself never is.
            tinta.SherwinTipo = ProdutoTipoSherwinWilliams.SimTinta;
            new ProdutoDal(cx).Salvar(tinta);
            var venda = NovaVenda(cx, _db.NovaCondicao(cx, "0"));
            var item = NovoItem(venda, tinta, 2, baseTinta);
            item.Encomenda = true;
            // An ordered item carries no deposit here; the deposit arrives with the fulfilment
            // record given to AtenderEncomenda.
            item.Deposito = null;
            venda.Itens.Add(item);
            VendaBll.CalcularFaturas(venda, cx);
            VendaBll.Salvar(venda);

            cx.StartTransaction();
            // Fulfilling 2 units of the order from the fixture deposit reserves 2 of the base.
            // Deleting the item then releases them, leaving 0 for both products.
            VendaItemBll.AtenderEncomenda(item, new DfeItemCompraAtendimento { Deposito = _db.Deposito, QuantidadeAtendimento = 2 }, cx);
            cx.Commit();
            Assert.Equal(2m, Reservado(cx, baseTinta));

            cx.StartTransaction();
            VendaItemBll.Excluir(item, cx);
            cx.Commit();
            Assert.Equal(0m, Reservado(cx, baseTinta));
            Assert.Equal(0m, Reservado(cx, tinta));
        }

        [Fact]
        public void VendaItem_EmPromocao_UsaOPrecoDaPromocaoSoComEstoqueQuandoPedido()
        {
            using var cx = new Conexao();
            var comEstoque = _db.NovoProduto(cx);
            var semEstoque = _db.NovoProduto(cx);
            _db.Entrada(cx, comEstoque, 5);
            // The promotion runs from yesterday to tomorrow, so today falls inside it.
            var promocao = new Promocao { Nome = DatabaseFixture.Unico("Promocao"), Inicio = DateTime.Today.AddDays(-1), Fim = DateTime.Today.AddDays(1) };
            new PromocaoDal(cx).Salvar(promocao);
            foreach (var p in new[] { comEstoque, semEstoque })
                new PromocaoItemDal(cx).Salvar(new PromocaoItem { Promocao = promocao, Produto = p, Valor = 8m, SomenteComEstoque = true });
            var venda = NovaVenda(cx, _db.NovaCondicao(cx, "0", juros: 10));

            var item = NovoItem(venda, comEstoque, 1);
            Assert.True(item.EmPromocao);
            // The condition's 10% goes on top of the promotional price: 8 × 1.10 = 8.80.
            Assert.Equal(8.80m, item.ValorUnitario);
            item.Validar(venda, cx, true);

            // Any discount on a promotional item makes the throwing Validar reject it.
            item.Desconto = 1;
            var comDesconto = Assert.Throws<ArgumentException>(() => item.Validar(venda, cx, true));
            Assert.Equal("Item em promoção não permite desconto", comDesconto.Message);

            var semSaldo = NovoItem(venda, semEstoque, 1);
            // Without stock the promotion does not apply, and the regular price carries the
            // condition's 10%, giving 11.00.
            Assert.False(semSaldo.EmPromocao);
            Assert.Equal(11.00m, semSaldo.ValorUnitario);
        }

        [Fact]
        public void VendaItem_Validar_ListaCadaRegraQuebrada()
        {
            using var cx = new Conexao();
            var produto = _db.NovoProduto(cx, possuiLote: true, multiplo: 2);
            var venda = NovaVenda(cx, _db.NovaCondicao(cx, "0"));
            // The item is built to break five rules at once: negative freight, a lot-controlled
            // product that has no lot and is not an order, no deposit, quantity 3 not a multiple
            // of 2, and 4 delivered out of 3. The ref overload returns false and joins the
            // messages with NewLine in the order asserted.
            var item = new VendaItem { Venda = venda, Produto = new ProdutoDal(cx).Carregar(produto.Id), Quantidade = 3, ValorUnitario = 10, Frete = -1, QuantidadeEntregue = 4 };

            string resposta = null;
            Assert.False(item.Validar(venda, cx, true, ref resposta));
            Assert.Equal(new[]
            {
                "O valor do frete deve ser maior ou igual a zero",
                "O produto usa lote, não teve o lote preenchido e não é encomenda",
                "O produto não é de encomenda, mas o depósito não foi selecionado",
                $"O multiplo da quantidade deve ser {2m:N4}",
                "A quantidade entregue não pode ser maior que a quantidade ativa (vendido - cancelado)",
            }, resposta.Split(Environment.NewLine));

            // A quotation takes only items to order.
            venda.Tipo = TipoVenda.Orcamento;
            // With the sale turned into a quotation, a stocked item that is not an order is
            // refused with a single message. resposta is replaced on each call, not appended to.
            item = new VendaItem { Venda = venda, Produto = new ProdutoDal(cx).Carregar(_db.NovoProduto(cx).Id), Quantidade = 1, ValorUnitario = 10, Deposito = _db.Deposito };
            Assert.False(item.Validar(venda, cx, true, ref resposta));
            Assert.Equal("O produto não está como encomenda e se trata de um orçamento", resposta);

            // A sale line saved before a product was chosen.
            venda.Tipo = TipoVenda.Venda;
            // Deposit and Encomenda are both set, so the missing product is the only broken rule.
            item = new VendaItem { Venda = venda, Produto = null, Quantidade = 1, ValorUnitario = 10, Deposito = _db.Deposito, Encomenda = true };
            Assert.False(item.Validar(venda, cx, true, ref resposta));
            Assert.Equal("O produto não foi selecionado", resposta);
        }

        [Fact]
        public void Venda_Validar_CamposObrigatoriosConsumidorEMudancasProibidas()
        {
            // An empty quotation is validated with no previous version. The throwing overload
            // lists every missing field in one ArgumentException message, which is split here by
            // NewLine.
            var vazia = new Venda { Tipo = TipoVenda.Orcamento };
            var erro = Assert.Throws<ArgumentException>(() => vazia.Validar(null)).Message.Split(Environment.NewLine);
            Assert.Equal(new[]
            {
                "O ID interno da empresa não foi preenchido. Contate o adminstrador do sistema",
                "O cliente é obrigatório",
                "A forma de cobrança é obrigatória",
                "A condição de pagamento é obrigatória",
                "Informe ao menos um vendedor",
                "Informe ao menos um ítem",
                "O orçamento deve ter validade",
                "As faturas não foram definidas",
                "Selecione o endereço do cliente",
            }, erro);

            using var cx = new Conexao();
            var venda = NovaVenda(cx, _db.NovaCondicao(cx, "30"));
            venda.Itens.Add(NovoItem(venda, _db.NovoProduto(cx), 1));
            VendaBll.CalcularFaturas(venda, cx);
            // The consumer client lives in the global configuration, so it is swapped for the
            // fixture client here and restored in finally, keeping the original for other tests in
            // the collection.
            var consumidor = Configuracao.Current.ConfiguracaoVenda.ClienteConsumidor;
            try
            {
                // The consumer client buys only with a form paid at once.
                Configuracao.Current.ConfiguracaoVenda.ClienteConsumidor = _db.Cliente;
                string resposta = null;
                // The '30' condition is paid later, so selling to the consumer client with it
                // fails.
                Assert.False(venda.Validar(null, ref resposta));
                Assert.Equal("Não é possível vender à prazo para o cliente consumidor", resposta);
            }
            finally
            {
                Configuracao.Current.ConfiguracaoVenda.ClienteConsumidor = consumidor;
            }

            // A saved sale, once a sale and invoiced, can't go back to quotation nor lose its fiscal mark.
            venda.Id = 1;
            venda.Tipo = TipoVenda.Orcamento;
            // A validity date is given so the quotation's own required fields add no messages.
            venda.ValidadeOrcamento = DateTime.Today;
            var antes = new Venda { Tipo = TipoVenda.Venda, Status = StatusVenda.Faturado, IsFiscal = true };
            Assert.Equal(new[]
            {
                "Não é possível transformar uma VENDA em ORÇAMENTO",
                "Não é possível alterar uma venda faturada",
                "Não é permitido voltar a venda de PROGRAMADO para NÃO PROGRAMADO.",
            }, Assert.Throws<ArgumentException>(() => venda.Validar(antes)).Message.Split(Environment.NewLine));
        }

        [Fact]
        public void VendaBll_SalvarGuardaOsComissionados_CancelarLiberaAReservaEDeixaOsItensComoEncomenda()
        {
            using var cx = new Conexao();
            var produto = _db.NovoProduto(cx);
            _db.Entrada(cx, produto, 10);
            var venda = NovaVenda(cx, _db.NovaCondicao(cx, "0"));
            var vendedor = new Pessoa { RazaoSocial = DatabaseFixture.Unico("Vendedor"), NomeFantasia = "Vendedor", IsVendedor = true };
            new PessoaDal(cx).Salvar(vendedor);
            venda.Comissionados.Add(new VendaComissionado { Venda = venda, Pessoa = vendedor });
            var item = NovoItem(venda, produto, 4);
            venda.Itens.Add(item);
            VendaBll.CalcularFaturas(venda, cx);
            VendaBll.Salvar(venda);
            // Two people are commissioned: the client added by NovaVenda and the new seller.
            Assert.Equal(2, new VendaDal(cx).Carregar(venda.IdEmpresa, venda.Id).Comissionados.Count);
            // A seller taken off the sale is dropped on the next save.
            venda.Comissionados.RemoveAt(0);
            VendaBll.Salvar(venda);
            Assert.Equal(vendedor.Id, Assert.Single(new VendaDal(cx).Carregar(venda.IdEmpresa, venda.Id).Comissionados).Pessoa.Id);
            Assert.Equal(4m, Reservado(cx, produto));

            // Cancelling the in-memory sale throws. The cancel that succeeds uses the sale
            // reloaded from the database, inside a transaction.
            Assert.Throws<ArgumentException>(() => VendaBll.Cancelar(venda, cx));
            cx.StartTransaction();
            VendaBll.Cancelar(new VendaDal(cx).Carregar(venda.IdEmpresa, venda.Id, CargaBusca.Simples), cx);
            cx.Commit();

            // After the cancel, the reservation of 4 is gone and the item becomes an order with no
            // deposit.
            Assert.Equal(0m, Reservado(cx, produto));
            var salvo = new VendaItemDal(cx).Carregar(item.Id, CargaBusca.Simples);
            Assert.True(salvo.Encomenda);
            Assert.False(salvo.Deposito?.Id > 0);
            var cancelada = new VendaDal(cx).Carregar(venda.IdEmpresa, venda.Id, CargaBusca.Simples);
            Assert.Equal(StatusVenda.Cancelado, cancelada.Status);

            cx.StartTransaction();
            // A second cancel is refused because the sale is no longer pending, and the
            // transaction is rolled back.
            var ex = Assert.Throws<ArgumentException>(() => VendaBll.Cancelar(cancelada, cx));
            cx.RollBack();
            Assert.Equal("Não é possível cancelar uma venda que não esteja pendente", ex.Message);
        }

        [Fact]
        public void VendaItemBll_Excluir_LiberaAReserva()
        {
            using var cx = new Conexao();
            var produto = _db.NovoProduto(cx);
            _db.Entrada(cx, produto, 10);
            var venda = NovaVenda(cx, _db.NovaCondicao(cx, "0"));
            var item = NovoItem(venda, produto, 2);
            venda.Itens.Add(item);
            VendaBll.CalcularFaturas(venda, cx);
            VendaBll.Salvar(venda);

            cx.StartTransaction();
            // Deleting the saved item releases its 2 reserved units and removes its row.
            VendaItemBll.Excluir(item, cx);
            cx.Commit();
            Assert.Equal(0m, Reservado(cx, produto));
            Assert.Null(new VendaItemDal(cx).Carregar(item.Id, CargaBusca.Simples));

            cx.StartTransaction();
            // Deleting the same item again finds no row. The message formats the id with N0, that
            // is, with thousands separators.
            var ex = Assert.Throws<ArgumentException>(() => VendaItemBll.Excluir(item, cx));
            cx.RollBack();
            Assert.Equal($"Id #{item.Id:N0} não encontrado para exclusão", ex.Message);
        }
    }
}
