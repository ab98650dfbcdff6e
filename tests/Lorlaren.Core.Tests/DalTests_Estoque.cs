/*
 * Checks the stock Dals against movements saved through EstoqueMovimentacaoDal: balances, per-lot
 * and per-deposit stock, counts and transfers. Each test makes its own product or deposit with a
 * Unico name. That way Assert.Single or a count of 2 sees only rows the test itself saved, while
 * the company, user and main deposit come from the shared CenarioEz.
 */
using System;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Core.Tests
{
    [Collection("Database")]
    public sealed class DalTests_Estoque
    {
        readonly DatabaseFixture _db;
        public DalTests_Estoque(DatabaseFixture db) { _db = db; }

        /// <summary>
        /// Builds an unsaved adjustment for product p in the scenario deposit; estoque is the
        /// signed quantity change and reservado the reserved change. Origem "Teste" with Id1 set to
        /// the product Id is the pair GetSaldos is queried with below.
        /// </summary>
        static EstoqueMovimentacao Movimento(CenarioEz b, Produto p, decimal estoque, decimal reservado = 0, string lote = null) => new EstoqueMovimentacao
        {
            IdEmpresa = b.Empresa.Id, Usuario = b.Usuario, Deposito = b.Deposito, Produto = p, Lote = lote,
            Origem = "Teste", Operacao = "Ajuste", Id1 = p.Id, Estoque = estoque, Reservado = reservado, Descricao = "Teste",
        };

        /// <summary>
        /// Worked sums: stock 10 + (−3) + 0 = 7 and reserved 0 + 0 + 2 = 2. The −3 row is processed
        /// while only the first two rows exist, so its EstoqueSaldo is expected to be 7. The
        /// product row is then expected to show the same 7 and 2.
        /// </summary>
        [Fact]
        public void EstoqueMovimentacaoDal_SomaOsSaldos()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var p = b.NovoProduto(cx, "Movimentado");
            var dal = new EstoqueMovimentacaoDal(cx);
            dal.Salvar(Movimento(b, p, 10));
            var saida = Movimento(b, p, -3);
            dal.Salvar(saida);
            dal.Processar(saida);
            dal.Salvar(Movimento(b, p, 0, 2));

            Assert.Equal(7m, dal.EstoqueAtual(p, b.Deposito));
            var saldo = Assert.Single(dal.GetSaldos("Teste", p.Id));
            Assert.Equal(7m, saldo.Estoque);
            Assert.Equal(2m, saldo.Reservado);
            // The one-hour window either side of now covers the three rows just saved.
            var lista = dal.Listar(DateTimeOffset.Now.AddHours(-1), DateTimeOffset.Now.AddHours(1), b.Empresa, produto: p, carga: CargaBusca.Grade);
            Assert.Equal(3, lista.Count);
            var processado = Assert.Single(lista, x => x.Id == saida.Id);
            Assert.True(processado.Processado);
            Assert.Equal(7m, processado.EstoqueSaldo);
            Assert.Equal(b.Usuario.Nome, processado.Usuario.Nome);
            // The cut-off is five minutes ahead so the movements saved moments ago fall before it.
            Assert.Equal(7m, Assert.Single(dal.ListarSaldoEstoque(DateTime.Now.AddMinutes(5), b.Empresa, null, p, CargaBusca.Grade)).Quantidade);

            var produto = new ProdutoDal(cx).Carregar(p.Id, CargaBusca.Simples);
            Assert.Equal(7m, produto.Estoque);
            Assert.Equal(2m, produto.EstoqueReservado);
        }

        /// <summary>
        /// Two lots, L1 with 5 and L2 with 4. Carregar by lot gives 4, Listar gives one row per
        /// lot, and the deposit total is 5 + 4 = 9. ListarLotes is expected in L1, L2 order.
        /// </summary>
        [Fact]
        public void EstoqueDal_CarregaEListaOEstoqueMovimentado()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var p = b.NovoProduto(cx, "Estocado");
            new EstoqueMovimentacaoDal(cx).Salvar(Movimento(b, p, 5, lote: "L1"));
            new EstoqueMovimentacaoDal(cx).Salvar(Movimento(b, p, 4, lote: "L2"));
            var dal = new EstoqueDal(cx);

            Assert.Equal(4m, dal.Carregar(p, b.Deposito, "L2").Quantidade);
            Assert.Equal(2, dal.Listar(p, CargaBusca.Grade).Count);
            Assert.Equal(9m, Assert.Single(dal.ListarDepositos(p), x => x.Deposito.Id == b.Deposito.Id).Quantidade);
            Assert.Equal(new[] { "L1", "L2" }, dal.ListarLotes(p, b.Deposito).ConvertAll(x => x.Lote));
            Assert.Contains(dal.Listar(b.Empresa, b.Deposito, CargaBusca.Grade), x => x.Produto.Id == p.Id && x.Produto.Nome == p.Nome);
        }

        /// <summary>
        /// The product holds 6 before a count of 8 is saved, so EstoqueAnterior is expected to keep
        /// that 6, not the counted amount.
        /// </summary>
        [Fact]
        public void EstoqueContagemDal_GuardaOEstoqueAnterior()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var p = b.NovoProduto(cx, "Contado");
            new EstoqueMovimentacaoDal(cx).Salvar(Movimento(b, p, 6));
            var dal = new EstoqueContagemDal(cx);
            var c = new EstoqueContagem { DataHora = DateTimeOffset.Now.AddMinutes(-1), Deposito = b.Deposito, Produto = p, Quantidade = 8 };
            dal.Salvar(c);
            dal.AlterarStatus(c.Id, StatusContagem.Processado);

            var lida = dal.Carregar(c.Id);
            Assert.Equal(6m, lida.EstoqueAnterior);
            Assert.Equal(StatusContagem.Processado, lida.Status);
            Assert.Equal(p.Nome, lida.Produto.Nome);
            Assert.Single(dal.Listar(status: new[] { StatusContagem.Processado }, produto: p, carga: CargaBusca.Grade));

            dal.Excluir(c.Id);
            Assert.Null(dal.Carregar(c.Id));
        }

        /// <summary>
        /// One item of 3 at 10 each gives the expected grid Total of 3 × 10 = 30.
        /// </summary>
        [Fact]
        public void EstoqueTransferenciaDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var destino = new Deposito { IdEmpresa = b.Empresa.Id, Nome = CenarioEz.Unico("Destino") };
            new DepositoDal(cx).Salvar(destino);
            var dal = new EstoqueTransferenciaDal(cx);
            var t = new EstoqueTransferencia { DataHora = DateTimeOffset.Now, Origem = b.Deposito, Destino = destino, Motorista = b.Cliente, Observacao = "Teste" };
            dal.Salvar(t);
            new EstoqueTransferenciaItemDal(cx).Salvar(new EstoqueTransferenciaItem { Transferencia = t, Produto = b.Produto, Quantidade = 3, ValorUnitario = 10 });
            dal.AlterarStatus(t.Id, TransferenciaStatus.Finalizado);

            var lida = dal.Carregar(t.Id);
            Assert.Equal(TransferenciaStatus.Finalizado, lida.Status);
            Assert.Equal(destino.Id, lida.Destino.Id);
            var item = Assert.Single(dal.Listar(DateTimeOffset.Now.AddHours(-1), DateTimeOffset.Now.AddHours(1), destino: destino, carga: CargaBusca.Grade));
            Assert.Equal(30m, item.Total);
            Assert.Equal(b.Cliente.RazaoSocial, item.Motorista.RazaoSocial);

            // Items that point to the transfer are deleted before the transfer itself.
            foreach (var i in new EstoqueTransferenciaItemDal(cx).Listar(t))
                new EstoqueTransferenciaItemDal(cx).Excluir(i.Id);
            dal.Excluir(t.Id);
            Assert.Null(dal.Carregar(t.Id));
        }

        /// <summary>
        /// A transfer with no items must still appear in the grid listing, with Total 0 rather than
        /// being left out.
        /// </summary>
        [Fact]
        public void EstoqueTransferenciaDal_ListaNaGradeTransferenciaSemItens()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var destino = new Deposito { IdEmpresa = b.Empresa.Id, Nome = CenarioEz.Unico("Vazio") };
            new DepositoDal(cx).Salvar(destino);
            var t = new EstoqueTransferencia { DataHora = DateTimeOffset.Now, Origem = b.Deposito, Destino = destino };
            new EstoqueTransferenciaDal(cx).Salvar(t);

            var lida = Assert.Single(new EstoqueTransferenciaDal(cx).Listar(DateTimeOffset.Now.AddHours(-1), DateTimeOffset.Now.AddHours(1), destino: destino, carga: CargaBusca.Grade));
            Assert.Equal(t.Id, lida.Id);
            Assert.Equal(0m, lida.Total);
        }

        [Fact]
        public void EstoqueTransferenciaItemDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            // Origin and destination are both the scenario deposit; this test only looks at the
            // item.
            var t = new EstoqueTransferencia { DataHora = DateTimeOffset.Now, Origem = b.Deposito, Destino = b.Deposito };
            new EstoqueTransferenciaDal(cx).Salvar(t);
            var dal = new EstoqueTransferenciaItemDal(cx);
            var i = new EstoqueTransferenciaItem { Transferencia = t, Produto = b.Produto, Lote = "L9", Quantidade = 2, ValorUnitario = 1.5m };
            dal.Salvar(i);

            Assert.Equal(1.5m, dal.Carregar(i.Id).ValorUnitario);
            // Lists by the transfer and lot L9, with null for the second filter.
            Assert.Equal(b.Produto.Nome, Assert.Single(dal.Listar(t, null, "L9", CargaBusca.Grade)).Produto.Nome);

            dal.Excluir(i.Id);
            Assert.Null(dal.Carregar(i.Id));
        }
    }
}
