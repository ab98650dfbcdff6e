/*
 * Exercises the bank-account DALs against the test database. Each test creates a fresh Conta
 * through NovaConta, or uses the shared BaseAD.Conta, hangs one kind of dependent row on it, reads
 * it back, lists it and deletes it. NovaMovimentacao saves a fiscal, normal-type movement with a
 * chosen timestamp and signed value, which the balance test uses to build a credit of 100 and a
 * debit of 30. Helpers and DAL instances share the connection opened at the start of each test.
 * Where a save assigns an Id, later calls address the row by it.
 */
using System;
using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Core.Tests
{
    /// <summary>Conta and what hangs on it: closings, movements and their cost centres, permissions, remittance and return files.</summary>
    [Collection("Database")]
    public sealed class DalTests_Conta
    {
        readonly DatabaseFixture _db;
        public DalTests_Conta(DatabaseFixture db) { _db = db; BaseAD.Preparar(db); }

        /// <summary>
        /// Fills nearly every column, including the fractional Mora, a boolean and a city
        /// reference, so the load test can spot any column that fails to round-trip.
        /// </summary>
        static Conta NovaConta(Conexao cn)
        {
            var conta = new Conta
            {
                IdEmpresa = BaseAD.Empresa.Id, Nome = BaseAD.Marca("Banco"), Tipo = TipoConta.ContaBancaria, Status = AtivoInativo.Ativo, BancoNumero = 1, BancoNome = "Banco do Brasil",
                AgenciaNumero = "1234", AgenciaDigito = "5", ContaNumero = "67890", ContaDigito = "1", TitularCnpj = "11222333000181", TitularNome = "Base AD", TitularCidade = BaseAD.Cidade,
                DiasProtesto = 5, Carteira = "17", Multa = 2, Mora = 0.33M, Sequencial = 7, MostrarComprovanteEntregaBoleto = true, DiasNegativacao = 30, ApiUsername = "api"
            };
            new ContaDal(cn).Salvar(conta);
            return conta;
        }

        /// <summary>
        /// Valor is signed, with positive adding to the balance and negative taking from it, as the
        /// 100 and -30 pair shows. Inclusao is the current time, while DataHora is chosen by the
        /// caller.
        /// </summary>
        static ContaMovimentacao NovaMovimentacao(Conexao cn, Conta conta, DateTime datahora, decimal valor, string documento = "doc")
        {
            var mov = new ContaMovimentacao { Conta = conta, IdEmpresa = BaseAD.Empresa.Id, IsFiscal = true, Inclusao = DateTimeOffset.Now, DataHora = datahora, PlanoConta = BaseAD.Plano, Documento = documento, Observacao = "obs", Valor = valor, TipoMovimentacao = TipoMovimentacaoConta.Normal };
            new ContaMovimentacaoDal(cn).Salvar(mov);
            return mov;
        }

        [Fact]
        public void Conta_SalvaCarregaListaEExclui()
        {
            using var cn = _db.Abrir();
            var conta = NovaConta(cn);
            Assert.True(conta.Id > 0);
            var dal = new ContaDal(cn);
            var lida = dal.Carregar(conta.Id);
            Assert.Equal("Cidade Base AD", lida.TitularCidade.Nome);
            Assert.Equal(0.33M, lida.Mora);
            Assert.True(lida.MostrarComprovanteEntregaBoleto);
            Assert.Equal(30, lida.DiasNegativacao);
            // An account with no permissions loads an empty collection, not null.
            Assert.Empty(lida.Permissoes);
            // The listing filters by company, the name from BaseAD.Marca and active status, so
            // exactly one row must match.
            Assert.Equal(conta.Id, Assert.Single(dal.Listar(BaseAD.Empresa, conta.Nome, AtivoInativo.Ativo)).Id);
            dal.Excluir(conta.Id);
            Assert.Null(dal.Carregar(conta.Id, CargaBusca.Simples));
        }

        [Fact]
        public void ContaFechamento_SalvaFechaPeriodoDaUltimoListaEExclui()
        {
            using var cn = _db.Abrir();
            var conta = NovaConta(cn);
            var dal = new ContaFechamentoDal(cn);
            var fechamento = new ContaFechamento { Conta = conta, DataHora = DateTimeOffset.Now, SaldoA = 10, SaldoB = 20 };
            dal.Salvar(fechamento);
            Assert.True(fechamento.Id > 0);
            Assert.Equal(20, dal.Carregar(fechamento.Id, CargaBusca.Simples).SaldoB);
            // The closing was stamped now, so an instant one day earlier falls in the closed
            // period and one day later does not.
            Assert.True(dal.IsFechado(conta, DateTimeOffset.Now.AddDays(-1)));
            Assert.False(dal.IsFechado(conta, DateTimeOffset.Now.AddDays(1)));
            // With one closing on the fresh account, Ultimo must return it.
            Assert.Equal(fechamento.Id, dal.Ultimo(conta).Id);
            Assert.Equal(conta.Nome, Assert.Single(dal.Listar(conta, CargaBusca.Grade)).Conta.Nome);
            dal.Excluir(fechamento.Id);
            Assert.Null(dal.Carregar(fechamento.Id, CargaBusca.Simples));
        }

        [Fact]
        public void ContaMovimentacao_SalvaConciliaCalculaSaldosListaEExclui()
        {
            using var cn = _db.Abrir();
            var conta = NovaConta(cn);
            var dal = new ContaMovimentacaoDal(cn);
            var entrada = NovaMovimentacao(cn, conta, new DateTime(2024, 5, 1, 9, 0, 0), 100);
            var saida = NovaMovimentacao(cn, conta, new DateTime(2024, 5, 2, 9, 0, 0), -30, "boleto");
            // Only the credit of 100 is reconciled. The debit of -30 stays unreconciled, and this
            // is what makes the two balances below differ.
            dal.AlterarIsConciliado(entrada.Id, true);
            // Recomputes the running balances from 1 May onward, which covers both movements.
            dal.CalcularSaldo(conta, new DateTime(2024, 5, 1));

            var lida = dal.Carregar(saida.Id, CargaBusca.Simples);
            Assert.Equal(new DateTime(2024, 5, 2, 9, 0, 0), lida.DataHora);
            // The gross balance counts every movement up to the debit: 100 − 30 = 70. The
            // compensated balance counts only reconciled movements, so it stays at 100.
            Assert.Equal(70, lida.SaldoBruto);
            Assert.Equal(100, lida.SaldoCompensado);
            Assert.False(lida.IsConciliado);
            Assert.Equal(saida.Id, dal.Ultima(conta).Id);
            // At noon on 1 May the debit of 2 May is still in the future, so the latest movement
            // at or before that instant is the credit.
            Assert.Equal(entrada.Id, dal.Ultima(conta, new DateTimeOffset(new DateTime(2024, 5, 1, 12, 0, 0))).Id);
            Assert.Equal(saida.Id, Assert.Single(dal.Listar(conta, documento: "boleto")).Id);
            // Both movements of the fresh account must appear in the spreadsheet listing.
            Assert.Equal(2, dal.ListarExcel(conta).Count);

            // The cheque is stored against BaseAD.Conta, not against the movements' account. It is
            // tied to the debit only through LinkarCheque.
            var cheque = new Cheque { IdEmpresa = BaseAD.Empresa.Id, CaixaLocalizacao = BaseAD.Conta, Pessoa = BaseAD.Pessoa, Lancamento = DateTimeOffset.Now, DataCheque = DateTime.Today, Vencimento = DateTime.Today, PlanoConta = BaseAD.Plano, Valor = 30 };
            new ChequeDal(cn).Salvar(cheque);
            dal.LinkarCheque(saida.Id, cheque);
            Assert.Equal(saida.Id, Assert.Single(dal.Listar(cheque: cheque, carga: CargaBusca.Simples)).Id);

            dal.Excluir(saida.Id);
            Assert.Null(dal.Carregar(saida.Id, CargaBusca.Simples));
        }

        [Fact]
        public void ContaMovimentacaoCentroCusto_SalvaCarregaListaEExclui()
        {
            using var cn = _db.Abrir();
            // Uses the shared BaseAD.Conta rather than a new account. The cost-centre row is
            // addressed by the object itself, so Carregar and Excluir take the object rather than
            // an Id.
            var mov = NovaMovimentacao(cn, BaseAD.Conta, DateTime.Now, 80);
            var dal = new ContaMovimentacaoCentroCustoDal(cn);
            // A single cost centre takes 100 percent of the movement.
            var centro = new ContaMovimentacaoCentroCusto { Movimentacao = mov, CentroCusto = BaseAD.Centro, Porcentagem = 100 };
            dal.Salvar(centro);
            Assert.Equal(100, dal.Carregar(centro).Porcentagem);
            Assert.Equal("Centro Base AD", Assert.Single(dal.Listar(mov, CargaBusca.Grade)).CentroCusto.Nome);
            dal.Excluir(centro);
            Assert.Null(dal.Carregar(centro));
        }

        [Fact]
        public void ContaPermissao_SalvaRegravaCarregaListaEExclui()
        {
            using var cn = _db.Abrir();
            var conta = NovaConta(cn);
            var dal = new ContaPermissaoDal(cn);
            var permissao = new ContaPermissao { Conta = conta, Usuario = BaseAD.Usuario, Listar = true, Cadastrar = true, Conciliar = true };
            dal.Salvar(permissao);
            // Saving the same account and user again must update the existing row rather than add
            // one, as the Single listing below confirms.
            permissao.Excluir = true;
            dal.Salvar(permissao);
            var lida = dal.Carregar(conta, BaseAD.Usuario);
            Assert.True(lida.Conciliar);
            Assert.True(lida.Excluir);
            // TransferirCheque was never set, so it must load as false.
            Assert.False(lida.TransferirCheque);
            Assert.Equal(conta.Nome, Assert.Single(dal.Listar(conta)).Conta.Nome);
            dal.Excluir(conta, BaseAD.Usuario);
            Assert.Null(dal.Carregar(conta, BaseAD.Usuario));
        }

        [Fact]
        public void ContaRemessa_SalvaCarregaComArquivoListaSemArquivoEExclui()
        {
            using var cn = _db.Abrir();
            var conta = NovaConta(cn);
            var dal = new ContaRemessaDal(cn);
            var remessa = new ContaRemessa { Conta = conta, Sequencia = 12, DataHora = DateTimeOffset.Now, Arquivo = new byte[] { 1, 2, 3 } };
            dal.Salvar(remessa);
            Assert.True(remessa.Id > 0);
            Assert.Equal(new byte[] { 1, 2, 3 }, dal.Carregar(remessa.Id, CargaBusca.Simples).Arquivo);
            // Grade listings leave out the file contents, so Arquivo is null here even though
            // Carregar returned the bytes.
            var listada = Assert.Single(dal.Listar(conta, carga: CargaBusca.Grade));
            Assert.Equal(12, listada.Sequencia);
            Assert.Null(listada.Arquivo);
            dal.Excluir(remessa.Id);
            Assert.Null(dal.Carregar(remessa.Id, CargaBusca.Simples));
        }

        [Fact]
        public void ContaRetorno_SalvaCarregaListaEExclui()
        {
            using var cn = _db.Abrir();
            var conta = NovaConta(cn);
            var dal = new ContaRetornoDal(cn);
            var retorno = new ContaRetorno { Conta = conta, DataHora = DateTimeOffset.Now, Arquivo = new byte[] { 9, 8 }, Relatorio = "2 títulos liquidados" };
            dal.Salvar(retorno);
            Assert.True(retorno.Id > 0);
            var lido = dal.Carregar(retorno.Id, CargaBusca.Simples);
            Assert.Equal("2 títulos liquidados", lido.Relatorio);
            Assert.Equal(new byte[] { 9, 8 }, lido.Arquivo);
            // A window of one hour on either side of now must contain the return stamped now.
            Assert.Equal(retorno.Id, Assert.Single(dal.Listar(conta, DateTimeOffset.Now.AddHours(-1), DateTimeOffset.Now.AddHours(1), CargaBusca.Completa)).Id);
            dal.Excluir(retorno.Id);
            Assert.Null(dal.Carregar(retorno.Id, CargaBusca.Simples));
        }
    }
}
