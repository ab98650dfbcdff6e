/*
 * Runs save, load, list and delete checks on the expense, person and product group Dals and on
 * product subgroups. CenarioEz.Obter is called even where its result is unused, because it sets
 * the log company and user before anything is saved.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Core.Tests
{
    [Collection("Database")]
    public sealed class DalTests_Grupo
    {
        readonly DatabaseFixture _db;
        public DalTests_Grupo(DatabaseFixture db) { _db = db; }

        [Fact]
        public void GrupoDespesaDal_SalvaCarregaListaExclui()
        {
            CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new GrupoDespesaDal(cx);
            var g = new GrupoDespesa { Nome = CenarioEz.Unico("Despesa"), Tipo = TipoGrupoDespesa.Agua, TabelaSped = TabelaDespesaSped.AquisicaoRevenda };
            dal.Salvar(g);

            var lido = dal.Carregar(g.Id);
            Assert.Equal(TabelaDespesaSped.AquisicaoRevenda, lido.TabelaSped);
            Assert.Single(dal.Listar(g.Nome, TipoGrupoDespesa.Agua));

            dal.Excluir(g.Id);
            Assert.Null(dal.Carregar(g.Id));
        }

        /// <summary>
        /// A second Salvar on the same object must update rather than insert: the Id stays the same
        /// and the new name is what Carregar returns.
        /// </summary>
        [Fact]
        public void GrupoPessoaDal_SalvaAlteraListaExclui()
        {
            CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new GrupoPessoaDal(cx);
            var g = new GrupoPessoa { Nome = CenarioEz.Unico("Grupo") };
            dal.Salvar(g);
            var id = g.Id;
            g.Nome += " B";
            dal.Salvar(g);

            Assert.Equal(id, g.Id);
            Assert.Equal(g.Nome, dal.Carregar(id).Nome);
            Assert.Single(dal.Listar(g.Nome));

            dal.Excluir(id);
            Assert.Null(dal.Carregar(id));
        }

        /// <summary>
        /// Carregar is expected to fill SubGrupos. The subgroup is deleted before its group.
        /// </summary>
        [Fact]
        public void GrupoProdutoDal_CarregaComSubgrupos()
        {
            CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new GrupoProdutoDal(cx);
            var g = new GrupoProduto { Nome = CenarioEz.Unico("Grupo") };
            dal.Salvar(g);
            var sub = new SubGrupoProduto { IdGrupo = g.Id, Nome = CenarioEz.Unico("Sub") };
            new SubGrupoProdutoDal(cx).Salvar(sub);

            var lido = dal.Carregar(g.Id);
            Assert.Equal(sub.Id, Assert.Single(lido.SubGrupos).Id);
            Assert.Single(dal.Listar(g.Nome));

            new SubGrupoProdutoDal(cx).Excluir(sub.Id);
            dal.Excluir(g.Id);
            Assert.Null(dal.Carregar(g.Id));
        }

        [Fact]
        public void SubGrupoProdutoDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new SubGrupoProdutoDal(cx);
            // Uses the shared group, so the listing is checked with Contains instead of Single.
            var sub = new SubGrupoProduto { IdGrupo = b.Grupo.Id, Nome = CenarioEz.Unico("Sub") };
            dal.Salvar(sub);

            Assert.Equal(b.Grupo.Id, dal.Carregar(sub.Id).IdGrupo);
            Assert.Contains(dal.Listar(b.Grupo), x => x.Id == sub.Id);

            dal.Excluir(sub.Id);
            Assert.Null(dal.Carregar(sub.Id));
        }
    }
}
