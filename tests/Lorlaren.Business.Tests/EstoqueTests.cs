/*
 * Tests stock changes through EstoqueMovimentacaoBll and EstoqueTransferenciaBll against the
 * shared fixture. Each test creates its own product, so balances start from nothing, and the
 * transfer tests create their own destination depot. Balances are read back with
 * EstoqueDal.Carregar for the product and depot, with a null lot. Saving a transfer reserves stock
 * at the origin, saving it again replaces that reservation, Finalizar moves the quantity to the
 * destination and Cancelar releases the reservation. A finished transfer refuses any further
 * change.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Business.Tests
{
    /// <summary>Stock movements and transfers between depots.</summary>
    [Collection("Database")]
    public sealed class EstoqueTests
    {
        readonly DatabaseFixture _db;
        public EstoqueTests(DatabaseFixture db) { _db = db; }

        /// <summary>
        /// Builds a movement on the fixture's depot. estoque changes the quantity and reservado
        /// changes the reservation; validation refuses changing both at once.
        /// </summary>
        EstoqueMovimentacao Mov(Produto produto, decimal estoque, decimal reservado, string lote = null) => new EstoqueMovimentacao
        {
            IdEmpresa = _db.Empresa.Id, Usuario = _db.Usuario, Deposito = _db.Deposito, Produto = produto, Lote = lote,
            Origem = "Teste", Operacao = "Teste", Id1 = 1, Estoque = estoque, Reservado = reservado, Descricao = "Teste",
        };

        [Fact]
        public void EstoqueMovimentacao_EntradaReservaESaida_MudamOSaldo()
        {
            using var cx = new Conexao();
            var produto = _db.NovoProduto(cx);
            // Entrada commits 10 units in its own transaction before this test starts its own.
            _db.Entrada(cx, produto, 10);

            cx.StartTransaction();
            // Reserve 4, then take 3 out. Quantity 10 − 3 = 7, reserved 4, and saldo 7 − 4 = 3, as
            // asserted below.
            EstoqueMovimentacaoBll.Salvar(Mov(produto, 0, 4), cx);
            EstoqueMovimentacaoBll.Salvar(Mov(produto, -3, 0), cx);
            cx.Commit();

            var estoque = new EstoqueDal(cx).Carregar(produto, _db.Deposito, null);
            Assert.Equal(7m, estoque.Quantidade);
            Assert.Equal(4m, estoque.Reservado);
            Assert.Equal(3m, estoque.Saldo);
        }

        [Fact]
        public void EstoqueMovimentacao_Validar_RecusaLoteMultiploQuantidadesESaldo()
        {
            using var cx = new Conexao();
            // A product that needs a lot and sells in multiples of 2; it gets no stock.
            var comLote = _db.NovoProduto(cx, possuiLote: true, multiplo: 2);
            var semLote = _db.NovoProduto(cx);
            _db.Entrada(cx, semLote, 5);

            // Asserts that validation fails and returns the collected message, which can hold
            // several errors at once.
            string Erro(EstoqueMovimentacao m)
            {
                string resposta = null;
                Assert.False(m.Validar(cx, ref resposta));
                return resposta;
            }

            // Quantity 3 with no lot breaks two rules, and both messages come back in one
            // response.
            var lote = Erro(Mov(comLote, 3, 0));
            Assert.Contains("O produto usa lote e o lote não foi preenchido", lote);
            Assert.Contains("O estoque movimentado deve ser múltiplo de", lote);
            Assert.Contains("O produto não usa lote e o lote foi preenchido", Erro(Mov(semLote, 1, 0, "L1")));
            Assert.Contains("A quantidade movimentada deve ser diferente de zero", Erro(Mov(semLote, 0, 0)));
            Assert.Contains("Não é possível movimentar estoque e reserva ao mesmo tempo", Erro(Mov(semLote, 1, 1)));
            // Reserving 6 or taking out 6 when 5 are in stock both fail. The check stops after the
            // quoted 5, so the decimal formatting that follows is not tested.
            Assert.Contains("O saldo disponível para estoque é de \"5", Erro(Mov(semLote, 0, 6)));
            Assert.Contains("O saldo disponível para estoque é de \"5", Erro(Mov(semLote, -6, 0)));

            // This movement also fails validation, yet the error is about the missing transaction,
            // so Salvar checks the connection first.
            var naoSalva = Assert.Throws<ArgumentException>(() => EstoqueMovimentacaoBll.Salvar(Mov(semLote, -6, 0), cx));
            Assert.Equal("A conexão deve estar aberta e transacionando", naoSalva.Message);
        }

        [Fact]
        public void EstoqueTransferencia_SalvarReservaNaOrigemEFinalizarMoveParaODestino()
        {
            using var cx = new Conexao();
            var produto = _db.NovoProduto(cx);
            var destino = new Deposito { IdEmpresa = _db.Empresa.Id, Nome = DatabaseFixture.Unico("Destino") };
            new DepositoDal(cx).Salvar(destino);
            _db.Entrada(cx, produto, 10);

            var transferencia = new EstoqueTransferencia
            {
                Origem = _db.Deposito, Destino = destino, DataHora = DateTimeOffset.Now,
                Itens = new List<EstoqueTransferenciaItem> { new EstoqueTransferenciaItem { Produto = produto, Quantidade = 4, ValorUnitario = 6 } },
            };
            transferencia.Validar();
            transferencia.Itens[0].Validar();
            cx.StartTransaction();
            EstoqueTransferenciaBll.Salvar(transferencia, cx);
            cx.Commit();
            // Saving reserves 4 at the origin; the quantity there stays 10.
            Assert.Equal(4m, new EstoqueDal(cx).Carregar(produto, _db.Deposito, null).Reservado);

            // Changing the quantity releases the old reservation and takes the new one.
            transferencia.Itens[0].Quantidade = 6;
            cx.StartTransaction();
            EstoqueTransferenciaBll.Salvar(transferencia, cx);
            cx.Commit();
            Assert.Equal(6m, new EstoqueDal(cx).Carregar(produto, _db.Deposito, null).Reservado);

            cx.StartTransaction();
            // Finalizar takes the 6 reserved units out of the origin and adds them to the
            // destination: origin 10 − 6 = 4 with 0 reserved, destination 6.
            EstoqueTransferenciaBll.Finalizar(transferencia.Id, cx);
            cx.Commit();

            var origem = new EstoqueDal(cx).Carregar(produto, _db.Deposito, null);
            Assert.Equal(4m, origem.Quantidade);
            Assert.Equal(0m, origem.Reservado);
            Assert.Equal(6m, new EstoqueDal(cx).Carregar(produto, destino, null).Quantidade);
            Assert.Equal(TransferenciaStatus.Finalizado, new EstoqueTransferenciaDal(cx).Carregar(transferencia.Id, CargaBusca.Simples).Status);

            // A finished transfer can't be changed, cancelled or deleted.
            cx.StartTransaction();
            // A transaction is open, so these refusals come from the Finalizado status, not from a
            // missing transaction; the rollback then discards the transaction.
            Assert.Throws<ArgumentException>(() => EstoqueTransferenciaBll.Salvar(transferencia, cx));
            Assert.Throws<ArgumentException>(() => EstoqueTransferenciaBll.Cancelar(transferencia.Id, cx));
            Assert.Throws<ArgumentException>(() => EstoqueTransferenciaBll.Excluir(transferencia.Id, cx));
            cx.RollBack();
        }

        [Fact]
        public void EstoqueTransferencia_CancelarLiberaAReserva()
        {
            using var cx = new Conexao();
            var produto = _db.NovoProduto(cx);
            var destino = new Deposito { IdEmpresa = _db.Empresa.Id, Nome = DatabaseFixture.Unico("Destino") };
            new DepositoDal(cx).Salvar(destino);
            _db.Entrada(cx, produto, 10);
            var transferencia = new EstoqueTransferencia
            {
                Origem = _db.Deposito, Destino = destino, DataHora = DateTimeOffset.Now,
                Itens = new List<EstoqueTransferenciaItem> { new EstoqueTransferenciaItem { Produto = produto, Quantidade = 3, ValorUnitario = 6 } },
            };
            cx.StartTransaction();
            EstoqueTransferenciaBll.Salvar(transferencia, cx);
            // Saving and cancelling in one transaction: the 3 reserved units are released and the
            // quantity of 10 is never touched.
            EstoqueTransferenciaBll.Cancelar(transferencia.Id, cx);
            cx.Commit();

            var origem = new EstoqueDal(cx).Carregar(produto, _db.Deposito, null);
            Assert.Equal(10m, origem.Quantidade);
            Assert.Equal(0m, origem.Reservado);
            Assert.Equal(TransferenciaStatus.Cancelado, new EstoqueTransferenciaDal(cx).Carregar(transferencia.Id, CargaBusca.Simples).Status);
        }

        [Fact]
        public void EstoqueTransferencia_Validar_RecusaDepositosItensEQuantidades()
        {
            string resposta = null;
            // The same depot on both sides and an empty item list give two messages, joined by
            // NewLine in this order.
            Assert.False(new EstoqueTransferencia { Origem = _db.Deposito, Destino = _db.Deposito, Itens = new List<EstoqueTransferenciaItem>() }.Validar(ref resposta));
            Assert.Equal("A origem e o destino não podem ser o mesmo" + Environment.NewLine + "A transferência deve ter ao mesmo um item", resposta);

            // The product is never saved; item validation here works only on the values in memory.
            var produto = new Produto { Id = 1, PossuiLote = true, MultiploVenda = 2 };
            Assert.False(new EstoqueTransferenciaItem { Produto = produto, Quantidade = 3, ValorUnitario = 0 }.Validar(ref resposta));
            // The multiple is formatted with four decimals and a comma, following the pt-BR
            // culture set when the module starts.
            Assert.Equal("O produto USA LOTE e o lote NÃO foi preenchido" + Environment.NewLine +
                "A quantidade deve serm multipla de 2,0000" + Environment.NewLine +
                "O valor unitário deve ser maior que zero", resposta);
        }
    }
}
