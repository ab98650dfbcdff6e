/*
 * Tests for promotions and their items: a promotion is saved first, then PromocaoItemDal attaches
 * products to it with a price. The checks cover loading a promotion together with its items,
 * updating an item in place, and deleting an item by its promotion and product pair so that the
 * same product in another promotion is kept.
 */
using System;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Core.Tests
{
    [Collection("Database")]
    public sealed class DalTests_Promocao
    {
        readonly DatabaseFixture _db;
        public DalTests_Promocao(DatabaseFixture db) { _db = db; }

        [Fact]
        public void PromocaoDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new PromocaoDal(cx);
            var p = new Promocao { Nome = CenarioEz.Unico("Queima"), Inicio = DateTime.Today, Fim = DateTime.Today.AddDays(7) };
            dal.Salvar(p);
            // The item is saved through its own DAL, yet Carregar on the promotion must return it
            // in Itens.
            new PromocaoItemDal(cx).Salvar(new PromocaoItem { Promocao = p, Produto = b.NovoProduto(cx, "Promo"), Valor = 8 });

            var lida = dal.Carregar(p.Id);
            Assert.Equal(DateTime.Today.AddDays(7), lida.Fim);
            Assert.Equal(8m, Assert.Single(lida.Itens).Valor);
            Assert.Contains(dal.Listar(CargaBusca.Simples), x => x.Id == p.Id);

            dal.Excluir(p.Id);
            Assert.Null(dal.Carregar(p.Id));
        }

        [Fact]
        public void PromocaoItemDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var p = new Promocao { Nome = CenarioEz.Unico("Semana"), Inicio = DateTime.Today, Fim = DateTime.Today };
            new PromocaoDal(cx).Salvar(p);
            var produto = b.NovoProduto(cx, "Item promo");
            var dal = new PromocaoItemDal(cx);
            var item = new PromocaoItem { Promocao = p, Produto = produto, Valor = 9, SomenteComEstoque = true };
            // Saving the same item again with 7.5 must update it, not add a second row. Carregar
            // by product reads 7.5, and the list holds one item.
            dal.Salvar(item);
            item.Valor = 7.5m;
            dal.Salvar(item);

            Assert.Equal(7.5m, dal.Carregar(produto).Valor);
            var lido = Assert.Single(dal.Listar(p, CargaBusca.Grade));
            Assert.True(lido.SomenteComEstoque);
            Assert.Equal(produto.Nome, lido.Produto.Nome);

            dal.Excluir(item);
            Assert.Null(dal.Carregar(produto));
        }

        [Fact]
        public void PromocaoItemDal_ExcluiSoDaPromocaoDoItem()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var p1 = new Promocao { Nome = CenarioEz.Unico("Primeira"), Inicio = DateTime.Today, Fim = DateTime.Today };
            var p2 = new Promocao { Nome = CenarioEz.Unico("Segunda"), Inicio = DateTime.Today, Fim = DateTime.Today };
            new PromocaoDal(cx).Salvar(p1);
            new PromocaoDal(cx).Salvar(p2);
            var produto = b.NovoProduto(cx, "Em duas promos");
            var dal = new PromocaoItemDal(cx);
            dal.Salvar(new PromocaoItem { Promocao = p1, Produto = produto, Valor = 9 });
            dal.Salvar(new PromocaoItem { Promocao = p2, Produto = produto, Valor = 8 });

            // The object passed in is new and carries only the promotion and the product, so
            // deletion goes by that pair. The same product's item in p2, priced 8, must remain.
            dal.Excluir(new PromocaoItem { Promocao = p1, Produto = produto });

            Assert.Empty(dal.Listar(p1, CargaBusca.Simples));
            Assert.Equal(8m, Assert.Single(dal.Listar(p2, CargaBusca.Simples)).Valor);
        }
    }
}
