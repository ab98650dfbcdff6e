/*
 * Integration tests for the invoice data-access classes, run against the shared database fixture.
 * Each test gets the shared scenario from CenarioEz.Obter and opens its own connection. It saves a
 * record, reads it back through Carregar and Listar, then deletes it and checks that Carregar
 * returns null or that Listar is empty. NovaFatura saves the receivable invoice that most tests
 * use as the parent row. Names and document numbers come from CenarioEz.Unico, so filters by name
 * or document find only the rows made by the current test.
 */
using System;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Core.Tests
{
    /// <summary>
    /// Being in the "Database" collection means xUnit runs this class serially with the other
    /// classes in that collection instead of in parallel.
    /// </summary>
    [Collection("Database")]
    public sealed class DalTests_Fatura
    {
        /// <summary>
        /// Injected by xUnit. Abrir opens the connection each test uses, and the fixture is also
        /// what CenarioEz.Obter receives.
        /// </summary>
        readonly DatabaseFixture _db;
        public DalTests_Fatura(DatabaseFixture db) { _db = db; }

        /// <summary>
        /// Builds a receivable invoice from the scenario's company, customer, collection form and
        /// chart account, due 30 days from today, with a default value of 100. It saves the invoice
        /// on the caller's connection before returning it, and callers then rely on f.Id.
        /// </summary>
        internal static Fatura NovaFatura(Conexao cx, CenarioEz b, decimal valor = 100)
        {
            // Documento is unique per call, which is why the Listar calls filtered by documento
            // can assert a single row.
            var f = new Fatura
            {
                Tipo = FaturaTipo.ContasReceber, IdEmpresa = b.Empresa.Id, Pessoa = b.Cliente, Lancamento = DateTimeOffset.Now,
                Vencimento = DateTime.Today.AddDays(30), FormaCobranca = b.Forma, PlanoConta = b.Plano,
                Documento = CenarioEz.Unico("DOC"), Parcela = 1, Descricao = "Teste", Valor = valor,
            };
            // Saving on the caller's cx makes the row visible to the other DAL objects the test
            // builds on that same connection.
            new FaturaDal(cx).Salvar(f);
            return f;
        }

        [Fact]
        public void FaturaDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new FaturaDal(cx);
            var f = NovaFatura(cx, b, 250);

            // The default load is enough to read the status, the due date and the name of the
            // collection form. NovaFatura sets neither Status nor BoletoStatus, so Ativo and
            // SemBoleto are what a fresh invoice reads back with.
            var lida = dal.Carregar(f.Id);
            Assert.Equal(FaturaStatus.Ativo, lida.Status);
            Assert.Equal(250m, lida.Valor);
            Assert.Equal(DateTime.Today.AddDays(30), lida.Vencimento);
            Assert.Equal(b.Forma.Nome, lida.FormaCobranca.Nome);
            Assert.Equal(BoletoStatus.SemBoleto, lida.BoletoStatus);

            // The settlement fields are changed only on the in-memory object and reach the
            // database only through AlterarDadosBaixa on the next lines.
            f.Baixado = true;
            f.ValorBaixado = 250;
            f.Baixa = DateTimeOffset.Now;
            dal.AlterarDadosBaixa(f);
            // Passing true sets the discounted flag that IsDescontado reports below.
            dal.DescontarBoleto(f.Id, true);
            var baixada = dal.Carregar(f.Id, CargaBusca.Simples);
            Assert.True(baixada.Baixado);
            Assert.True(baixada.IsDescontado);
            Assert.Equal(250m, baixada.ValorBaixado);

            // Combining Ativo with isBaixado: true matches only because AlterarDadosBaixa ran
            // first. The Grade load fills PlanoConta.Nome.
            var lista = dal.Listar(FaturaTipo.ContasReceber, b.Empresa, FaturaStatus.Ativo, isBaixado: true, documento: f.Documento, carga: CargaBusca.Grade);
            Assert.Equal(b.Plano.Nome, Assert.Single(lista).PlanoConta.Nome);
            // The other filters reach the sale, DFe, CT-e, commission and remittance tables.
            Assert.Empty(dal.Listar(FaturaTipo.ContasReceber, documento: f.Documento, venda: new Venda { Id = 1, IdEmpresa = b.Empresa.Id },
                dfe: new Dfe { Id = 1 }, conhecimento: new ConhecimentoTransporte { Id = 1 }, vendedor: b.Cliente, contaboleto: new Conta { Id = 1 },
                grupopessoa: new GrupoPessoa { Id = 1 }, isParceiro: true, filtroData: FaturaFiltroData.Baixa, datai: DateTimeOffset.Now.AddDays(-1)));

            // Once the id is deleted, Carregar gives null rather than throwing.
            dal.Excluir(f.Id);
            Assert.Null(dal.Carregar(f.Id));
        }

        [Fact]
        public void FaturaBaixaDal_SalvaCarregaListaExclui()
        {
            // A partial settlement of 40 against an invoice of the default value 100.
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var f = NovaFatura(cx, b);
            var dal = new FaturaBaixaDal(cx);
            var transacao = dal.GetNextTransacao();
            var baixa = new FaturaBaixa { IdEmpresa = b.Empresa.Id, Fatura = f, DataHora = DateTimeOffset.Now, Valor = 40, Descricao = "Parcial", IdTransacao = transacao };
            dal.Salvar(baixa);

            Assert.True(dal.GetNextTransacao() > transacao);
            Assert.Equal(40m, dal.Carregar(baixa.Id).Valor);
            // The listing is by invoice and transaction number, and it must hold exactly this one
            // settlement.
            var item = Assert.Single(dal.Listar(f, transacao, carga: CargaBusca.Grade));
            // The settlement was saved with no origin record, so the Grade listing reports this
            // fixed text in OrigemProxy.
            Assert.Equal("Origem não localizada", item.OrigemProxy);
            // The period filter is a two-hour window around now, narrowed by the invoice's unique
            // document.
            Assert.Contains(dal.Listar(FaturaTipo.ContasReceber, DateTimeOffset.Now.AddHours(-1), DateTimeOffset.Now.AddHours(1), b.Empresa, documento: f.Documento, carga: CargaBusca.Grade),
                x => x.Id == baixa.Id && x.Fatura.Documento == f.Documento);

            dal.Excluir(baixa.Id);
            Assert.Null(dal.Carregar(baixa.Id));
        }

        [Fact]
        public void FaturaBoletoDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var f = NovaFatura(cx, b);
            // The slip below refers to this account through ContaApi, so the account is saved
            // first to get its Id.
            var conta = new Conta { IdEmpresa = b.Empresa.Id, Nome = CenarioEz.Unico("Banco"), BancoNumero = 341 };
            new ContaDal(cx).Salvar(conta);
            var dal = new FaturaBoletoDal(cx);
            dal.Salvar(new FaturaBoleto { Fatura = f, ContaApi = conta, Sacado = "Cliente", Documento = f.Documento, Vencimento = f.Vencimento, Valor = 100, LinhaDigitavel = "123", VlrJuros = 0 });
            // Stores a one-byte file keyed by the invoice id. HasArquivoProxy reports that the
            // file exists.
            dal.SalvarArquivo(f.Id, new byte[] { 5 });
            // Changes the slip value from 100 to 90, which is what Carregar returns.
            dal.AlterarValor(f.Id, 90);

            // Slips are loaded by their invoice, not by an id of their own.
            var lido = dal.Carregar(f);
            Assert.Equal(90m, lido.Valor);
            Assert.Null(lido.VlrJuros);
            Assert.True(lido.HasArquivoProxy);
            var item = Assert.Single(dal.Listar(documento: f.Documento, carga: CargaBusca.Grade));
            Assert.Equal(b.Cliente.NomeFantasia, item.Fatura.Pessoa.NomeFantasia);
            // Filtering by the account with the Grade load fills ContaApi, so the bank number
            // saved above reads back.
            Assert.Equal(341, Assert.Single(dal.Listar(contaApi: conta, carga: CargaBusca.Grade)).ContaApi.BancoNumero);
            // A settled slip is left out only when the open-only flag is true.
            new FaturaDal(cx).AlterarStatusBoleto(f.Id, BoletoStatus.Liquidado);
            Assert.Empty(dal.Listar(documento: f.Documento, somenteEmAberto: true));
            Assert.Single(dal.Listar(documento: f.Documento, somenteEmAberto: false));

            // With logs on, Excluir expects a remittance slip (ContaRemessa); this one came from the API.
            cx.DesativarLogs = true;
            dal.Excluir(f);
            Assert.Null(dal.Carregar(f));
        }

        [Fact]
        public void FaturaCentroCustoDal_SalvaListaExclui()
        {
            // A single cost-center share of 100% of the invoice, using the scenario's cost center.
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var f = NovaFatura(cx, b);
            var dal = new FaturaCentroCustoDal(cx);
            var rateio = new FaturaCentroCusto { Fatura = f, CentroCusto = b.Centro, Porcentagem = 100 };
            dal.Salvar(rateio);

            Assert.Equal(b.Centro.Nome, Assert.Single(dal.Listar(f, CargaBusca.Grade)).CentroCusto.Nome);

            // Excluir takes the share object itself, not an id.
            dal.Excluir(rateio);
            Assert.Empty(dal.Listar(f));
        }

        [Fact]
        public void FaturaComissaoDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var f = NovaFatura(cx, b);
            var dal = new FaturaComissaoDal(cx);
            // A commission row is keyed by the invoice and person pair. Here the scenario customer
            // gets a 100% share at 3%.
            dal.Salvar(new FaturaComissao { Fatura = f, Pessoa = b.Cliente, ParticipacaoPorcentagem = 100, ComissaoPorcentagem = 3 });

            Assert.Equal(3m, dal.Carregar(f, b.Cliente).ComissaoPorcentagem);
            Assert.Equal(b.Cliente.RazaoSocial, Assert.Single(dal.Listar(f)).Pessoa.RazaoSocial);
            // Once the commission row names the customer, the invoice listing filtered by vendedor
            // includes the invoice.
            Assert.Contains(new FaturaDal(cx).Listar(FaturaTipo.ContasReceber, vendedor: b.Cliente), x => x.Id == f.Id);

            dal.Excluir(f, b.Cliente);
            Assert.Null(dal.Carregar(f, b.Cliente));
        }

        [Fact]
        public void FormaCobrancaDal_SalvaCarregaListaExclui()
        {
            // The scenario result is not used here. The call is made only for the setup it
            // performs.
            CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new FormaCobrancaDal(cx);
            var fc = new FormaCobranca { Nome = CenarioEz.Unico("Forma"), Status = AtivoInativo.Ativo, IsAVista = true, ExibirNaVenda = true };
            dal.Salvar(fc);

            var lida = dal.Carregar(fc.Id);
            Assert.True(lida.IsAVista);
            // LiberaComissao was never set, so it reads back false.
            Assert.False(lida.LiberaComissao);
            Assert.Single(dal.Listar(fc.Nome, AtivoInativo.Ativo));

            dal.Excluir(fc.Id);
            Assert.Null(dal.Carregar(fc.Id));
        }

        [Fact]
        public void PlanoContaDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new PlanoContaDal(cx);
            // The new account is nested under the scenario's chart account through Grupo. Numero
            // and Nome are both made unique.
            var p = new PlanoConta { Numero = CenarioEz.Unico("1.1"), Nome = CenarioEz.Unico("Conta"), Grupo = b.Plano, IsMovimentacao = true };
            dal.Salvar(p);

            Assert.Equal(b.Plano.Id, dal.Carregar(p.Id).Grupo.Id);
            // An account can also be loaded by its Numero string, and this gives the same Id.
            Assert.Equal(p.Id, dal.Carregar(p.Numero).Id);
            Assert.Single(dal.Listar(p.Nome, true, b.Plano));

            dal.Excluir(p.Id);
            Assert.Null(dal.Carregar(p.Id));
        }

        [Fact]
        public void NegociacaoDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new NegociacaoDal(cx);
            // A negotiation needs no invoice. It is saved on its own with a unique description.
            var n = new Negociacao { FaturaTipo = FaturaTipo.ContasReceber, DataHora = DateTimeOffset.Now, Descricao = CenarioEz.Unico("Acordo") };
            dal.Salvar(n);

            Assert.Equal(n.Descricao, dal.Carregar(n.Id).Descricao);
            // The listing by type and period is a two-hour window around now. Other negotiations
            // may fall in it too, so Contains is used rather than Single.
            Assert.Contains(dal.Listar(FaturaTipo.ContasReceber, DateTimeOffset.Now.AddHours(-1), DateTimeOffset.Now.AddHours(1)), x => x.Id == n.Id);

            dal.Excluir(n.Id);
            Assert.Null(dal.Carregar(n.Id));
        }

        [Fact]
        public void NegociacaoFaturaDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var n = new Negociacao { FaturaTipo = FaturaTipo.ContasReceber, DataHora = DateTimeOffset.Now, Descricao = "Acordo" };
            new NegociacaoDal(cx).Salvar(n);
            var f = NovaFatura(cx, b);
            var dal = new NegociacaoFaturaDal(cx);
            // The link row is keyed by the negotiation and invoice pair, and it records
            // AntesDepois.Depois.
            dal.Salvar(new NegociacaoFatura { Negociacao = n, Fatura = f, AntesDepois = AntesDepois.Depois });

            Assert.Equal(AntesDepois.Depois, dal.Carregar(n, f).AntesDepois);
            // The null argument leaves that filter unset, so the negotiation and Depois filters
            // alone must still find exactly this link.
            Assert.Single(dal.Listar(n, null, AntesDepois.Depois));

            dal.Excluir(n, f);
            Assert.Null(dal.Carregar(n, f));
        }
    }
}
