/*
 * Tests for the sale DALs: the sale itself, its items, payment installments, commissioned people
 * and margin analysis. NovaVenda and NovoItem build the common rows on the scenario returned by
 * CenarioEz.Obter and save them at once, so callers get objects with their Ids set. Being internal
 * static, they can be called from other test classes too. Each test deletes what it made child
 * first, removing items before their sale or analysis.
 */
using System;
using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Core.Tests
{
    [Collection("Database")]
    public sealed class DalTests_Venda
    {
        readonly DatabaseFixture _db;
        public DalTests_Venda(DatabaseFixture db) { _db = db; }

        internal static Venda NovaVenda(Conexao cx, CenarioEz b)
        {
            var v = new Venda
            {
                IdEmpresa = b.Empresa.Id, Tipo = TipoVenda.Venda, DataHora = DateTimeOffset.Now, Cliente = b.Cliente,
                FormaCobranca = b.Forma, CondicaoPagamento = b.Condicao, Comprador = CenarioEz.Unico("Comprador"),
                PrevisaoEntrega = DateTime.Today.AddDays(2),
            };
            new VendaDal(cx).Salvar(v);
            return v;
        }

        /// <summary>
        /// Quantity defaults to 4, so with ValorUnitario 10 and CustoCadastro 6 callers get a fixed
        /// line to check against.
        /// </summary>
        internal static VendaItem NovoItem(Conexao cx, CenarioEz b, Venda v, decimal quantidade = 4)
        {
            var i = new VendaItem
            {
                Venda = v, Produto = b.Produto, UnidadeMedida = b.Unidade, Deposito = b.Deposito, Quantidade = quantidade,
                ValorUnitario = 10, CustoCadastro = 6, Ambiente = "Sala",
            };
            new VendaItemDal(cx).Salvar(i);
            return i;
        }

        [Fact]
        public void VendaDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new VendaDal(cx);
            // The address is saved first so that it has an Id to attach to the sale.
            var endereco = new PessoaEndereco { IdPessoa = b.Cliente.Id, Endereco = new Endereco { Logradouro = "Rua D", Cidade = b.Cidade } };
            new PessoaEnderecoDal(cx).Salvar(endereco);
            var v = NovaVenda(cx, b);
            v.ClienteEndereco = endereco;
            // This second Salvar runs on a sale that already has an Id and stores the attached
            // address.
            dal.Salvar(v);
            NovoItem(cx, b, v);
            v.ObservacaoRomaneio = "Entregar de manhã";
            // The delivery-run note is written by its own method, after the last general Salvar.
            dal.SalvarObservacaoRomaneio(v);
            dal.AlterarStatus(b.Empresa, v.Id, StatusVenda.Faturado);
            // Status and the picked-up flag are changed by Id through the DAL, not on v, so the
            // checks read the sale back.
            dal.MarcarRetirado(b.Empresa.Id, v.Id);

            var lida = dal.Carregar(b.Empresa, v.Id);
            Assert.Equal(StatusVenda.Faturado, lida.Status);
            Assert.Equal(endereco.Id, lida.ClienteEndereco.Id);
            Assert.Equal(b.Produto.Nome, Assert.Single(lida.Itens).Produto.Nome);
            Assert.True(lida.IsRetirado);
            Assert.Equal("Entregar de manhã", lida.ObservacaoRomaneio);
            Assert.Equal(b.Condicao.Nome, lida.CondicaoPagamento.Nome);
            // The date set two days ahead in NovaVenda must come back unchanged.
            Assert.Equal(DateTime.Today.AddDays(2), lida.PrevisaoEntrega);
            // The sale just made must be the customer's latest.
            Assert.Equal(v.Id, dal.UltimaCliente(b.Cliente).Id);

            var lista = dal.Listar(b.Empresa, TipoVenda.Venda, StatusVenda.Faturado, cliente: b.Cliente, carga: CargaBusca.Grade);
            // The Grade list gives Total from the single item: 4 × 10 = 40.
            Assert.Contains(lista, x => x.Id == v.Id && x.Total == 40m);

            // Items are removed one by one before the sale that holds them.
            foreach (var item in lida.Itens)
                new VendaItemDal(cx).Excluir(item.Id);
            dal.Excluir(b.Empresa, v.Id);
            Assert.Null(dal.Carregar(b.Empresa, v.Id));
        }

        [Fact]
        public void VendaItemDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var v = NovaVenda(cx, b);
            var dal = new VendaItemDal(cx);
            var i = NovoItem(cx, b, v);
            // One of the 4 units is cancelled; Quantidade must stay 4 and QuantidadeCancelada
            // become 1.
            dal.AlterarCancelamento(i.Id, 1);
            // With 1 cancelled and 3 delivered, none of the 4 units is left to deliver.
            i.QuantidadeEntregue = 3;
            dal.AlterarQuantidadeEntregue(i);

            var lido = dal.Carregar(i.Id, CargaBusca.Grade);
            Assert.Equal(4m, lido.Quantidade);
            Assert.Equal(1m, lido.QuantidadeCancelada);
            Assert.Equal(b.Produto.Nome, lido.Produto.Nome);
            Assert.Equal(b.Deposito.Nome, lido.Deposito.Nome);
            // Saving the delivered quantity must also stamp the time of the last delivery.
            Assert.NotNull(lido.DataHoraUltimaEntrega);
            // The loaded item must carry the product's CustoMedio.
            Assert.Equal(b.Produto.CustoMedio, lido.CustoMedio);

            var lista = dal.Listar(b.Empresa, v, carga: CargaBusca.Grade, ativo: true, entregaPendente: false, ambiente: "Sala");
            Assert.Equal(b.Cliente.RazaoSocial, Assert.Single(lista).Venda.Cliente.RazaoSocial);
            // All the optional filters are null, so only the sale type and the final flag restrict
            // the demand list, which must include the scenario's product.
            Assert.Contains(dal.ListarDemandaPorProduto(b.Empresa, null, null, null, null, null, null, null, TipoVenda.Venda, true), x => x.IdProduto == b.Produto.Id);

            dal.Excluir(i.Id);
            Assert.Null(dal.Carregar(i.Id, CargaBusca.Simples));
        }

        [Fact]
        public void VendaFaturaDal_SalvaLinkaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var v = NovaVenda(cx, b);
            var dal = new VendaFaturaDal(cx);
            var vf = new VendaFatura { Venda = v, Parcela = 1, FormaCobranca = b.Forma, Vencimento = DateTime.Today.AddDays(30), Valor = 40 };
            dal.Salvar(vf);
            var f = DalTests_Fatura.NovaFatura(cx, b, 40);
            // The installment is tied to an existing invoice after being saved; the link must then
            // show from both sides, on the installment's Fatura and in the invoice list filtered
            // by sale.
            dal.LinkarFatura(vf.Id, f);

            Assert.Equal(f.Id, dal.Carregar(vf.Id).Fatura.Id);
            Assert.Equal(b.Forma.Nome, Assert.Single(dal.Listar(v, null, CargaBusca.Grade)).FormaCobranca.Nome);
            Assert.Contains(new FaturaDal(cx).Listar(FaturaTipo.ContasReceber, venda: v), x => x.Id == f.Id);

            dal.Excluir(vf.Id);
            Assert.Null(dal.Carregar(vf.Id));
        }

        [Fact]
        public void VendaComissionadosDal_SalvaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var v = NovaVenda(cx, b);
            var dal = new VendaComissionadosDal(cx);
            // Here the scenario's customer is also the commissioned seller of the sale.
            dal.Salvar(new VendaComissionado { Venda = v, Pessoa = b.Cliente, Tipo = ComissionadoTipo.Vendedor, ComissaoAliquota = 2.5m });

            var c = Assert.Single(dal.Listar(v, CargaBusca.Grade));
            Assert.Equal(2.5m, c.ComissaoAliquota);
            Assert.Equal(b.Cliente.RazaoSocial, c.Pessoa.RazaoSocial);
            // VendaDal.Ultima for that person must give this sale.
            Assert.Equal(v.Id, new VendaDal(cx).Ultima(b.Cliente).Id);

            // Commissioned rows are removed by sale and person, with no row Id.
            dal.Excluir(v, b.Cliente);
            Assert.Empty(dal.Listar(v));
        }

        [Fact]
        public void VendaAnaliseDal_SalvaCarregaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var v = NovaVenda(cx, b);
            var dal = new VendaAnaliseDal(cx);
            var a = new VendaAnalise { Venda = v, ValorVendaProvisorio = 400, MediaMargemProvisoria = 35 };
            dal.Salvar(a);
            // The analysis item points at a new sale item and at the analysis saved just before,
            // which has its Id by then.
            new VendaAnaliseItemDal(cx).Salvar(new VendaAnaliseItem { VendaAnalise = a, VendaItem = NovoItem(cx, b, v), CustoBase = 6, MargemBruta = 40 });

            // Completa must load the analysis with its Itens; after deletion, a Simples load is
            // enough to see that it is gone.
            var lida = dal.Carregar(v, CargaBusca.Completa);
            Assert.Equal(400m, lida.ValorVendaProvisorio);
            Assert.Single(lida.Itens);

            foreach (var item in lida.Itens)
                new VendaAnaliseItemDal(cx).Excluir(item.Id);
            // The analysis items go first, then the analysis itself, which is deleted by object.
            dal.Excluir(a);
            Assert.Null(dal.Carregar(v, CargaBusca.Simples));
        }

        [Fact]
        public void VendaAnaliseItemDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var v = NovaVenda(cx, b);
            var a = new VendaAnalise { Venda = v };
            new VendaAnaliseDal(cx).Salvar(a);
            var dal = new VendaAnaliseItemDal(cx);
            var i = new VendaAnaliseItem { VendaAnalise = a, VendaItem = NovoItem(cx, b, v), UltimaCompra = 5.5m, TipoFreteProduto = TipoFreteProduto.Porcentagem };
            dal.Salvar(i);

            var lido = dal.Carregar(i.Id);
            Assert.Equal(5.5m, lido.UltimaCompra);
            Assert.Equal(TipoFreteProduto.Porcentagem, lido.TipoFreteProduto);
            Assert.Single(dal.Listar(a));

            dal.Excluir(i.Id);
            Assert.Null(dal.Carregar(i.Id));
        }
    }
}
