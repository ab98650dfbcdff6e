/*
 * Round-trip tests for the product-side data access classes. Each test builds rows through the
 * scenario b: NovoProduto, the unit of measure, and the client acting as supplier. It saves
 * through one DAL, reads the record back by id, by a second key or through a filtered list, and
 * then deletes it. Some tests read the product back through ProdutoDal after writing a related
 * record, to check that the write shows there: the per-company sample flags in the grade listing,
 * and the average cost on the product.
 */
using System;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Core.Tests
{
    /// <summary>
    /// Same "Database" collection as the other DAL test classes, so these tests share the fixture
    /// and never run alongside them.
    /// </summary>
    [Collection("Database")]
    public sealed class DalTests_Produto
    {
        readonly DatabaseFixture _db;
        public DalTests_Produto(DatabaseFixture db) { _db = db; }

        [Fact]
        public void ProdutoDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var marca = new Marca { Nome = CenarioEz.Unico("Marca") };
            // The brand is saved first so that the product's Marca has an Id when the product is
            // saved.
            new MarcaDal(cx).Salvar(marca);
            var dal = new ProdutoDal(cx);
            var p = b.NovoProduto(cx, "Tinta");
            p.Marca = marca;
            p.Referencia = CenarioEz.Unico("REF");
            p.SherwinCoranteMls = 1.5m;
            p.EtiquetaNome = "Etiqueta";
            // Saves p with the brand, reference and label fields that were set after NovoProduto
            // returned it.
            dal.Salvar(p);

            var lido = dal.Carregar(p.Id);
            Assert.Equal(p.Nome, lido.Nome);
            Assert.Equal(marca.Nome, lido.Marca.Nome);
            Assert.Equal(b.Unidade.Sigla, lido.UnidadeMedida.Sigla);
            Assert.Equal(1.5m, lido.SherwinCoranteMls);
            Assert.Equal("Etiqueta", lido.EtiquetaNome);
            // EtiquetaMarca was never set, so it reads back null; no stock is moved in this test
            // and Estoque reads 0.
            Assert.Null(lido.EtiquetaMarca);
            Assert.Equal(0m, lido.Estoque);
            // Both second-key lookups, by barcode and by reference, must reach the same product
            // under the Simples load.
            Assert.Equal(p.Id, dal.CarregarPeloCodigoBarras(p.Barras, CargaBusca.Simples).Id);
            Assert.Equal(p.Id, dal.CarregarPelaReferencia(p.Referencia, CargaBusca.Simples).Id);

            // All three filters at once (company, the name and the brand); the single match must
            // carry the brand name under the Grade load.
            var lista = dal.Listar(empresa: b.Empresa, nome: p.Nome, marca: marca, carga: CargaBusca.Grade);
            Assert.Equal(marca.Nome, Assert.Single(lista).Marca.Nome);

            dal.Excluir(p.Id);
            Assert.Null(dal.Carregar(p.Id));
        }

        [Fact]
        public void ProdutoAmostraEmpresaDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var p = b.NovoProduto(cx, "Amostra");
            var dal = new ProdutoAmostraEmpresaDal(cx);
            // Sample settings are kept per product and company pair, so Carregar and Excluir take
            // both keys.
            dal.Salvar(p, new EmpresaProdutoAmostra { Empresa = b.Empresa, IsLivro = true, IsShowRoom = true });

            var lido = dal.Carregar(p, b.Empresa);
            Assert.True(lido.IsLivro);
            // IsEmFalta was left unset and reads back false.
            Assert.False(lido.IsEmFalta);
            Assert.Equal(b.Empresa.NomeFantasia, Assert.Single(dal.Listar(p)).Empresa.NomeFantasia);
            // ProdutoDal's grade listing must also bring the per-company sample rows, here with
            // IsShowRoom true.
            var grade = new ProdutoDal(cx).Listar(nome: p.Nome, carga: CargaBusca.Grade);
            Assert.True(Assert.Single(Assert.Single(grade).EmpresasAmostra).IsShowRoom);

            dal.Excluir(p.Id, b.Empresa.Id);
            Assert.Null(dal.Carregar(p, b.Empresa));
        }

        [Fact]
        public void ProdutoCustoMedioDal_SalvaEAtualizaOCustoDoProduto()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var p = b.NovoProduto(cx, "Custo");
            var dal = new ProdutoCustoMedioDal(cx);
            // One cost entry: stock 0 at cost 6, plus 10 units entering at 7.25. That gives 10
            // units at (0 × 6 + 10 × 7.25) / 10 = 7.25.
            dal.Salvar(new ProdutoCustoMedio
            {
                Produto = p, DataHora = DateTimeOffset.Now, EstoqueAnterior = 0, CustoAnterior = 6,
                QuantidadeEntrada = 10, CustoEntrada = 7.25m, EstoqueFinal = 10, CustoFinal = 7.25m, Descricao = "Entrada",
            });

            var ultimo = dal.Ultimo(p);
            Assert.Equal(7.25m, ultimo.CustoFinal);
            Assert.Equal(ultimo.Id, dal.Carregar(ultimo.Id, CargaBusca.Simples).Id);
            Assert.Single(dal.Listar(p));
            // Saving the cost entry must also write the final cost to the product, which
            // ProdutoDal reads back as CustoMedio 7.25.
            Assert.Equal(7.25m, new ProdutoDal(cx).Carregar(p.Id, CargaBusca.Simples).CustoMedio);

            dal.Excluir(ultimo.Id);
            Assert.Null(dal.Carregar(ultimo.Id, CargaBusca.Simples));
        }

        [Fact]
        public void ProdutoFornecedorDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var p = b.NovoProduto(cx, "Fornecido");
            var dal = new ProdutoFornecedorDal(cx);
            var pf = new ProdutoFornecedor { Produto = p, Fornecedor = b.Cliente, CodigoFornecedor = CenarioEz.Unico("COD"), UnidadeMedida = b.Unidade, MultiploCompra = 12, ConversaoUnidade = 1 };
            dal.Salvar(pf);

            Assert.Equal(12m, dal.Carregar(pf.Id).MultiploCompra);
            // The two nulls leave the middle filters of Listar unset, so only the product filters
            // the list.
            var item = Assert.Single(dal.Listar(p, null, null, CargaBusca.Grade));
            Assert.Equal(b.Cliente.RazaoSocial, item.Fornecedor.RazaoSocial);

            dal.Excluir(pf.Id);
            Assert.Null(dal.Carregar(pf.Id));
        }

        [Fact]
        public void ProdutoFotoDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new ProdutoFotoDal(cx);
            // The photo goes on the scenario's product; the check below uses Contains, so other
            // photos of that product don't affect it.
            var f = new ProdutoFoto { ProdutoId = b.Produto.Id, Foto = new byte[] { 7, 7, 7 }, IsCapa = true };
            dal.Salvar(f);

            var lida = dal.Carregar(f.Id);
            Assert.True(lida.IsCapa);
            Assert.Equal(new byte[] { 7, 7, 7 }, lida.Foto);
            Assert.Contains(dal.Listar(b.Produto), x => x.Id == f.Id);

            dal.Excluir(f.Id);
            Assert.Null(dal.Carregar(f.Id));
        }

        [Fact]
        public void MarcaDal_SalvaCarregaListaExclui()
        {
            CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new MarcaDal(cx);
            var m = new Marca { Nome = CenarioEz.Unico("Marca") };
            dal.Salvar(m);

            Assert.Equal(m.Nome, dal.Carregar(m.Id).Nome);
            Assert.Single(dal.Listar(m.Nome));

            dal.Excluir(m.Id);
            Assert.Null(dal.Carregar(m.Id));
        }

        [Fact]
        public void SimilaridadeDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new SimilaridadeDal(cx);
            var s = new Similaridade { Nome = CenarioEz.Unico("Similar") };
            dal.Salvar(s);
            var p = b.NovoProduto(cx, "Similar");
            p.Similaridade = s;
            // The product is linked to s through ProdutoDal, and CarregarSimilaridade must find
            // the product from s.
            new ProdutoDal(cx).Salvar(p);

            Assert.Equal(s.Nome, dal.Carregar(s.Id).Nome);
            Assert.Single(dal.Listar(s.Nome));
            Assert.Equal(p.Id, new ProdutoDal(cx).CarregarSimilaridade(s, CargaBusca.Simples).Id);

            // The product that refers to s is deleted before s itself.
            new ProdutoDal(cx).Excluir(p.Id);
            dal.Excluir(s.Id);
            Assert.Null(dal.Carregar(s.Id));
        }

        [Fact]
        public void UnidadeMedidaDal_SalvaCarregaListaExclui()
        {
            CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new UnidadeMedidaDal(cx);
            // Sigla is "CX" plus the first four hex digits of a new Guid, so each run saves a
            // different sigla; Carregar with a string finds the unit by that sigla.
            var u = new UnidadeMedida { Sigla = "CX" + Guid.NewGuid().ToString("N").Substring(0, 4), Nome = CenarioEz.Unico("Caixa") };
            dal.Salvar(u);

            Assert.Equal(u.Id, dal.Carregar(u.Sigla).Id);
            Assert.Single(dal.Listar(u.Nome));

            dal.Excluir(u.Id);
            Assert.Null(dal.Carregar(u.Id));
        }
    }
}
