/*
 * Checks the purchase-order data-access classes against the shared database. NovoPedido and
 * NovoItem are internal so that other test classes can reuse them. Orders are read and changed by
 * company id plus order id. The order listing is checked for the total computed from its items,
 * and item and instalment tests cover their own setters and filters.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Core.Tests
{
    /// <summary>CompraPedido, its items and its instalments.</summary>
    [Collection("Database")]
    public sealed class DalTests_Compra
    {
        readonly DatabaseFixture _db;
        public DalTests_Compra(DatabaseFixture db) { _db = db; BaseAD.Preparar(db); }

        /// <summary>
        /// Saves an order for the fixture company with a marked observation, which the Grade
        /// listing later filters on.
        /// </summary>
        internal static CompraPedido NovoPedido(Conexao cn)
        {
            var pedido = new CompraPedido { IdEmpresa = BaseAD.Empresa.Id, Fornecedor = BaseAD.Pessoa, DataHora = DateTimeOffset.Now, Previsao = DateTime.Today.AddDays(10), Observacao = BaseAD.Marca("pedido") };
            new CompraPedidoDal(cn).Salvar(pedido);
            return pedido;
        }

        internal static CompraPedidoItem NovoItem(Conexao cn, CompraPedido pedido)
        {
            // These quantity, price and charge values produce the 47 total asserted in the order
            // test.
            var item = new CompraPedidoItem { Pedido = pedido, Produto = BaseAD.Produto, VendaItem = BaseAD.VendaItem, Observacao = "urgente", UnidadeMedida = BaseAD.Unidade, ConversaoUnidade = 1, Quantidade = 4, ValorUnitario = 10, ValorUnitario2 = 1, Desconto = 2, Adicionais = 1, Frete = 3, IcmsSt = 0.5M, Ipi = 0.5M };
            new CompraPedidoItemDal(cn).Salvar(item);
            return item;
        }

        [Fact]
        public void CompraPedido_NumeraPorEmpresaCarregaListaComTotalAlteraStatusEExclui()
        {
            using var cn = _db.Abrir();
            var pedido = NovoPedido(cn);
            var segundo = NovoPedido(cn);
            Assert.True(pedido.Id > 0);
            // Tests in the "Database" collection do not run in parallel, so two consecutive saves
            // for the same company get consecutive numbers.
            Assert.Equal(pedido.Id + 1, segundo.Id);
            NovoItem(cn, pedido);

            var dal = new CompraPedidoDal(cn);
            // Orders are looked up by company id and order id together.
            var lido = dal.Carregar(BaseAD.Empresa.Id, pedido.Id, CargaBusca.Simples);
            Assert.Equal(DateTime.Today.AddDays(10), lido.Previsao);
            // Pendente is never set by NovoPedido, so it is the status a new order reads back
            // with.
            Assert.Equal(CompraPedidoStatus.Pendente, lido.Status);
            var listado = Assert.Single(dal.Listar(BaseAD.Empresa, observacao: pedido.Observacao, carga: CargaBusca.Grade));
            // 4 x (10 + 1) - 2 + 1 + 3 + 0.5 + 0.5, as CompraPedidoItem.Total.
            Assert.Equal(47M, listado.Total);

            // Status change and deletion run on the second order, leaving the first with its item
            // for the listing above.
            dal.AlterarStatus(BaseAD.Empresa.Id, segundo.Id, CompraPedidoStatus.Cancelado);
            Assert.Equal(CompraPedidoStatus.Cancelado, dal.Carregar(BaseAD.Empresa.Id, segundo.Id, CargaBusca.Simples).Status);
            dal.Excluir(BaseAD.Empresa.Id, segundo.Id);
            Assert.Null(dal.Carregar(BaseAD.Empresa.Id, segundo.Id, CargaBusca.Simples));
        }

        [Fact]
        public void CompraPedidoItem_SalvaCarregaListaAtendeDesligaEExclui()
        {
            using var cn = _db.Abrir();
            var pedido = NovoPedido(cn);
            var item = NovoItem(cn, pedido);
            Assert.True(item.Id > 0);
            var dal = new CompraPedidoItemDal(cn);
            var lido = dal.Carregar(item.Id, CargaBusca.Simples);
            Assert.Equal(4, lido.Quantidade);
            Assert.Equal(BaseAD.VendaItem.Id, lido.VendaItem.Id);
            Assert.False(lido.IsAtendido);
            var listado = Assert.Single(dal.Listar(pedido, carga: CargaBusca.Grade));
            Assert.Equal("UN", listado.UnidadeMedida.Sigla);
            // The Grade load reaches through the linked sale item to the sale's client.
            Assert.Equal(BaseAD.Pessoa.Id, listado.VendaItem.Venda.Cliente.Id);

            dal.AlterarQuantidadeAtendida(item.Id, 4);
            dal.AlterarIsAtendido(item.Id, true);
            // Asserted below: after this call the item no longer links to a sale item.
            dal.DeslikarVendaItem(item);
            lido = dal.Carregar(item.Id, CargaBusca.Simples);
            Assert.True(lido.IsAtendido);
            Assert.Equal(4, lido.QuantidadeAtendido);
            Assert.Null(lido.VendaItem);
            // The isAtendido filter finds the item only because AlterarIsAtendido set the flag
            // above.
            Assert.Single(dal.Listar(pedido, isAtendido: true, carga: CargaBusca.Simples));

            dal.Excluir(item.Id);
            Assert.Null(dal.Carregar(item.Id, CargaBusca.Simples));
        }

        [Fact]
        public void CompraPedidoFatura_SalvaCarregaListaEExclui()
        {
            using var cn = _db.Abrir();
            var pedido = NovoPedido(cn);
            var dal = new CompraPedidoFaturaDal(cn);
            var fatura = new CompraPedidoFatura { Pedido = pedido, Documento = "1/2", Vencimento = DateTime.Today.AddDays(30), Valor = 150 };
            dal.Salvar(fatura);
            Assert.True(fatura.Id > 0);
            Assert.Equal(DateTime.Today.AddDays(30), dal.Carregar(fatura.Id, CargaBusca.Simples).Vencimento);
            // The due date, 30 days out, falls inside the today-to-60-days window passed to
            // Listar.
            Assert.Equal(fatura.Id, Assert.Single(dal.Listar(pedido, DateTime.Today, DateTime.Today.AddDays(60), CargaBusca.Simples)).Id);
            dal.Excluir(fatura.Id);
            Assert.Null(dal.Carregar(fatura.Id, CargaBusca.Simples));
        }
    }
}
