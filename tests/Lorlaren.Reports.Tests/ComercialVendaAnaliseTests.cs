using System;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ViewModel;
using Xunit;
using static Lorlaren.Reports.Tests.ReportsFixture;

namespace Lorlaren.Reports.Tests
{
    /// <summary>
    /// The sales report screen's assortment/contribution analysis and stock statistics (issue 18,
    /// item 2), on the sales of ComercialVendaAgrupadoTests.Vendas.
    /// </summary>
    public sealed partial class ComercialVendaAgrupadoTests
    {
        [Fact]
        public void AnaliseSortimentoEContribuicao_PeriodosLiquidosDasDevolucoes()
        {
            var c = Vendas();
            var departamento = new Departamento { Nome = Unico("Departamento") };
            using (var cx = new Conexao())
            {
                var subgrupo = new SubGrupoProduto { IdGrupo = f.Grupo.Id, Nome = Unico("Subgrupo") };
                new SubGrupoProdutoDal(cx).Salvar(subgrupo);
                new DepartamentoDal(cx).Salvar(departamento);
                foreach (var p in new[] { c.P1, c.P2 }) { p.SubGrupoProduto = subgrupo; p.Departamento = departamento; new ProdutoDal(cx).Salvar(p); }
            }
            var antes = DateTime.Today.AddDays(-200);

            var linhas = Imprimir(new RelatorioComercialVenda_ViewModel { FiltroMarca = c.Marca, FiltroDataInicialP2 = antes, FiltroDataFinalP2 = antes }, 39025);

            Assert.Equal("Report rptVendaAnalise_A4", linhas[0]);
            Assert.Contains("DataSource VendaAnaliseDoisPeriodos (2 rows)", linhas);
            var p1 = Linha(linhas, $"  Produto.Nome = {c.P1.Nome}");
            Assert.Contains("  QuantidadeP1 = 2", p1);
            Assert.Contains("  TotalP1 = 20.00", p1);
            Assert.Contains("  QuantidadeP2 = 2", p1);
            Assert.Contains("  TotalP2 = 20", p1);
            Assert.Contains("  TotalP1 = 20", Linha(linhas, $"  Produto.Nome = {c.P2.Nome}"));

            linhas = Imprimir(new RelatorioComercialVenda_ViewModel(), 39026);
            Assert.Contains("  TotalP1 = 40.00", Linha(linhas, $"  Departamento.Nome = {departamento.Nome}"));
        }

        [Fact]
        public void EstatisticaEstoque_VendidoEMediaDoPeriodoPorProduto()
        {
            var c = Vendas();

            var linhas = Imprimir(new RelatorioComercialVenda_ViewModel { FiltroCliente = c.Cliente, FiltroMarca = c.Marca }, 39034);

            Assert.Equal("Report rptEstatisticaEstoqueProdutosXMeses_A4", linhas[0]);
            Assert.Contains("DataSource Itens (2 rows)", linhas);
            var p1 = Linha(linhas, $"  Produto.Nome = {c.P1.Nome}");
            Assert.Contains("  QuantidadeVendida = 3", p1);
            Assert.Contains("  Meses = 1", p1);
            Assert.Contains("  MediaVendaProxy = 3", p1);
            Assert.Contains("  QuantidadeVendida = 2", Linha(linhas, $"  Produto.Nome = {c.P2.Nome}"));
        }
    }
}
