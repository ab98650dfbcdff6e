/*
 * Drives occurrences, samples and Sac cases through their status steps, then checks what Carregar
 * and the grid listing return. The occurrence test borrows a sale and sale item from
 * DalTests_Venda's helpers, so its listing can be filtered by sale and show the item's sale and
 * deposit.
 */
using System;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Core.Tests
{
    [Collection("Database")]
    public sealed class DalTests_Ocorrencia
    {
        readonly DatabaseFixture _db;
        public DalTests_Ocorrencia(DatabaseFixture db) { _db = db; }

        [Fact]
        public void OcorrenciaDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var venda = DalTests_Venda.NovaVenda(cx, b);
            var item = DalTests_Venda.NovoItem(cx, b, venda);
            var dal = new OcorrenciaDal(cx);
            var o = new Ocorrencia { IdEmpresa = b.Empresa.Id, DataHora = DateTimeOffset.Now, Tipo = OcorrenciaTipo.Falta, Pessoa = b.Cliente, Produto = b.Produto, VendaItem = item, Quantidade = 2, Observacao = CenarioEz.Unico("Obs") };
            dal.Salvar(o);
            // The steps run in order: Atender with the deposit and lot, then the delivered
            // quantity, then the status. The reload expects Finalizado with DataHoraConclusao
            // filled.
            dal.Atender(o.Id, b.Deposito, "L1");
            dal.AlterarQuantidadeEntregue(o.Id, 2);
            dal.AlterarStatus(o.Id, OcorrenciaStatus.Finalizado);

            var lida = dal.Carregar(o.Id);
            Assert.Equal(OcorrenciaStatus.Finalizado, lida.Status);
            Assert.NotNull(lida.DataHoraConclusao);
            Assert.Equal("L1", lida.Lote);
            Assert.Equal(2m, lida.QuantidadeEntregue);
            Assert.Equal(b.Produto.Nome, lida.Produto.Nome);
            var grade = Assert.Single(dal.Listar(b.Empresa, produto: b.Produto, venda: venda, status: OcorrenciaStatus.Finalizado, carga: CargaBusca.Grade));
            Assert.Equal(venda.Id, grade.VendaItem.Venda.Id);
            // The grid row is expected to reach through its sale item to the scenario deposit's
            // name.
            Assert.Equal(b.Deposito.Nome, grade.VendaItem.Deposito.Nome);
            Assert.Empty(dal.Listar(b.Empresa, romaneio: new RomaneioEntrega { Id = 1 }, fornecedor: b.Cliente));

            dal.Excluir(o.Id);
            Assert.Null(dal.Carregar(o.Id));
        }

        [Fact]
        public void OcorrenciaAmostraDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new OcorrenciaAmostraDal(cx);
            var o = new OcorrenciaAmostra { Amostra = b.Produto, Empresa = b.Empresa, Usuario = b.Usuario, DataHora = DateTimeOffset.Now, Tipo = OcorrenciaAmostraTipo.Avaria, Quantidade = 1, Observacao = CenarioEz.Unico("Avaria") };
            dal.Salvar(o);
            // Passing a user with Resolvido is expected to record that user and a conclusion time.
            dal.AlterarStatus(o.Id, OcorrenciaAmostraStatus.Resolvido, b.Usuario);

            var lida = dal.Carregar(o.Id);
            Assert.Equal(OcorrenciaAmostraStatus.Resolvido, lida.Status);
            Assert.Equal(b.Usuario.Id, lida.UsuarioConclusao.Id);
            Assert.NotNull(lida.DataHoraConclusao);
            var item = Assert.Single(dal.Listar(b.Empresa, observacao: o.Observacao, carga: CargaBusca.Grade));
            // The grid load reaches through the sample product to its unit, so the scenario unit's
            // Sigla is expected there.
            Assert.Equal(b.Unidade.Sigla, item.Amostra.UnidadeMedida.Sigla);
            Assert.Equal(b.Usuario.Nome, item.UsuarioConclusao.Nome);

            dal.Excluir(o.Id);
            Assert.Null(dal.Carregar(o.Id));
        }

        [Fact]
        public void SacDal_SalvaAtendeConcluiListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new SacDal(cx);
            var s = new Sac { IdEmpresa = b.Empresa.Id, DataHora = DateTimeOffset.Now, Tipo = SacTipo.Troca, Cliente = b.Cliente, Produto = b.Produto, Lote = "L3", Quantidade = 1, Motivo = CenarioEz.Unico("Motivo") };
            dal.Salvar(s);
            // Atender sets the deposit and Concluir the form of settlement; the reload expects
            // status Concluido.
            dal.Atender(s.Id, b.Deposito);
            dal.Concluir(s.Id, SacFormaAtendimento.Credito);

            var lido = dal.Carregar(s.Id);
            Assert.Equal(SacStatus.Concluido, lido.Status);
            Assert.Equal(SacFormaAtendimento.Credito, lido.FormaAtendimento);
            Assert.Equal(b.Deposito.Nome, lido.Deposito.Nome);
            // Single with a predicate picks this case out, since other rows could match the same
            // filters.
            var item = Assert.Single(dal.Listar(b.Empresa, tipo: SacTipo.Troca, status: SacStatus.Concluido, pessoa: b.Cliente, deposito: b.Deposito, produto: b.Produto, carga: CargaBusca.Grade), x => x.Id == s.Id);
            Assert.Equal(b.Deposito.Nome, item.Deposito.Nome);

            dal.Excluir(s.Id);
            Assert.Null(dal.Carregar(s.Id));
        }
    }
}
