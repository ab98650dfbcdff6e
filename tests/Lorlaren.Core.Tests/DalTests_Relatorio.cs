/*
 * Report tests that run each report query of the commercial, purchase, fiscal and financial report
 * DALs. They loop over every value of each grouping enum and repeat calls with every filter given.
 * Most calls only have to run without error. A few asserts check figures tied to rows the test
 * creates, such as the sale of three units of a new product or a 30 partial payment on an 80
 * invoice. Sales and invoices come from the helpers of DalTests_Venda and DalTests_Fatura.
 */
using System;
using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Core.Tests
{
    /// <summary>
    /// Every report query, once per grouping, with and without its filters: a column or table the
    /// schema lacks fails here.
    /// </summary>
    [Collection("Database")]
    public sealed class DalTests_Relatorio
    {
        readonly DatabaseFixture _db;
        public DalTests_Relatorio(DatabaseFixture db) { _db = db; }

        /// <summary>
        /// Filter objects with only Id set to 1, passed wherever a query takes a group, brand,
        /// department, product group, subgroup or referral. They switch the filter clauses on, and
        /// no assert depends on rows with those ids.
        /// </summary>
        static readonly GrupoPessoa Grupo = new GrupoPessoa { Id = 1 };
        static readonly Marca Marca = new Marca { Id = 1 };
        static readonly Departamento Departamento = new Departamento { Id = 1 };
        static readonly GrupoProduto GrupoProduto = new GrupoProduto { Id = 1 };
        static readonly SubGrupoProduto SubGrupo = new SubGrupoProduto { Id = 1 };
        static readonly Indicacao Indicacao = new Indicacao { Id = 1 };

        [Fact]
        public void RelatorioComercialVendaDal_AgrupaAsVendasEConsultaEntregas()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var produto = b.NovoProduto(cx, "Relatorio");
            var venda = DalTests_Venda.NovaVenda(cx, b);
            var item = DalTests_Venda.NovoItem(cx, b, venda, 3);
            item.Produto = produto;
            // The item is saved again with the new product. The sale is then set to Faturado, the
            // status the later queries pass and the asserts expect to find.
            new VendaItemDal(cx).Salvar(item);
            new VendaDal(cx).AlterarStatus(b.Empresa, venda.Id, StatusVenda.Faturado);
            var dal = new RelatorioComercialVendaDal(cx);
            // The period runs from one hour before now to one hour after.
            var datai = DateTimeOffset.Now.AddHours(-1);
            var dataf = DateTimeOffset.Now.AddHours(1);

            foreach (RelatorioVendaAgrupador agrupador in Enum.GetValues(typeof(RelatorioVendaAgrupador)))
            {
                // First pass with every optional filter null for each grouping; CarregarNomes then
                // fills in the names of the grouped rows.
                var vendas = dal.VendaAgrupada(agrupador, b.Empresa, datai, dataf, null, null, null, null, null, null, null, null, null, null, null);
                dal.CarregarNomes(agrupador, vendas);
                dal.DevolucaoAgrupada(agrupador, b.Empresa, datai, dataf, null, null, null, null, null, null, null, null, null, null, null);
                if (agrupador == RelatorioVendaAgrupador.Produto)
                {
                    // Under the Produto grouping a row's Id is a key sequence holding just the
                    // product Id. That row must show the 3 units from NovoItem and the name from
                    // CarregarNomes.
                    var linha = Assert.Single(vendas, x => x.Id?.SequenceEqual(new[] { produto.Id }) == true);
                    Assert.Equal(3m, linha.Quantidade);
                    Assert.Equal(produto.Nome, linha.Nome);
                }
            }
            // Same Produto grouping with every filter given at once.
            dal.VendaAgrupada(RelatorioVendaAgrupador.Produto, b.Empresa, datai, dataf, b.Cliente, Grupo, b.Cliente, b.Cliente, Grupo, produto, Marca, Departamento, GrupoProduto, SubGrupo, Indicacao);
            dal.DevolucaoAgrupada(RelatorioVendaAgrupador.Produto, b.Empresa, datai, dataf, b.Cliente, Grupo, b.Cliente, b.Cliente, Grupo, produto, Marca, Departamento, GrupoProduto, SubGrupo, Indicacao);
            // The product was just sold, so it must not appear among products left unsold for 30
            // days.
            Assert.DoesNotContain(dal.ProdutosNaoVendidosDias(b.Empresa, 30, false), x => x.Id == produto.Id);
            // Each delivery query runs once with both date bounds null and once for today through
            // tomorrow.
            foreach (var de in new DateTime?[] { null, DateTime.Today })
            {
                dal.EntregasRealizadas(b.Empresa, de, de?.AddDays(1), b.Cliente, b.Cliente, Grupo, b.Cliente, Grupo, Marca, Departamento, produto, GrupoProduto, SubGrupo, Indicacao);
                dal.EntregasSemNotaFiscal(b.Empresa, de, de?.AddDays(1), b.Cliente, b.Cliente, Grupo, b.Cliente, Grupo, Marca, Departamento, produto, GrupoProduto, SubGrupo, Indicacao);
                dal.EntregasProgramadoXNaoProgramado(b.Empresa, de, de?.AddDays(1), b.Cliente, b.Cliente, Grupo, b.Cliente, Grupo, Marca, Departamento, produto, GrupoProduto, SubGrupo, Indicacao);
            }
            dal.AnaliseSortimento(datai, dataf, b.Empresa, Departamento, Marca, GrupoProduto, SubGrupo, TipoVenda.Venda, StatusVenda.Faturado);
            dal.AnaliseSortimentoDevolucao(datai, dataf, b.Empresa, Departamento, Marca, GrupoProduto, SubGrupo);
            // The contribution report must include a row with a Total of at least 30, and the
            // payment-method report a row for b.Forma.
            Assert.Contains(dal.AnaliseContribuicao(datai, dataf, b.Empresa, TipoVenda.Venda, StatusVenda.Faturado), x => x.Total >= 30m);
            dal.AnaliseContribuicaoDevolucao(datai, dataf, b.Empresa);
            Assert.Contains(dal.VendaPorFormaCobranca(datai, dataf, b.Empresa, true), x => x.FormaCobranca.Id == b.Forma.Id);
            dal.ParceirosNaoVenderamDias(b.Empresa, 10);
            dal.ParceirosNaoCompraramDias(b.Empresa, 10);
        }

        [Fact]
        public void RelatorioComercialCompraDal_AgrupaAsCompras()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new RelatorioComercialCompraDal(cx);
            // Each purchase grouping runs with only the company, the period type and a range of
            // today ±1 day; the call after the loop sets the model list and every other filter.
            foreach (RelatorioComprasAgrupador agrupador in Enum.GetValues(typeof(RelatorioComprasAgrupador)))
                dal.ListarCompras(agrupador, b.Empresa, null, DfePeriodoFiltro.Emissao, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1), null, null, null, null, null, null, null);
            dal.ListarCompras(RelatorioComprasAgrupador.Produto, b.Empresa, new[] { DfeModelo.NFe }, DfePeriodoFiltro.Operacao, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1),
                b.Cliente, Grupo, Marca, Departamento, b.Produto, GrupoProduto, TipoProduto.Produto);
        }

        [Fact]
        public void RelatorioFiscalDal_AgrupaAsNotasProprias()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new RelatorioFiscalDal(cx);
            // Same pattern for the fiscal report; its last call filters by the NFCe model and the
            // operation date.
            foreach (RelatorioFiscalAgrupador agrupador in Enum.GetValues(typeof(RelatorioFiscalAgrupador)))
                dal.ListarAgrupado(agrupador, b.Empresa, null, DfePeriodoFiltro.Emissao, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1), null, null, null, null, null, null);
            dal.ListarAgrupado(RelatorioFiscalAgrupador.Marca, b.Empresa, new[] { DfeModelo.NFCe }, DfePeriodoFiltro.Operacao, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1),
                b.Cliente, Grupo, Marca, Departamento, b.Produto, GrupoProduto);
        }

        [Fact]
        public void RelatorioFinanceiroDal_SomaOsSaldos()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var pessoa = b.NovaPessoa(cx, "Devedor");
            // An 80 invoice for the new person with a 30 partial payment, plus a 12 credit of the
            // other type, ContasPagar.
            var f = DalTests_Fatura.NovaFatura(cx, b, 80);
            f.Pessoa = pessoa;
            new FaturaDal(cx).Salvar(f);
            new FaturaBaixaDal(cx).Salvar(new FaturaBaixa { IdEmpresa = b.Empresa.Id, Fatura = f, DataHora = DateTimeOffset.Now, Valor = 30, Descricao = "Parcial" });
            new PessoaCreditoDal(cx).Salvar(new PessoaCredito { IdEmpresa = b.Empresa.Id, Pessoa = pessoa, Tipo = FaturaTipo.ContasPagar, DataHora = DateTimeOffset.Now, Valor = 12, Descricao = "Credito" });
            var dal = new RelatorioFinanceiroDal(cx);

            foreach (RelatorioFinanceiroAgrupador agrupador in Enum.GetValues(typeof(RelatorioFinanceiroAgrupador)))
                dal.ListarSaldos(FaturaTipo.ContasReceber, agrupador, b.Empresa, b.Plano, b.Forma, false, false, false, false);
            var saldo = Assert.Single(dal.ListarSaldos(FaturaTipo.ContasReceber, RelatorioFinanceiroAgrupador.Pessoa, b.Empresa), x => x.Id == pessoa.Id);
            // The new person has one receivable invoice, so Quantidade is 1.
            Assert.Equal(1m, saldo.Quantidade);
            dal.FluxoCaixa(b.Empresa, DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            // The 12 credit shows in the ContasPagar credit balances, and the 30 payment in the
            // person's receivable payment total for the two-hour window.
            Assert.Equal(12m, Assert.Single(dal.SaldoCreditos(FaturaTipo.ContasPagar), x => x.Pessoa.Id == pessoa.Id).Saldo);
            Assert.Equal(30m, Assert.Single(dal.SaldoBaixasPessoa(FaturaTipo.ContasReceber, b.Empresa, DateTimeOffset.Now.AddHours(-1), DateTimeOffset.Now.AddHours(1)), x => x.Pessoa.Id == pessoa.Id).Saldo);
            dal.NaoComissionadosXDias(b.Empresa, 30);
        }
    }
}
