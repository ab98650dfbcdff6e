/*
 * Round-trip tests for the acquirer tables. Each test opens a connection from the shared database
 * fixture, creates rows through the DAL classes, and reads them back with Carregar and Listar.
 * Most then delete the rows and check that Carregar returns null. The two static helpers build the
 * parent rows in order, first an acquirer and then a debit movement tied to it, so every movement
 * has a saved acquirer. The collection attribute groups these tests with the others on the same
 * fixture, and xUnit runs tests in one collection one at a time.
 */
using System;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Core.Tests
{
    /// <summary>Adquirente, AdquirenteMovimentacao and its cost-centre split.</summary>
    [Collection("Database")]
    public sealed class DalTests_Adquirente
    {
        readonly DatabaseFixture _db;
        /// <summary>
        /// xUnit builds a new instance for each test, so BaseAD.Preparar runs before every test
        /// body that reads the BaseAD members.
        /// </summary>
        public DalTests_Adquirente(DatabaseFixture db) { _db = db; BaseAD.Preparar(db); }

        static Adquirente NovoAdquirente(Conexao cn)
        {
            // The five layout fields get the distinct values 1 to 5, so reading LayoutParcela back
            // as 5 would catch two of them swapped in the mapping.
            var adquirente = new Adquirente { IdEmpresa = BaseAD.Empresa.Id, Nome = BaseAD.Marca("Cielo"), Estabelecimento = "123", NumeroMaquina = "M1", LayoutLinhaInicial = 2, LayoutEstabelecimento = 1, LayoutNumeroMaquina = 3, LayoutNsu = 4, LayoutParcela = 5, Pessoa = BaseAD.Pessoa };
            new AdquirenteDal(cn).Salvar(adquirente);
            return adquirente;
        }

        static AdquirenteMovimentacao NovaMovimentacao(Conexao cn, Adquirente adquirente)
        {
            var mov = new AdquirenteMovimentacao { IdEmpresa = BaseAD.Empresa.Id, Adquirente = adquirente, Tipo = TipoMovimentacaoAdquirente.Debito, NsuTransacao = BaseAD.Marca("nsu"), Parcela = 2, DataHora = DateTimeOffset.Now, Valor = 99.9M };
            new AdquirenteMovimentacaoDal(cn).Salvar(mov);
            return mov;
        }

        [Fact]
        public void Adquirente_SalvaCarregaListaEExclui()
        {
            using var cn = _db.Abrir();
            var adquirente = NovoAdquirente(cn);
            Assert.True(adquirente.Id > 0);
            var dal = new AdquirenteDal(cn);
            var lido = dal.Carregar(adquirente.Id);
            Assert.Equal(5, lido.LayoutParcela);
            Assert.Equal(BaseAD.Pessoa.Id, lido.Pessoa.Id);
            // Assert.Single fails if the name filter matches none or several of the company's
            // acquirers.
            Assert.Equal(adquirente.Id, Assert.Single(dal.Listar(BaseAD.Empresa, adquirente.Nome)).Id);
            dal.Excluir(adquirente.Id);
            Assert.Null(dal.Carregar(adquirente.Id));
        }

        [Fact]
        public void AdquirenteMovimentacao_SalvaCarregaListaLigaAContaEExclui()
        {
            using var cn = _db.Abrir();
            var adquirente = NovoAdquirente(cn);
            var mov = NovaMovimentacao(cn, adquirente);
            Assert.True(mov.Id > 0);
            var dal = new AdquirenteMovimentacaoDal(cn);
            var lida = dal.Carregar(mov.Id);
            Assert.Equal(TipoMovimentacaoAdquirente.Debito, lida.Tipo);
            Assert.Equal(99.9M, lida.Valor);
            // A new movement has no linked account movement until LinkarMovimentacao runs.
            Assert.Null(lida.Movimentacao);
            // Before linking, the unreconciled filter together with the NSU must return exactly
            // this row.
            Assert.Equal(mov.Id, Assert.Single(dal.Listar(BaseAD.Empresa, adquirente, nsu: mov.NsuTransacao, conciliado: false, carga: CargaBusca.Grade)).Id);

            var contamov = new ContaMovimentacao { Conta = BaseAD.Conta, IdEmpresa = BaseAD.Empresa.Id, Inclusao = DateTimeOffset.Now, DataHora = DateTime.Now, PlanoConta = BaseAD.Plano, Documento = "d", Valor = 99.9M, TipoMovimentacao = TipoMovimentacaoConta.Normal };
            new ContaMovimentacaoDal(cn).Salvar(contamov);
            // The account movement is saved first so that it has an Id to link to.
            dal.LinkarMovimentacao(mov.Id, contamov);
            Assert.Equal(contamov.Id, dal.Carregar(mov.Id, CargaBusca.Simples).Movimentacao.Id);
            // There is no NSU filter here, so this relies on the acquirer being new. Its only
            // movement is now linked, and the test expects a linked movement to drop out of the
            // conciliado: false list.
            Assert.Empty(dal.Listar(BaseAD.Empresa, adquirente, conciliado: false));

            dal.Excluir(mov.Id);
            Assert.Null(dal.Carregar(mov.Id, CargaBusca.Simples));
        }

        [Fact]
        public void AdquirenteMovimentacaoCentroCusto_SalvaTrocaPorcentagemListaEExclui()
        {
            using var cn = _db.Abrir();
            var mov = NovaMovimentacao(cn, NovoAdquirente(cn));
            var dal = new AdquirenteMovimentacaoCentroCustoDal(cn);
            var centro = new AdquirenteMovimentacaoCentroCusto { Movimentacao = mov, CentroCusto = BaseAD.Centro, Porcentagem = 40 };
            dal.Salvar(centro);
            centro.Porcentagem = 100;
            // A second Salvar on the same movement and cost centre is expected to update the row,
            // not add one. Carregar then gives 100 and Listar holds a single entry.
            dal.Salvar(centro);
            Assert.Equal(100, dal.Carregar(centro).Porcentagem);
            Assert.Equal(BaseAD.Centro.Id, Assert.Single(dal.Listar(mov, CargaBusca.Grade)).CentroCusto.Id);
            dal.Excluir(centro);
            Assert.Null(dal.Carregar(centro));
        }

        [Fact]
        public void AdquirenteMovimentacao_CopiaEditaSeusRateiosSemMexerNoOriginal()
        {
            using var cn = _db.Abrir();
            var mov = NovaMovimentacao(cn, NovoAdquirente(cn));
            mov.CentrosCusto.Add(new AdquirenteMovimentacaoCentroCusto { Movimentacao = mov, CentroCusto = BaseAD.Centro, Porcentagem = 100 });
            // The copy constructor must give the copy its own CentrosCusto list: clearing and
            // refilling the copy with 40 leaves the original's single entry at 100.
            var copia = new AdquirenteMovimentacao(mov);
            copia.CentrosCusto.Clear();
            copia.CentrosCusto.Add(new AdquirenteMovimentacaoCentroCusto { Movimentacao = copia, CentroCusto = BaseAD.Centro, Porcentagem = 40 });
            Assert.Equal(100, Assert.Single(mov.CentrosCusto).Porcentagem);
        }
    }
}
