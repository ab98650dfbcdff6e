/*
 * Checks BonificacaoDal and BonificacaoItemDal against the shared database. The Nova helper saves
 * a pending, emitted header with a marked observation. Each test reads that header back, filters
 * it, changes it and deletes it, or hangs a single item on it.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Core.Tests
{
    /// <summary>Bonificacao and its items.</summary>
    [Collection("Database")]
    public sealed class DalTests_Bonificacao
    {
        readonly DatabaseFixture _db;
        public DalTests_Bonificacao(DatabaseFixture db) { _db = db; BaseAD.Preparar(db); }

        static Bonificacao Nova(Conexao cn)
        {
            // IsEmitido true and the marked Observacao are what the later Listar filter and
            // equality check depend on.
            var bonificacao = new Bonificacao { IdEmpresa = BaseAD.Empresa.Id, Cliente = BaseAD.Pessoa, DataHora = DateTimeOffset.Now, Observacao = BaseAD.Marca("brinde"), IsEmitido = true, Status = StatusBonificacao.Pendente, Itens = new List<BonificacaoItem>() };
            new BonificacaoDal(cn).Salvar(bonificacao);
            return bonificacao;
        }

        [Fact]
        public void Bonificacao_SalvaCarregaListaAlteraStatusEExclui()
        {
            using var cn = _db.Abrir();
            var bonificacao = Nova(cn);
            Assert.True(bonificacao.Id > 0);
            var dal = new BonificacaoDal(cn);
            var lida = dal.Carregar(bonificacao.Id, CargaBusca.Simples);
            Assert.Equal(bonificacao.Observacao, lida.Observacao);
            Assert.True(lida.IsEmitido);
            // Compared as whole Unix seconds, so sub-second precision lost in storage does not
            // fail the test.
            Assert.Equal(bonificacao.DataHora.ToUnixTimeSeconds(), lida.DataHora.ToUnixTimeSeconds());
            // Contains rather than Single, because the one-hour window for this company and client
            // can match rows from other tests.
            Assert.Contains(dal.Listar(DateTimeOffset.Now.AddHours(-1), DateTimeOffset.Now.AddHours(1), BaseAD.Empresa, BaseAD.Pessoa, isEmitido: true, carga: CargaBusca.Simples), b => b.Id == bonificacao.Id);
            dal.AlterarStatus(bonificacao.Id, StatusBonificacao.Finalizado);
            Assert.Equal(StatusBonificacao.Finalizado, dal.Carregar(bonificacao.Id, CargaBusca.Simples).Status);
            dal.Excluir(bonificacao.Id);
            Assert.Null(dal.Carregar(bonificacao.Id, CargaBusca.Simples));
        }

        [Fact]
        public void BonificacaoItem_SalvaCarregaListaEExclui()
        {
            using var cn = _db.Abrir();
            var bonificacao = Nova(cn);
            var dal = new BonificacaoItemDal(cn);
            var item = new BonificacaoItem { Bonificacao = bonificacao, Produto = BaseAD.Produto, Deposito = BaseAD.Deposito, Lote = "L1", Quantidade = 3, ValorUnitario = 4.5M };
            dal.Salvar(item);
            Assert.True(item.Id > 0);
            // This Carregar takes only the id, with no CargaBusca argument.
            Assert.Equal(3, dal.Carregar(item.Id).Quantidade);
            // The Grade load fills the item's deposit, whose name comes from Preparar.
            var listado = Assert.Single(dal.Listar(bonificacao, null, "L1", CargaBusca.Grade));
            Assert.Equal("Deposito Base AD", listado.Deposito.Nome);
            dal.Excluir(item.Id);
            Assert.Null(dal.Carregar(item.Id));
        }
    }
}
