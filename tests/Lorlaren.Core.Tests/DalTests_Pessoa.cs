/*
 * Round-trip tests for the person-related data access classes. Each test gets the scenario from
 * CenarioEz.Obter and opens its own connection. It then saves a record, reads it back by id and
 * through a list query, deletes it and checks that loading by id yields null. Rows the new records
 * point at, such as company, client, city and group, come from the scenario object b, so a test
 * creates only what it checks. The commission and credit tests also check balances, and one test
 * checks that two calls with nothing to do leave no transaction open on the connection.
 */
using System;
using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Core.Tests
{
    /// <summary>
    /// xUnit supplies the DatabaseFixture through the "Database" collection, and tests in one
    /// collection do not run in parallel with each other.
    /// </summary>
    [Collection("Database")]
    public sealed class DalTests_Pessoa
    {
        readonly DatabaseFixture _db;
        public DalTests_Pessoa(DatabaseFixture db) { _db = db; }

        [Fact]
        public void PessoaDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var grupo = new GrupoPessoa { Nome = CenarioEz.Unico("Grupo") };
            new GrupoPessoaDal(cx).Salvar(grupo);
            var dal = new PessoaDal(cx);
            var p = new Pessoa
            {
                RazaoSocial = CenarioEz.Unico("Razao"), NomeFantasia = CenarioEz.Unico("Fantasia"), Cnpj = CenarioEz.Unico("CPF"),
                IsCliente = true, Grupo = grupo, Vendedor = b.Cliente, DataNascimento = new DateTime(1990, 5, 17), LimiteFinanceiro = 1500,
            };
            dal.Salvar(p);
            // Address and phone hang off the person's Id, so they can only be written after
            // dal.Salvar(p); the grade listing below expects exactly one of each.
            new PessoaEnderecoDal(cx).Salvar(new PessoaEndereco { IdPessoa = p.Id, Endereco = new Endereco { Logradouro = "Rua B", Cidade = b.Cidade } });
            new PessoaTelefoneDal(cx).Salvar(p, new Telefone { Nome = "Casa", Numero = "1133334444" });

            var lida = dal.Carregar(p.Id);
            Assert.Equal(p.RazaoSocial, lida.RazaoSocial);
            Assert.Equal(grupo.Id, lida.Grupo.Id);
            Assert.Equal(b.Cliente.Id, lida.Vendedor.Id);
            Assert.Equal(new DateTime(1990, 5, 17), lida.DataNascimento);
            Assert.Equal(1500m, lida.LimiteFinanceiro);
            // The string overload looks the person up by Cnpj and must reach the same row.
            Assert.Equal(p.Id, dal.Carregar(p.Cnpj).Id);

            // Filtering on the RazaoSocial from CenarioEz.Unico narrows the list to this one
            // person. The Grade load must also fill Enderecos, with the city name, and Telefones.
            var lista = dal.Listar(b.Empresa, StatusPessoa.Ativo, p.RazaoSocial, carga: CargaBusca.Grade);
            var item = Assert.Single(lista);
            Assert.Equal(b.Cidade.Nome, Assert.Single(item.Enderecos).Endereco.Cidade.Nome);
            Assert.Equal("1133334444", Assert.Single(item.Telefones).Numero);

            dal.Excluir(p.Id);
            Assert.Null(dal.Carregar(p.Id));
        }

        [Fact]
        public void PessoaAutorizadoDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new PessoaAutorizadoDal(cx);
            var a = new PessoaAutorizado { Pessoa = b.Cliente, Nome = CenarioEz.Unico("Autorizado"), Cpf = "12345678909", Inicio = new DateTime(2024, 1, 1), Fim = new DateTime(2024, 12, 31) };
            dal.Salvar(a);

            Assert.Equal(new DateTime(2024, 12, 31), dal.Carregar(a.Id).Fim);
            // Listing by the client and the name from CenarioEz.Unico must return just this
            // authorization.
            Assert.Single(dal.Listar(b.Cliente, a.Nome));

            dal.Excluir(a.Id);
            Assert.Null(dal.Carregar(a.Id));
        }

        [Fact]
        public void PessoaComissaoDal_GuardaOSaldoAcumulado()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var vendedor = b.NovaPessoa(cx, "Vendedor");
            var dal = new PessoaComissaoDal(cx);
            // Both entries lie in the past: c2 is dated at hoje, ten minutes before now, and c1
            // one hour earlier.
            var hoje = DateTimeOffset.Now.AddMinutes(-10);
            var c1 = new PessoaComissao { Pessoa = vendedor, DataHora = hoje.AddHours(-1), Origem = "Teste", Descricao = "Venda", Valor = 100 };
            var c2 = new PessoaComissao { Pessoa = vendedor, DataHora = hoje, Origem = "Teste", Descricao = "Estorno", Valor = -30 };
            dal.Salvar(c1);
            dal.Salvar(c2);
            // Recomputes the stored balances for the seller with hoje.DateTime as the date. The
            // asserts expect 100 on c1 and 100 + (-30) = 70 on c2.
            dal.CalcularSaldo(vendedor, hoje.DateTime);

            Assert.Equal(70m, dal.Carregar(c2.Id).Saldo);
            // One minute before c2 only c1 counts, so the balance is 100.
            Assert.Equal(100m, dal.GetSaldo(vendedor, hoje.AddMinutes(-1)));
            Assert.Equal(c2.Id, dal.Ultima(vendedor).Id);
            var lista = dal.Listar(vendedor, carga: CargaBusca.Grade);
            // The grade listing returns the entries in date order with their stored balances, 100
            // then 70.
            Assert.Equal(new[] { 100m, 70m }, lista.Select(x => x.Saldo));
            Assert.Equal(vendedor.RazaoSocial, lista[0].Pessoa.RazaoSocial);

            dal.Excluir(c1.Id);
            // With c1 deleted, recomputing from a day earlier leaves c2 as the only entry, so its
            // balance drops from 70 to -30.
            dal.CalcularSaldo(vendedor, hoje.AddDays(-1).DateTime);
            Assert.Null(dal.Carregar(c1.Id));
            Assert.Equal(-30m, dal.Carregar(c2.Id).Saldo);
        }

        [Fact]
        public void PessoaContatoDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new PessoaContatoDal(cx);
            // HasBrinde is set true so the read-back shows the flag is stored.
            var c = new PessoaContato { Parceiro = b.Cliente, Tipo = TipoPessoaContato.Ligacao, HasBrinde = true, Data = new DateTime(2024, 3, 5), Observacao = CenarioEz.Unico("Obs") };
            dal.Salvar(c);

            var lido = dal.Carregar(c.Id);
            Assert.Equal(TipoPessoaContato.Ligacao, lido.Tipo);
            Assert.True(lido.HasBrinde);
            Assert.Contains(dal.Listar(b.Cliente), x => x.Id == c.Id);

            dal.Excluir(c.Id);
            Assert.Null(dal.Carregar(c.Id));
        }

        [Fact]
        public void PessoaCreditoDal_SalvaCarregaListaSomaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var pessoa = b.NovaPessoa(cx, "Credito");
            var dal = new PessoaCreditoDal(cx);
            // Two credits of the same person and type, 50 and 20. Saldo adds them to 70 and the
            // grade listing counts 2.
            var c = new PessoaCredito { IdEmpresa = b.Empresa.Id, Pessoa = pessoa, Tipo = FaturaTipo.ContasReceber, DataHora = DateTimeOffset.Now, Valor = 50, Descricao = "Credito" };
            dal.Salvar(c);
            dal.Salvar(new PessoaCredito { IdEmpresa = b.Empresa.Id, Pessoa = pessoa, Tipo = FaturaTipo.ContasReceber, DataHora = DateTimeOffset.Now, Valor = 20, Descricao = "Credito" });

            Assert.Equal(50m, dal.Carregar(c.Id).Valor);
            Assert.Equal(70m, dal.Saldo(pessoa, FaturaTipo.ContasReceber));
            Assert.Equal(2, dal.Listar(FaturaTipo.ContasReceber, pessoa, carga: CargaBusca.Grade).Count);

            dal.Excluir(c.Id);
            Assert.Null(dal.Carregar(c.Id));
        }

        [Fact]
        public void PessoaCreditoCentroCustoDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var credito = new PessoaCredito { IdEmpresa = b.Empresa.Id, Pessoa = b.Cliente, Tipo = FaturaTipo.ContasReceber, DataHora = DateTimeOffset.Now, Valor = 10, Descricao = "Rateio" };
            new PessoaCreditoDal(cx).Salvar(credito);
            var dal = new PessoaCreditoCentroCustoDal(cx);
            // The same object is saved twice, first with 40 and then with 100. The second save
            // must update the one row: Carregar reads 100 and Listar returns a single entry.
            var rateio = new PessoaCreditoCentroCusto { Credito = credito, CentroCusto = b.Centro, Porcentagem = 40 };
            dal.Salvar(rateio);
            rateio.Porcentagem = 100;
            dal.Salvar(rateio);

            Assert.Equal(100m, dal.Carregar(rateio).Porcentagem);
            Assert.Equal(b.Centro.Nome, Assert.Single(dal.Listar(credito, CargaBusca.Grade)).CentroCusto.Nome);

            // Excluir and Carregar take the whole rateio object rather than an id.
            dal.Excluir(rateio);
            Assert.Null(dal.Carregar(rateio));
        }

        [Fact]
        public void PessoaEnderecoDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new PessoaEnderecoDal(cx);
            var e = new PessoaEndereco { IdPessoa = b.Cliente.Id, IsValidado = true, Endereco = new Endereco { Logradouro = CenarioEz.Unico("Rua"), Cidade = b.Cidade, MostraNaVenda = true } };
            dal.Salvar(e);

            var lido = dal.Carregar(e.Id);
            Assert.True(lido.IsValidado);
            Assert.True(lido.Endereco.MostraNaVenda);
            Assert.Contains(dal.Listar(b.Cliente, true), x => x.Id == e.Id && x.Endereco.Cidade.Nome == b.Cidade.Nome);

            dal.Excluir(e.Id);
            Assert.Null(dal.Carregar(e.Id));
        }

        [Fact]
        public void PessoaFotoDal_SalvaTrocaCarregaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var pessoa = b.NovaPessoa(cx, "Foto");
            var dal = new PessoaFotoDal(cx);
            // Both photos are saved for the same person. The second replaces the first, so
            // Carregar by person Id returns {2, 3}; Excluir also goes by person Id.
            dal.Salvar(new PessoaFoto { PessoaId = pessoa.Id, Foto = new byte[] { 1 } });
            dal.Salvar(new PessoaFoto { PessoaId = pessoa.Id, Foto = new byte[] { 2, 3 } });

            Assert.Equal(new byte[] { 2, 3 }, dal.Carregar(pessoa.Id).Foto);

            dal.Excluir(pessoa.Id);
            Assert.Null(dal.Carregar(pessoa.Id));
        }

        [Fact]
        public void PessoaDal_StatusIgualEFotoAusenteNaoDeixamTransacaoAberta()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var pessoa = b.NovaPessoa(cx, "Transacao");

            // Setting the status the person already has and deleting a photo the new person never
            // had leave nothing to change. Each call must still leave cx with no open transaction,
            // as InTransaction reports.
            new PessoaDal(cx).AlterarStatus(pessoa.Id, pessoa.Status);
            Assert.False(cx.InTransaction);
            new PessoaFotoDal(cx).Excluir(pessoa.Id);
            Assert.False(cx.InTransaction);
        }

        [Fact]
        public void PessoaTelefoneDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new PessoaTelefoneDal(cx);
            var t = new Telefone { Nome = "Celular", Numero = "11999998888" };
            // Phones are saved and deleted together with their owner, while Carregar looks them up
            // by their own Id.
            dal.Salvar(b.Cliente, t);

            Assert.Equal("11999998888", dal.Carregar(t.Id).Numero);
            Assert.Contains(dal.Listar(b.Cliente), x => x.Id == t.Id);

            dal.Excluir(b.Cliente, t.Id);
            Assert.Null(dal.Carregar(t.Id));
        }

        [Fact]
        public void IndicacaoDal_SalvaCarregaListaExclui()
        {
            CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new IndicacaoDal(cx);
            var i = new Indicacao { Nome = CenarioEz.Unico("Indicacao") };
            dal.Salvar(i);

            Assert.Equal(i.Nome, dal.Carregar(i.Id).Nome);
            // Assert.Single holds only while the name from CenarioEz.Unico matches no other
            // Indicacao.
            Assert.Single(dal.Listar(i.Nome));

            dal.Excluir(i.Id);
            Assert.Null(dal.Carregar(i.Id));
        }
    }
}
