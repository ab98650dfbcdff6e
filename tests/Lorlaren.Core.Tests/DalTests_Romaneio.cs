/*
 * Tests for RomaneioEntrega records, their items and the vehicles they use. A romaneio is saved
 * for a company, its items point at sale items built by DalTests_Venda, and status changes go
 * through AlterarStatus. NovoVeiculo builds and saves a vehicle owned by the scenario client, with
 * a random plate.
 */
using System;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Core.Tests
{
    [Collection("Database")]
    public sealed class DalTests_Romaneio
    {
        readonly DatabaseFixture _db;
        public DalTests_Romaneio(DatabaseFixture db) { _db = db; }

        static Veiculo NovoVeiculo(Conexao cx, CenarioEz b)
        {
            // The plate is "ABC" plus a number from 1000 to 9999, so repeated runs mostly get
            // different plates; the vehicle test later expects a single match by plate.
            var v = new Veiculo { IsAtivo = AtivoInativo.Ativo, Proprietario = b.Cliente, Placa = "ABC" + new Random().Next(1000, 9999), Uf = UnidadeFederativa.MG, Renavam = "123", TipoRodado = VeiculoRodado.Truck, TipoCarroceria = VeiculoCarroceria.Aberta };
            new VeiculoDal(cx).Salvar(v);
            return v;
        }

        [Fact]
        public void RomaneioEntregaDal_SalvaFinalizaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var venda = DalTests_Venda.NovaVenda(cx, b);
            var item = DalTests_Venda.NovoItem(cx, b, venda, 5);
            var dal = new RomaneioEntregaDal(cx);
            var r = new RomaneioEntrega { IdEmpresa = b.Empresa.Id, Previsao = DateTime.Today.AddDays(1), Observacao = "Manhã", Motorista = b.Cliente, Veiculo = NovoVeiculo(cx, b) };
            dal.Salvar(r);
            new RomaneioEntregaItemDal(cx).Salvar(new RomaneioEntregaItem { Romaneio = r, VendaItem = item, Quantidade = 5 });
            // Finalizing must also stamp Finalizacao, which is checked below.
            dal.AlterarStatus(r.Id, RomaneioStatus.Finalizado);

            var lido = dal.Carregar(r.Id);
            Assert.Equal(RomaneioStatus.Finalizado, lido.Status);
            Assert.NotNull(lido.Finalizacao);
            Assert.Equal(r.Veiculo.Placa, lido.Veiculo.Placa);
            Assert.Single(lido.Itens);
            // Filtered by status, dates, client and product, the grade row for this romaneio must
            // total 50 for the 5 units delivered.
            var grade = Assert.Single(dal.Listar(b.Empresa, RomaneioStatus.Finalizado, DateTime.Today, DateTime.Today.AddDays(1), cliente: b.Cliente, produto: b.Produto, carga: CargaBusca.Grade), x => x.Id == r.Id);
            Assert.Equal(50m, grade.Total);
            // A person created just now has no delivered items, so nothing is pending return.
            Assert.Empty(dal.ListarItensPendentesDevolucao(b.NovaPessoa(cx, "Sem devolucao")));

            // The items are deleted one by one before the romaneio itself.
            foreach (var i in lido.Itens)
                new RomaneioEntregaItemDal(cx).Excluir(i.Id);
            dal.Excluir(r.Id);
            Assert.Null(dal.Carregar(r.Id));
        }

        [Fact]
        public void RomaneioEntregaItemDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var venda = DalTests_Venda.NovaVenda(cx, b);
            var vendaItem = DalTests_Venda.NovoItem(cx, b, venda);
            // No status is set here; the Listar below finds the item under
            // RomaneioStatus.Programado.
            var r = new RomaneioEntrega { IdEmpresa = b.Empresa.Id, Previsao = DateTime.Today };
            new RomaneioEntregaDal(cx).Salvar(r);
            var dal = new RomaneioEntregaItemDal(cx);
            var i = new RomaneioEntregaItem { Romaneio = r, VendaItem = vendaItem, Quantidade = 4, Observacao = "Frágil" };
            dal.Salvar(i);
            // Sets the item's EmpresaNota to the company, which lets the hasEmpresaNota: true
            // filter below find it.
            dal.VincularEmpresaNota(i.Id, b.Empresa.Id);

            Assert.Equal(b.Empresa.Id, dal.Carregar(i.Id, CargaBusca.Simples).EmpresaNota.Id);
            var item = Assert.Single(dal.Listar(r, statusRomaneio: new[] { RomaneioStatus.Programado }, hasEmpresaNota: true, carga: CargaBusca.Grade));
            // The grade load reaches through the sale item to the sale's client and to the item's
            // Deposito.
            Assert.Equal(b.Cliente.RazaoSocial, item.VendaItem.Venda.Cliente.RazaoSocial);
            Assert.Equal(b.Deposito.Nome, item.VendaItem.Deposito.Nome);

            dal.Excluir(i.Id);
            Assert.Null(dal.Carregar(i.Id, CargaBusca.Simples));
        }

        [Fact]
        public void VeiculoDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new VeiculoDal(cx);
            var v = NovoVeiculo(cx, b);

            var lido = dal.Carregar(v.Id);
            Assert.Equal(UnidadeFederativa.MG, lido.Uf);
            Assert.Equal(VeiculoRodado.Truck, lido.TipoRodado);
            Assert.Equal(b.Cliente.RazaoSocial, Assert.Single(dal.Listar(v.Placa, true)).Proprietario.RazaoSocial);

            dal.Excluir(v.Id);
            // After deletion, listing by the plate returns nothing.
            Assert.Empty(dal.Listar(v.Placa, false));
        }
    }
}
