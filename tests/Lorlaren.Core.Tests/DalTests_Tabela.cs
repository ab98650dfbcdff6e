/*
 * Round-trip tests for the DAL classes of the fiscal lookup tables and of the operation natures,
 * each run on one connection opened from the shared DatabaseFixture. Every test first calls
 * CenarioEz.Obter on the fixture. It then saves rows, reads them back through the load and list
 * methods, deletes them, and checks that loading gives null. Names are built by CenarioEz.Unico
 * and numbers by Random. The rows with fixed keys (NCM, conversion, equivalence) are each deleted
 * again before their test ends.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Core.Tests
{
    /// <summary>
    /// Tests in the "Database" collection share one DatabaseFixture instance, and xUnit runs them
    /// one after another, not in parallel.
    /// </summary>
    [Collection("Database")]
    public sealed class DalTests_Tabela
    {
        readonly DatabaseFixture _db;
        public DalTests_Tabela(DatabaseFixture db) { _db = db; }

        [Fact]
        public void TabelaCestDal_BuscaPeloNcmEPeloNome()
        {
            CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            // An eight-digit NCM in 10000000..99999998, and a CEST made of its first seven digits;
            // for example, ncm "12345678" gives cest "1234567".
            var ncm = new Random().Next(10000000, 99999999).ToString();
            var cest = ncm.Substring(0, 7);
            // The program only reads this table, which comes filled; one row stands for it here.
            cx.Execute($"insert into tabela_cest (cest_numero, cest_ncm, cest_descricao, cest_escalanaorelevante) values ('{cest}', '{ncm}', 'Tinta {cest}', 1)");
            var dal = new TabelaCestDal(cx);

            // The column written as 1 must be read back as EscalaNaoRelevante true.
            Assert.True(Assert.Single(dal.ListarPeloCest(cest)).EscalaNaoRelevante);
            // The lookup is given the same first six digits with "99" in place of the last two
            // (for example "12345699"), yet it must return the row stored under the full NCM, so
            // it cannot be an exact match on cest_ncm.
            Assert.Equal(cest, Assert.Single(dal.BuscarPeloNcm(ncm.Substring(0, 6) + "99")).Numero);
            // The row was stored as "Tinta ..." and is searched as "tinta ...", so the name search
            // must ignore case.
            Assert.Equal(ncm, Assert.Single(dal.ListarPeloNome("tinta " + cest)).Ncm);
        }

        [Fact]
        public void TabelaCfopDal_SalvaCarregaListaExclui()
        {
            CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new TabelaCfopDal(cx);
            // Random number in 7000..7998; the same number is saved twice below.
            var numero = new Random().Next(7000, 7999);
            dal.Salvar(new TabelaCfop { Numero = numero, Nome = "Exportação", Descricao = "Teste", IsMovimentaEstoque = true });
            // The second save with the same Numero must replace the first rather than add a row:
            // Carregar returns the new name.
            dal.Salvar(new TabelaCfop { Numero = numero, Nome = "Exportação teste", Descricao = "Teste", IsMovimentaEstoque = true });

            Assert.Equal("Exportação teste", dal.Carregar(numero).Nome);
            // The name filter is a pattern ending in "%", which matches "Exportação teste"; Single
            // proves that the two saves left one row for the number.
            Assert.True(Assert.Single(dal.Listar(numero, "Exportação%")).IsMovimentaEstoque);

            dal.Excluir(numero);
            Assert.Null(dal.Carregar(numero));
        }

        [Fact]
        public void TabelaFiscalDal_SalvaCarregaListaExclui()
        {
            CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new TabelaFiscalDal(cx);
            var t = new TabelaFiscal { Nome = CenarioEz.Unico("Tabela") };
            // Salvar sets t.Id, which the following load, list and delete calls use.
            dal.Salvar(t);

            Assert.Equal(t.Nome, dal.Carregar(t.Id).Nome);
            Assert.Single(dal.Listar(t.Nome));

            dal.Excluir(t.Id);
            Assert.Null(dal.Carregar(t.Id));
        }

        [Fact]
        public void TabelaFiscalDal_ExcluiATabelaComSeusItens()
        {
            CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            // The item refers to a saved operation nature, so the nature is stored before the item
            // is built.
            var natureza = new NaturezaOperacao { Nome = CenarioEz.Unico("Venda"), EntradaSaida = EntradaSaida.Saida };
            new NaturezaOperacaoDal(cx).Salvar(natureza);
            var dal = new TabelaFiscalDal(cx);
            var t = new TabelaFiscal { Nome = CenarioEz.Unico("Tabela") };
            dal.Salvar(t);
            var i = new TabelaFiscalItem { Tabela = t, Natureza = natureza, Uf = UnidadeFederativa.SP, RegimeTributario = RegimeTributario.SimplesNacional, Cfop = 5102, IcmsCst = "102" };
            new TabelaFiscalItemDal(cx).Salvar(i);

            // Deleting the table must take its items with it: the item saved above can no longer
            // be loaded.
            dal.Excluir(t.Id);
            Assert.Null(dal.Carregar(t.Id));
            Assert.Null(new TabelaFiscalItemDal(cx).Carregar(i.Id));
        }

        [Fact]
        public void TabelaFiscalItemDal_SalvaCarregaListaExclui()
        {
            // Here the item goes on the scenario's own TabelaFiscal instead of a new table.
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var natureza = new NaturezaOperacao { Nome = CenarioEz.Unico("Venda"), EntradaSaida = EntradaSaida.Saida };
            new NaturezaOperacaoDal(cx).Salvar(natureza);
            var dal = new TabelaFiscalItemDal(cx);
            var i = new TabelaFiscalItem
            {
                Tabela = b.TabelaFiscal, Natureza = natureza, Uf = UnidadeFederativa.SP, RegimeTributario = RegimeTributario.SimplesNacional,
                Cfop = 5102, IcmsCst = "102", IcmsAliquota = 18, IbsCbsCst = 0, CbsAliquota = 0.9m,
            };
            dal.Salvar(i);

            var lido = dal.Carregar(i.Id);
            Assert.Equal(UnidadeFederativa.SP, lido.Uf);
            Assert.Equal(RegimeTributario.SimplesNacional, lido.RegimeTributario);
            // ContribuinteIcms was never set and must come back null, not as a default value.
            Assert.Null(lido.ContribuinteIcms);
            // The decimal aliquot 0.9 must survive the round trip without rounding.
            Assert.Equal(0.9m, lido.CbsAliquota);
            // The Grade load must bring the item with its Natureza filled, down to its Nome.
            Assert.Contains(dal.Listar(b.TabelaFiscal, CargaBusca.Grade), x => x.Id == i.Id && x.Natureza.Nome == natureza.Nome);

            dal.Excluir(i.Id);
            Assert.Null(dal.Carregar(i.Id));
        }

        [Fact]
        public void TabelaNcmDal_SalvaCarregaListaExclui()
        {
            CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new TabelaNcmDal(cx);
            // Fixed key (AC, "38140000"); the test removes it again at the end.
            dal.Salvar(new TabelaNcm { Uf = UnidadeFederativa.AC, Numero = "38140000", Ex = 0, Descricao = "Solventes", Nacional = 13.45m, Estadual = 17, Chave = "A1" });

            Assert.Equal(13.45m, dal.Carregar(UnidadeFederativa.AC, "38140000").Nacional);
            // The lower-case pattern "solv%" must find the row described as "Solventes".
            Assert.Single(dal.Listar(UnidadeFederativa.AC, "solv%"));

            // Excluir is keyed by state alone; the row saved above must be gone afterwards.
            dal.Excluir(UnidadeFederativa.AC);
            Assert.Null(dal.Carregar(UnidadeFederativa.AC, "38140000"));
        }

        [Fact]
        public void TabelaSpedContaAnaliticaDal_SalvaCarregaListaExclui()
        {
            CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new TabelaSpedContaAnaliticaDal(cx);
            var codigo = CenarioEz.Unico("1.01");
            // Cfops is a list on the model; the load below must give back both values in the saved
            // order.
            dal.Salvar(new TabelaSpedContaAnalitica { Codigo = codigo, Data = new DateTime(2024, 1, 1), Natureza = SpedContaAnaliticaNatureza.ContasAtivo, Indicador = SpedContaAnaliticaIndicador.Analitica, Nivel = 3, Nome = "Caixa", Cfops = new List<int> { 5102, 5405 } });

            var lida = dal.Carregar(codigo);
            Assert.Equal(new List<int> { 5102, 5405 }, lida.Cfops);
            Assert.Equal(SpedContaAnaliticaIndicador.Analitica, lida.Indicador);
            // Listing with the code and a null second filter must find just this row.
            Assert.Single(dal.Listar(codigo, null));

            dal.Excluir(codigo);
            Assert.Null(dal.Carregar(codigo));
        }

        [Fact]
        public void TabelaSpedConversaoDal_SalvaCarregaListaExclui()
        {
            CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new TabelaSpedConversaoDal(cx);
            dal.Salvar(new TabelaSpedConversao { Tipo = SpedConversaoTipo.Cfop, Original = 6108, Resultado = 5102 });
            // The second save uses the same (Tipo, Original) pair, and the later Resultado, 5405,
            // must win, so the pair acts as the key.
            dal.Salvar(new TabelaSpedConversao { Tipo = SpedConversaoTipo.Cfop, Original = 6108, Resultado = 5405 });

            Assert.Equal(5405, dal.Carregar(SpedConversaoTipo.Cfop, 6108).Resultado);
            Assert.Contains(dal.Listar(), x => x.Original == 6108 && x.Resultado == 5405);

            // Conversions are deleted by the same type and original number that load them, with no
            // generated Id.
            dal.Excluir(SpedConversaoTipo.Cfop, 6108);
            Assert.Null(dal.Carregar(SpedConversaoTipo.Cfop, 6108));
        }

        [Fact]
        public void TabelaSpedEquivalenciaDal_SalvaCarregaListaExclui()
        {
            CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new TabelaSpedEquivalenciaDal(cx);
            // Entradas hold codes as strings, so their leading zeros ("01") must be kept through
            // the round trip.
            dal.Salvar(new TabelaSpedEquivalencia { Tipo = SpedEquivalenciaTipo.CstPis, Saida = 49, Entradas = new List<string> { "01", "50" }, MensagemFalhaInterna = "Falha" });

            var lida = dal.Carregar(SpedEquivalenciaTipo.CstPis, 49);
            Assert.Equal(new List<string> { "01", "50" }, lida.Entradas);
            Assert.Equal("Falha", lida.MensagemFalhaInterna);
            Assert.Contains(dal.Listar(), x => x.Saida == 49);

            // Equivalences are likewise addressed by type plus output number.
            dal.Excluir(SpedEquivalenciaTipo.CstPis, 49);
            Assert.Null(dal.Carregar(SpedEquivalenciaTipo.CstPis, 49));
        }

        [Fact]
        public void NaturezaOperacaoDal_SalvaCarregaListaExclui()
        {
            CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new NaturezaOperacaoDal(cx);
            var n = new NaturezaOperacao { Nome = CenarioEz.Unico("Devolução"), EntradaSaida = EntradaSaida.Entrada, IgnorarEntradaEstoque = true };
            dal.Salvar(n);

            Assert.True(dal.Carregar(n.Id).IgnorarEntradaEstoque);
            // The list filters by direction as well as by name.
            Assert.Single(dal.Listar(EntradaSaida.Entrada, n.Nome));

            dal.Excluir(n.Id);
            Assert.Null(dal.Carregar(n.Id));
        }
    }
}
