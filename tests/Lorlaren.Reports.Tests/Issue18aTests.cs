using System;
using System.IO;
using System.Linq;
using System.Threading;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Reports.ViewModel;
using Xunit;
using static Lorlaren.Reports.Tests.ReportsFixture;

namespace Lorlaren.Reports.Tests
{
    /// <summary>
    /// Issue 18 (items 1 and 3): the parameters the report screens set reach the written report, and
    /// the sales screen's Excel button runs its report.
    /// </summary>
    [Collection("Reports")]
    public sealed class Issue18aTests
    {
        readonly ReportsFixture f;
        public Issue18aTests(ReportsFixture fixture) { f = fixture; }

        /// <summary>The screen's Print, as the Relatórios windows run it, and the prepared file's lines.</summary>
        static string[] Imprimir(Relatorio_ViewModel vm, int id)
        {
            vm.Tag = AcaoRelatorio.Visualizar;
            vm.RelatorioSelecionado = vm.Relatorios.Single(r => r.Id == id);
            Executar(vm, vm.ImprimirCommand);
            Assert.True(vm.Sucesso, vm.RespostaComando);
            return File.ReadAllLines(vm.TheReport.PathPrepared);
        }

        [Fact]
        public void TelasDeRelatorio_ImprimemEmpresaEPeriodoDosFiltros()
        {
            DateTime ini = DateTime.Today.AddDays(-40), fim = DateTime.Today.AddDays(-3);
            var telas = new (Relatorio_ViewModel vm, int id)[]
            {
                (new RelatorioFinanceiro_ViewModel { FiltroEmpresa = f.Empresa.Id, FiltroDataInicial = ini, FiltroDataFinal = fim, FiltroFaturaData = FaturaFiltroData.Vencimento }, (int)TipoRelatorio.ContaPagar),
                (new RelatorioFiscal_ViewModel { FiltroEmpresa = f.Empresa.Id, FiltroDataInicial = ini, FiltroDataFinal = fim }, 59000),
                (new RelatorioComercialCompra_ViewModel { FiltroEmpresa = f.Empresa.Id, FiltroDataInicial = ini, FiltroDataFinal = fim }, 49001),
                (new RelatorioComercialVenda_ViewModel { FiltroEmpresa = f.Empresa.Id, FiltroDataInicial = ini, FiltroDataFinal = fim }, 39000),
                (new RelatorioGerencial_ViewModel { FiltroEmpresa = f.Empresa.Id, FiltroDataInicial = ini, FiltroDataFinal = fim }, 79000),
            };
            foreach (var (vm, id) in telas)
            {
                string filtros = Assert.Single(Imprimir(vm, id), l => l.StartsWith("Parameter Filtros = "));
                Assert.Contains($"Empresa: {f.Empresa.Id:D3} |", filtros);
                Assert.Contains($"{ini:dd/MM/yyyy} a {fim:dd/MM/yyyy} |", filtros);
            }
        }

        [Fact]
        public void ListagensSinteticaEAnalitica_DiferemNoModoAnalitico()
        {
            var pares = new (Relatorio_ViewModel vm, int sintetico, int analitico)[]
            {
                (new RelatorioComercialCompra_ViewModel(), 49001, 49002),
                (new RelatorioComercialCompra_ViewModel(), 49003, 49004),
                (new RelatorioFiscal_ViewModel(), 59000, 59001),
                (new RelatorioComercialVenda_ViewModel(), 39019, 39020),
            };
            foreach (var (vm, sintetico, analitico) in pares)
            {
                var resumo = Imprimir(vm, sintetico);
                var detalhe = Imprimir(vm, analitico);
                Assert.Equal(resumo[0], detalhe[0]);
                Assert.Contains("Parameter Analitico = False", resumo);
                Assert.Contains("Parameter Analitico = True", detalhe);
            }
        }

        [Fact]
        public void ComercialVenda_BotaoExcel_GeraORelatorioSemErro()
        {
            var vm = new RelatorioComercialVenda_ViewModel();
            vm.RelatorioSelecionado = vm.Relatorios.Single(r => r.Id == 39000);
            // The window's context: what the async command throws is posted here.
            var contexto = new Contexto();
            var anterior = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(contexto);
            try
            {
                vm.ExportarExcelCommand.Execute(Path.Combine(Path.GetTempPath(), Unico("vendas") + ".xlsx"));
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(anterior);
            }

            Assert.True(contexto.Fim.Wait(TimeSpan.FromSeconds(60)), "O comando não terminou");
            Assert.Null(contexto.Erro);
            Assert.Equal("Report rptVendaListagem_A4", File.ReadLines(vm.TheReport.PathPrepared).First());
        }

        sealed class Contexto : SynchronizationContext
        {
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
