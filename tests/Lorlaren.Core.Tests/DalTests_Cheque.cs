/*
 * Checks ChequeDal and ChequeCentroCustoDal against the shared database. Novo saves a fiscal
 * cheque with a marked number. One test reads it back, then drives each status and date setter and
 * a move to another cash account. The other splits the cheque to a cost centre and removes that
 * split.
 */
using System;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Core.Tests
{
    /// <summary>Cheque and its cost-centre split.</summary>
    [Collection("Database")]
    public sealed class DalTests_Cheque
    {
        readonly DatabaseFixture _db;
        public DalTests_Cheque(DatabaseFixture db) { _db = db; BaseAD.Preparar(db); }

        static Cheque Novo(Conexao cn)
        {
            var cheque = new Cheque
            {
                IdEmpresa = BaseAD.Empresa.Id, CaixaLocalizacao = BaseAD.Conta, Pessoa = BaseAD.Pessoa, Lancamento = DateTimeOffset.Now,
                DataCheque = DateTime.Today, Vencimento = DateTime.Today.AddDays(30), IsFiscal = true, PlanoConta = BaseAD.Plano, Valor = 500,
                BancoNumero = "001", Agencia = "1234", NumeroConta = "99887", TitularNome = "Titular", TitularCnpj = "12345678909", Numero = BaseAD.Marca("ch"), Observacao = "obs"
            };
            new ChequeDal(cn).Salvar(cheque);
            return cheque;
        }

        [Fact]
        public void Cheque_SalvaCarregaListaBaixaMoveEExclui()
        {
            using var cn = _db.Abrir();
            var cheque = Novo(cn);
            Assert.True(cheque.Id > 0);
            var dal = new ChequeDal(cn);
            var lido = dal.Carregar(cheque.Id, CargaBusca.Simples);
            Assert.Equal(DateTime.Today.AddDays(30), lido.Vencimento);
            // Novo sets neither status nor settlement date, so Aberto and null are what a fresh
            // cheque reads back with.
            Assert.Equal(StatusCheque.Aberto, lido.Status);
            Assert.Null(lido.DataHoraBaixa);
            // The marked cheque number makes this filter match exactly one row.
            Assert.Equal(cheque.Id, Assert.Single(dal.Listar(BaseAD.Empresa, numeroCheque: cheque.Numero)).Id);

            var baixa = DateTimeOffset.Now;
            dal.AlterarStatus(cheque.Id, StatusCheque.Baixado);
            dal.AlterarDataHoraBaixa(cheque.Id, baixa);
            // Passing null clears the return date.
            dal.AlterarDataHoraDevolucao(cheque.Id, null);
            dal.AlterarDataHoraCompensado(cheque.Id, baixa);
            // A second cash account is saved so that AlterarLocalizacao has a different target to
            // move the cheque to.
            var outra = new Conta { IdEmpresa = BaseAD.Empresa.Id, Nome = BaseAD.Marca("Caixa"), Tipo = TipoConta.Caixa, Status = AtivoInativo.Ativo };
            new ContaDal(cn).Salvar(outra);
            dal.AlterarLocalizacao(cheque.Id, outra);
            lido = dal.Carregar(cheque.Id, CargaBusca.Simples);
            Assert.Equal(StatusCheque.Baixado, lido.Status);
            // The settlement time is compared in whole seconds to tolerate lost sub-second
            // precision.
            Assert.Equal(baixa.ToUnixTimeSeconds(), lido.DataHoraBaixa.Value.ToUnixTimeSeconds());
            Assert.Equal(outra.Id, lido.CaixaLocalizacao.Id);

            dal.Excluir(cheque.Id);
            Assert.Null(dal.Carregar(cheque.Id, CargaBusca.Simples));
        }

        [Fact]
        public void ChequeCentroCusto_SalvaCarregaListaEExclui()
        {
            using var cn = _db.Abrir();
            var cheque = Novo(cn);
            var dal = new ChequeCentroCustoDal(cn);
            var centro = new ChequeCentroCusto { Cheque = cheque, CentroCusto = BaseAD.Centro, Porcentagem = 60 };
            dal.Salvar(centro);
            // Carregar and Excluir here take the split object itself rather than an id.
            Assert.Equal(60, dal.Carregar(centro).Porcentagem);
            Assert.Equal("Centro Base AD", Assert.Single(dal.Listar(cheque, CargaBusca.Grade)).CentroCusto.Nome);
            dal.Excluir(centro);
            Assert.Null(dal.Carregar(centro));
        }
    }
}
