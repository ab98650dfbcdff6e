using System;
using System.IO;
using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Excel;
using Xunit;
using static Lorlaren.UI.ViewModel.Tests.ViewModelFixture;

namespace Lorlaren.UI.ViewModel.Tests
{
    /// <summary>Issue 16, items 6 to 9: inventory file, manual stock move, promotion filter, two slips.</summary>
    [Collection("ViewModel")]
    public class Issue16bTests
    {
        readonly ViewModelFixture _f;
        public Issue16bTests(ViewModelFixture f) { _f = f; }

        /// <summary>Inventário, Exportar: the SPED inventory file is written with the product's H010 line.</summary>
        [Fact]
        public void ExportarInventarioGravaOArquivoComH010()
        {
            var produto = _f.NovoProduto(estoque: 4);
            var arquivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            var vm = new Inventario_ViewModel { FiltroData = DateTime.Today, Tag = arquivo };
            Comando.Ok(vm, vm.ExportarInventarioCommand);
            Assert.Contains(File.ReadAllLines(arquivo), l => l.StartsWith($"|H010|{produto.Id}|"));
        }

        /// <summary>EstoqueMovimentacaoCadastro_Window: a manual entry of 5 raises stock by 5.</summary>
        [Fact]
        public void MovimentacaoManualAlteraOEstoque()
        {
            var produto = _f.NovoProduto(estoque: 2);
            var vm = new EstoqueMovimentacao_ViewModel();
            vm.MovimentacaoSelecionada.Produto = produto;
            vm.MovimentacaoSelecionada.Deposito = _f.Deposito;
            vm.MovimentacaoSelecionada.Estoque = 5;
            Comando.Ok(vm, vm.SalvarCommand);
            using (var cx = new Conexao())
                Assert.Equal(7m, new EstoqueDal(cx).Carregar(produto, _f.Deposito, null).Quantidade);
        }

        /// <summary>Produtos, filter "em promoção": a product on a valid promotion is listed with its price.</summary>
        [Fact]
        public void FiltroDePromocaoListaOProdutoEmPromocao()
        {
            var produto = _f.NovoProduto();
            var promocao = new Promocao { Nome = Unico("Promocao"), Inicio = DateTime.Today, Fim = DateTime.Today.AddDays(7) };
            using (var cx = new Conexao())
            {
                new PromocaoDal(cx).Salvar(promocao);
                new PromocaoItemDal(cx).Salvar(new PromocaoItem { Promocao = promocao, Produto = produto, Valor = 8m });
            }
            var vm = new Produto_ViewModel { NomeFiltro = produto.Nome, IsAtivoFiltro = true, FiltroIsPromocao = true };
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Equal(8m, Assert.Single(vm.Produtos).VendaValorProxy);
        }

        /// <summary>
        /// Tabelas Fiscais export: the headers fill row 1; Devolver: the search without a client is
        /// refused with the code's own text.
        /// </summary>
        [Fact]
        public void PlanilhaDaTabelaFiscalEMensagemDaDevolucao()
        {
            var arquivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            var tabela = new TabelaFiscal_ViewModel { Tag = _f.TabelaFiscal };
            Comando.Ok(tabela, tabela.ExportarExcelCommand, arquivo);
            var planilha = new Leitura(arquivo);
            Assert.Equal(new[] { "# ID", "Nome", "", "Empresa" }, Enumerable.Range(0, 4).Select(c => (string)planilha.Ler(0, c)));

            var devolucao = new Devolucao_ViewModel();
            Comando.Ok(devolucao, devolucao.NovaDevolucaoCommand);
            Comando.Executar(devolucao, devolucao.PesquisarVendasCommand);
            Assert.Equal("Selecione o cliente antes de carregar os itens passíveis de devolução", devolucao.RespostaComando);
        }
    }
}
