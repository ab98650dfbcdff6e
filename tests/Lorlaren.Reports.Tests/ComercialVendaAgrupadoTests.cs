/*
 * Tests of the sales report screen's reports, each driven through
 * RelatorioComercialVenda_ViewModel the way the screen runs them. Vendas builds a small known data
 * set through the DALs and the ReportsFixture helpers. Imprimir picks a report by Id, runs Print
 * in preview and returns the lines of the prepared file. Linha cuts out of those lines the block
 * of one data row, so that field checks stay within that row. Most tests filter by the scenario's
 * customer. The last test runs the Excel export under its own SynchronizationContext to catch what
 * its async command throws.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Reports.ViewModel;
using Xunit;
using static Lorlaren.Reports.Tests.ReportsFixture;

namespace Lorlaren.Reports.Tests
{
    /// <summary>
    /// The sales report screen's grouped, delivery, partner and analysis reports, run through its
    /// Print (most on the sales Vendas stores), and its Excel button; the prepared file is read back
    /// for its rows and totals.
    /// </summary>
    [Collection("Reports")]
    public sealed class ComercialVendaAgrupadoTests
    {
        /// <summary>
        /// The collection's shared ReportsFixture, source of the company, warehouse, group and the
        /// Nova/Novo helpers.
        /// </summary>
        readonly ReportsFixture f;
        public ComercialVendaAgrupadoTests(ReportsFixture fixture) { f = fixture; }

        /// <summary>
        /// Two invoiced sales of one customer today, by one seller: 3 of p1 and 2 of p2, both of one
        /// brand, at 10.00. One unit of p1 is returned, the 3 of p1 go out on a delivery run, and the
        /// partner's own purchase, commissioned to itself, is 200 days old.
        /// </summary>
        sealed record Cenario(Pessoa Cliente, Pessoa Vendedor, Pessoa Parceiro, Marca Marca, Produto P1, Produto P2);

        Cenario Vendas()
        {
            // The three sales are made through the fixture first; brand, date, commissioned people
            // and status are then set on them over one connection.
            var c = new Cenario(f.NovaPessoa(), f.NovaPessoa(), f.NovaPessoa(), new Marca { Nome = Unico("Marca") }, f.NovoProduto(), f.NovoProduto());
            var v1 = f.NovaVenda(c.Cliente, c.P1, 3);
            var v2 = f.NovaVenda(c.Cliente, c.P2, 2);
            var antiga = f.NovaVenda(c.Parceiro, c.P1, 2);
            using var cx = new Conexao();
            new MarcaDal(cx).Salvar(c.Marca);
            // The products are saved again so that they carry the brand.
            foreach (var p in new[] { c.P1, c.P2 }) { p.Marca = c.Marca; new ProdutoDal(cx).Salvar(p); }
            antiga.DataHora = DateTimeOffset.Now.AddDays(-200);
            // Saving the third sale again moves its date 200 days back.
            new VendaDal(cx).Salvar(antiga);
            foreach (var (v, p) in new[] { (v1, c.Vendedor), (v2, c.Vendedor), (antiga, c.Parceiro) })
            {
                // Each sale gets one commissioned seller before being invoiced: the seller on the
                // customer's two sales, and the partner on its own sale.
                new VendaComissionadosDal(cx).Salvar(new VendaComissionado { Venda = v, Pessoa = p, Tipo = ComissionadoTipo.Vendedor });
                new VendaDal(cx).AlterarStatus(f.Empresa, v.Id, StatusVenda.Faturado);
            }
            // v1's only item, the 3 units of P1, is the one returned and placed on the delivery
            // run.
            var item = new VendaItemDal(cx).Listar(venda: v1).Single();
            var devolucao = new Devolucao { IdEmpresa = f.Empresa.Id, DataHora = DateTimeOffset.Now, Cliente = c.Cliente };
            new DevolucaoDal(cx).Salvar(devolucao);
            new DevolucaoItemDal(cx).Salvar(new DevolucaoItem { Devolucao = devolucao, VendaItem = item, Produto = c.P1, Deposito = f.Deposito, Tipo = TipoDevolucaoItem.Devolucao, Quantidade = 1, ValorUnitario = 10 });
            // The return of 1 unit of P1 at 10 is finalized.
            new DevolucaoDal(cx).AlterarStatus(f.Empresa, devolucao.Id, StatusDevolucao.Finalizado);
            var romaneio = new RomaneioEntrega { IdEmpresa = f.Empresa.Id, Previsao = DateTime.Today };
            new RomaneioEntregaDal(cx).Salvar(romaneio);
            // The run carries all 3 units of that item and is planned for today.
            new RomaneioEntregaItemDal(cx).Salvar(new RomaneioEntregaItem { Romaneio = romaneio, VendaItem = item, Quantidade = 3 });
            return c;
        }

        /// <summary>Runs report id through the screen's Print (preview) and returns the prepared file.</summary>
        internal static string[] Imprimir(Relatorio_ViewModel vm, int id)
        {
            // Visualizar makes Print prepare the report for preview.
            vm.Tag = AcaoRelatorio.Visualizar;
            // Single throws when the screen offers no report with that Id.
            vm.RelatorioSelecionado = vm.Relatorios.Single(r => r.Id == id);
            Executar(vm, vm.ImprimirCommand);
            // On failure, the screen's response text becomes the assert message.
            Assert.True(vm.Sucesso, vm.RespostaComando);
            Assert.NotNull(vm.TheReport.PathPrepared);
            return File.ReadAllLines(vm.TheReport.PathPrepared);
        }

        /// <summary>The lines of the data row that holds the given line.</summary>
        static string[] Linha(string[] linhas, string marca)
        {
            // The search is for an exact line; index 0 is the report header, so a match must come
            // later.
            int i = Array.IndexOf(linhas, marca);
            Assert.True(i > 0, marca);
            int inicio = Array.FindLastIndex(linhas, i, l => l.StartsWith("Row "));
            int fim = Array.FindIndex(linhas, i, l => !l.StartsWith("  "));
            return linhas[inicio..(fim < 0 ? linhas.Length : fim)];
        }

        [Fact]
        public void SaldoPorVendedor_UmaLinhaComAsDuasVendas()
        {
            var c = Vendas();

            var linhas = Imprimir(new RelatorioComercialVenda_ViewModel { FiltroCliente = c.Cliente }, NivelAcessoBll.NivRelVenda_VendaSaldoVendedor);

            Assert.Equal("Report rptVendaAgrupado_A4", linhas[0]);
            Assert.Contains("Parameter Titulo = Vendas - Saldo por Vendedor", linhas);
            Assert.Contains("DataSource RelatorioVendaAgrupada (1 rows)", linhas);
            // Two sales of 3 and 2 units at 10 give 2 operations, 5 units and 50 gross, and, as
            // the only row, 100 percent; the partner's sale belongs to another customer and is
            // filtered out.
            var linha = Linha(linhas, $"  Nome = {c.Vendedor.NomeFantasia}");
            Assert.Contains("  QuantidadeOperacoes = 2", linha);
            Assert.Contains("  Quantidade = 5", linha);
            Assert.Contains("  TotalBruto = 50", linha);
            Assert.Contains("  Percentual = 100", linha);
        }

        [Fact]
        public void DevolucaoPorProduto_SoOProdutoDevolvido()
        {
            var c = Vendas();

            var linhas = Imprimir(new RelatorioComercialVenda_ViewModel { FiltroCliente = c.Cliente }, NivelAcessoBll.NivRelVenda_DevolucaoSaldoProduto);

            Assert.Equal("Report rptDevolucaoAgrupado_A4", linhas[0]);
            Assert.Contains("DataSource RelatorioVendaAgrupada (1 rows)", linhas);
            // Only P1 was returned: 1 unit at 10.00.
            var linha = Linha(linhas, $"  Nome = {c.P1.Nome}");
            Assert.Contains("  Quantidade = 1", linha);
            Assert.Contains("  TotalBruto = 10.00", linha);
        }

        [Fact]
        public void Entregas_RealizadasSemNotaEProgramadas_ListamORomaneio()
        {
            var c = Vendas();
            var vm = new RelatorioComercialVenda_ViewModel { FiltroCliente = c.Cliente };

            // The same screen state runs three delivery reports; each must list the delivery run's
            // 3 units of P1, with the field given for that report.
            foreach (var (id, modelo, campo) in new[] { (39014, "rptEntregas_A4", "Origem = Romaneio de entrega"), (39032, "rptEntregasSemNotaFiscal_A4", "Status = Programado"), (39033, "EntregasProgramadoXNaoProgramado_A4", "Status = Programado") })
            {
                var linhas = Imprimir(vm, id);
                Assert.Equal($"Report {modelo}", linhas[0]);
                Assert.Contains("DataSource Entrega (1 rows)", linhas);
                var linha = Linha(linhas, $"  ProdutoNome = {c.P1.Nome}");
                Assert.Contains($"  {campo}", linha);
                Assert.Contains("  Quantidade = 3", linha);
            }
        }

        [Fact]
        public void DevolucaoAnalitico_ListaOsItensDeCadaDevolucao()
        {
            var c = Vendas();

            var linhas = Imprimir(new RelatorioComercialVenda_ViewModel { FiltroCliente = c.Cliente, FiltroComissionado = c.Vendedor }, NivelAcessoBll.NivRelVenda_DevolucaoListagemAnalitica);

            Assert.Contains("Parameter Titulo = Devolução - Listagem Analítica", linhas);
            Assert.Contains("DataSource Devolucoes (1 rows)", linhas);
            Assert.Contains("  Itens: 1 items", linhas);
            // TotalComissionado 10 is the returned unit, 1 × 10, from a sale of the filtered
            // seller.
            Assert.Contains("  TotalComissionado = 10", linhas);
        }

        [Fact]
        public void ProdutosNaoVendidos_ImprimeOsFiltrosDaTela()
        {
            // No customer filter here: only the day count is set, and it must show in the Filtros
            // parameter.
            var linhas = Imprimir(new RelatorioComercialVenda_ViewModel { FiltroDias = 5 }, NivelAcessoBll.NivRelVenda_VendaProdutosNaoVendidosXdias);

            Assert.Equal("Report rptProdutoListagem_A4", linhas[0]);
            Assert.Contains("Dias: 5 |", Assert.Single(linhas, l => l.StartsWith("Parameter Filtros = ")));
        }

        [Fact]
        public void EntregasPendentesEBonificacoes_IncluemOUltimoDiaDoPeriodo()
        {
            // A customer with no other records, so each report's row count belongs to this
            // customer alone.
            var cliente = f.NovaPessoa();
            f.NovaVenda(cliente, f.NovoProduto(), 2);
            // The sale and the bonus are both dated today; the test expects the period to include
            // its last day in full.
            using (var cx = new Conexao())
                new BonificacaoDal(cx).Salvar(new Bonificacao { IdEmpresa = f.Empresa.Id, Cliente = cliente, DataHora = DateTimeOffset.Now, Status = StatusBonificacao.Pendente });
            var vm = new RelatorioComercialVenda_ViewModel { FiltroCliente = cliente };

            Assert.Contains("DataSource VendaItem (1 rows)", Imprimir(vm, NivelAcessoBll.NivRelVenda_EntregaPendente));
            Assert.Contains("DataSource Bonificacao (1 rows)", Imprimir(vm, NivelAcessoBll.NivRelVenda_BonificacaoListagemSintetica));
        }

        [Fact]
        public void ParceirosNaoCompraram_ListaOParceiroComSuaUltimaCompra()
        {
            var c = Vendas();

            // No filter is set; the partner's row is picked out by name, and its last sale, 200
            // days old, was 2 × 10 = 20.
            var linhas = Imprimir(new RelatorioComercialVenda_ViewModel(), NivelAcessoBll.NivRelVenda_VendaParceirosNaoCompraramXdias);

            Assert.Equal("Report rptVenda_ParceirosXDias", linhas[0]);
            var linha = Linha(linhas, $"  NomeParceiro = {c.Parceiro.RazaoSocial}");
            Assert.Contains("  ValorUltimaVenda = 20", linha);
        }

        [Fact]
        public void AnaliseSortimentoEContribuicao_PeriodosLiquidosDasDevolucoes()
        {
            var c = Vendas();
            var departamento = new Departamento { Nome = Unico("Departamento") };
            using (var cx = new Conexao())
            {
                // The products get a new subgroup and department, so the contribution report below
                // has a department holding only P1 and P2.
                var subgrupo = new SubGrupoProduto { IdGrupo = f.Grupo.Id, Nome = Unico("Subgrupo") };
                new SubGrupoProdutoDal(cx).Salvar(subgrupo);
                new DepartamentoDal(cx).Salvar(departamento);
                foreach (var p in new[] { c.P1, c.P2 }) { p.SubGrupoProduto = subgrupo; p.Departamento = departamento; new ProdutoDal(cx).Salvar(p); }
            }
            // Period 2 is the single day 200 days back, when the partner's sale of P1 took place;
            // period 1 is left at the screen's default.
            var antes = DateTime.Today.AddDays(-200);

            var linhas = Imprimir(new RelatorioComercialVenda_ViewModel { FiltroMarca = c.Marca, FiltroDataInicialP2 = antes, FiltroDataFinalP2 = antes }, NivelAcessoBll.NivRelVenda_AnaliseSortimento);

            Assert.Equal("Report rptVendaAnalise_A4", linhas[0]);
            Assert.Contains("DataSource VendaAnaliseDoisPeriodos (2 rows)", linhas);
            var p1 = Linha(linhas, $"  Produto.Nome = {c.P1.Nome}");
            // For P1, period 1 has 3 sold less 1 returned = 2, giving 20.00, and period 2 has the
            // partner's old sale, 2 × 10 = 20.
            Assert.Contains("  QuantidadeP1 = 2", p1);
            Assert.Contains("  TotalP1 = 20.00", p1);
            Assert.Contains("  QuantidadeP2 = 2", p1);
            Assert.Contains("  TotalP2 = 20", p1);
            // P2 has 2 × 10 = 20 in period 1 and no return.
            Assert.Contains("  TotalP1 = 20", Linha(linhas, $"  Produto.Nome = {c.P2.Nome}"));

            linhas = Imprimir(new RelatorioComercialVenda_ViewModel(), NivelAcessoBll.NivRelVenda_AnaliseContribuicao);
            // The department holds P1 and P2, so its period-1 total is 20 + 20 = 40.00; the
            // unfiltered screen still finds it by the new department's name.
            Assert.Contains("  TotalP1 = 40.00", Linha(linhas, $"  Departamento.Nome = {departamento.Nome}"));
        }

        [Fact]
        public void EstatisticaEstoque_VendidoEMediaDoPeriodoPorProduto()
        {
            var c = Vendas();

            var linhas = Imprimir(new RelatorioComercialVenda_ViewModel { FiltroCliente = c.Cliente, FiltroMarca = c.Marca }, NivelAcessoBll.NivRelVenda_EstatisticaEstoqueProdutosVendidosMeses);

            Assert.Equal("Report rptEstatisticaEstoqueProdutosXMeses_A4", linhas[0]);
            Assert.Contains("DataSource Itens (2 rows)", linhas);
            var p1 = Linha(linhas, $"  Produto.Nome = {c.P1.Nome}");
            // P1 counts all 3 sold, with the return not taken off; with 1 month, MediaVendaProxy
            // is 3 / 1 = 3.
            Assert.Contains("  QuantidadeVendida = 3", p1);
            Assert.Contains("  Meses = 1", p1);
            Assert.Contains("  MediaVendaProxy = 3", p1);
            Assert.Contains("  QuantidadeVendida = 2", Linha(linhas, $"  Produto.Nome = {c.P2.Nome}"));
        }

        [Fact]
        public void BotaoExcel_GeraORelatorioSemErro()
        {
            var vm = new RelatorioComercialVenda_ViewModel();
            vm.RelatorioSelecionado = vm.Relatorios.Single(r => r.Id == NivelAcessoBll.NivRelVenda_VendaListagemSintetica);
            // The window's context: what the async command throws is posted here.
            var contexto = new Contexto();
            // The current context is saved here and restored in finally, so later tests on this
            // thread run without it.
            var anterior = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(contexto);
            try
            {
                // Execute returns once the async command first yields; its end is seen only
                // through the context.
                vm.ExportarExcelCommand.Execute(Path.Combine(Path.GetTempPath(), Unico("vendas") + ".xlsx"));
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(anterior);
            }

            // OperationCompleted, called when the async void command finishes, sets Fim; the wait
            // is capped at 60 seconds.
            Assert.True(contexto.Fim.Wait(TimeSpan.FromSeconds(60)), "O comando não terminou");
            Assert.Null(contexto.Erro);
            Assert.Equal("Report rptVendaListagem_A4", File.ReadLines(vm.TheReport.PathPrepared).First());
        }

        /// <summary>
        /// Runs each posted callback at once on the posting thread and keeps the exception it
        /// throws; Fim marks the end of the async operation.
        /// </summary>
        sealed class Contexto : SynchronizationContext
        {
            /// <summary>
            /// The last exception thrown by a posted callback; null when there was none.
            /// </summary>
            public Exception Erro;
            public readonly ManualResetEventSlim Fim = new ManualResetEventSlim();

            public override void Post(SendOrPostCallback d, object state)
            {
                try { d(state); } catch (Exception ex) { Erro = ex; }
            }

            public override void OperationCompleted() => Fim.Set();
        }
    }
}
