/*
 * Integration tests for SherwinWilliamsDal, SherwinWilliamsFormulaDal and
 * SherwinWilliamsFormulaCoranteDal on the shared database. Catalog rows are saved one per colorant
 * and removed in bulk by MarcaTinta. Formulas link a base product to a color code and own their
 * colorant lines. Each test gets a color code from CenarioEz.Unico so its rows can be told apart
 * from other data.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Core.Tests
{
    /// <summary>
    /// Runs serially with the other classes in the "Database" collection, sharing the database they
    /// all write to.
    /// </summary>
    [Collection("Database")]
    public sealed class DalTests_SherwinWilliams
    {
        readonly DatabaseFixture _db;
        public DalTests_SherwinWilliams(DatabaseFixture db) { _db = db; }

        [Fact]
        public void SherwinWilliamsDal_SalvaListaEExcluiAMarca()
        {
            CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new SherwinWilliamsDal(cx);
            var cor = CenarioEz.Unico("COR");
            // The two rows share color, product, base and package and differ only in the colorant.
            foreach (var corante in new[] { "AXX", "B" })
                dal.Salvar(new SherwinWilliams { Colecao = "Cores", CodCor = cor, NomeCor = "Azul", Produto = "Metalatex", Base = "A", Embalagem = "GL", Capacidade = 3.6m, Corante = corante, Oncas = "1Y", Mls = 4.5m, MarcaTinta = MarcaTinta.Maestria });

            // The catalog by color code gives one entry for the two colorant rows, while
            // ListarCorantes with product, base, package and color gives both.
            Assert.Single(dal.ListarCatalogo(codcor: cor));
            Assert.Equal(2, dal.ListarCorantes("Metalatex", "A", "GL", cor).Count);
            Assert.Contains(dal.ListarCorantes(), x => x.Corante == "AXX");
            Assert.Contains(dal.ListarProdutos(), x => x.Produto == "Metalatex");

            // Cleanup goes by brand alone. Afterwards the catalog for this color code is empty.
            dal.ExcluirTodos(MarcaTinta.Maestria);
            Assert.Empty(dal.ListarCatalogo(codcor: cor));
        }

        [Fact]
        public void SherwinWilliamsDal_ListarCorantesStrDaOsNomesDosCorantes()
        {
            CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new SherwinWilliamsDal(cx);
            dal.Salvar(new SherwinWilliams { Colecao = "Cores", CodCor = CenarioEz.Unico("COR"), NomeCor = "Azul", Produto = "Metalatex", Base = "A", Embalagem = "GL", Capacidade = 3.6m, Corante = "KX", Oncas = "1Y", Mls = 4.5m, MarcaTinta = MarcaTinta.Maestria });

            // ListarCorantesStr returns a collection of plain colorant names, and the one just
            // saved must be among them. The call after it removes the Maestria rows again.
            Assert.Contains("KX", dal.ListarCorantesStr());
            dal.ExcluirTodos(MarcaTinta.Maestria);
        }

        [Fact]
        public void SherwinWilliamsFormulaDal_SalvaCarregaLista()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            // The base product is created through the scenario on this connection, and the formula
            // refers to it.
            var basep = b.NovoProduto(cx, "Base");
            var dal = new SherwinWilliamsFormulaDal(cx);
            var f = new SherwinWilliamsFormula { Base = basep, CodCor = CenarioEz.Unico("COR") };
            dal.Salvar(f);
            var tinta = b.NovoProduto(cx, "Tinta");
            // The paint product points back to the formula. This is what lets
            // ProdutoDal.CarregarFormula find the product from the formula.
            tinta.SherwinFormula = f;
            new ProdutoDal(cx).Salvar(tinta);

            Assert.Equal(basep.Nome, dal.Carregar(f.Id).Base.Nome);
            // A formula can also be looked up by its base product and color code.
            Assert.Equal(f.Id, dal.Carregar(basep, f.CodCor).Id);
            Assert.Single(dal.Listar(basep, CargaBusca.Simples));
            Assert.Equal(tinta.Id, new ProdutoDal(cx).CarregarFormula(f, CargaBusca.Completa).Id);
        }

        [Fact]
        public void SherwinWilliamsFormulaCoranteDal_SalvaELista()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            // This formula uses the scenario's own product as its base instead of creating a new
            // one.
            var f = new SherwinWilliamsFormula { Base = b.Produto, CodCor = CenarioEz.Unico("COR") };
            new SherwinWilliamsFormulaDal(cx).Salvar(f);
            var corante = b.NovoProduto(cx, "Corante");
            var dal = new SherwinWilliamsFormulaCoranteDal(cx);
            var linha = new SherwinWilliamsFormulaCorante { Formula = f, Corante = corante, Oncas = "2", Mls = 1 };
            dal.Salvar(linha);
            // The second Salvar on the same object updates the line rather than adding one. The
            // listing must still hold a single line, now with 2.25.
            linha.Mls = 2.25m;
            dal.Salvar(linha);

            var lida = Assert.Single(dal.Listar(f, CargaBusca.Completa));
            Assert.Equal(2.25m, lida.Mls);
            Assert.Equal(corante.Nome, lida.Corante.Nome);
        }
    }
}
