using System;
using System.Collections.Generic;
using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.UI.ViewModel.Tests
{
    /// <summary>The rows of the detail panels of issue 17, loaded as their windows load them.</summary>
    [Collection("ViewModel")]
    public class Issue17DetalhesTests
    {
        readonly ViewModelFixture _f;
        public Issue17DetalhesTests(ViewModelFixture f) { _f = f; }

        /// <summary>
        /// Produtos Vendidos: VendaItemListagem_Window.CarregarDetalhes loads, for the selected
        /// item's product, its pending deliveries, sales, returns and open purchase orders.
        /// </summary>
        [Fact]
        public void ProdutosVendidos_detalhes_listam_entregas_vendas_devolucoes_e_pedidos()
        {
            var cliente = _f.NovoCliente();
            var produto = _f.NovoProduto(estoque: 10);
            var entrega = VendaTests.Vender(_f, cliente, produto, 2, retirada: false);
            var retirada = VendaTests.Vender(_f, cliente, produto, 1);

            var devolucao = new Devolucao_ViewModel();
            Comando.Ok(devolucao, devolucao.NovaDevolucaoCommand);
            devolucao.DevolucaoSelecionada.Cliente = cliente;
            devolucao.DataInicialFiltro = devolucao.DataFinalFiltro = DateTime.Today;
            Comando.Ok(devolucao, devolucao.PesquisarVendasCommand);
            devolucao.VendaItemSelecionado = devolucao.VendaItens.Single(i => i.Venda.Id == retirada.Id);
            Comando.Ok(devolucao, devolucao.IncluirItensCommand);
            Comando.Ok(devolucao, devolucao.SalvarCommand);
            Comando.Ok(devolucao, devolucao.FinalizarDevolucaoCommand);

            var pedido = new CompraPedido_ViewModel();
            Comando.Ok(pedido, pedido.IniciarEdicaoCommand);
            pedido.PedidoSelecionado.Fornecedor = _f.NovaPessoa(fornecedor: true);
            pedido.Tag = new List<Produto> { produto };
            Comando.Ok(pedido, pedido.AdicionarProdutoCommand);
            pedido.PedidoSelecionado.Itens.Single().Quantidade = 4;
            pedido.PedidoSelecionado.Itens.Single().ValorUnitario = 6m;
            Comando.Ok(pedido, pedido.SalvarCommand);

            using (var conexao = new Conexao())
            {
                var entregas = new VendaItemDal(conexao).Listar(produto: produto, entregaPendente: true);
                Assert.Equal(2m, entregas.Sum(x => x.QuantidadeAtiva));
                Assert.Equal(new[] { entrega.Id, retirada.Id }.OrderBy(i => i), new VendaItemDal(conexao).Listar(produto: produto).Select(i => i.Venda.Id).OrderBy(i => i));
                Assert.Equal(retirada.Id, Assert.Single(new DevolucaoItemDal(conexao).Listar(produto: produto)).VendaItem.Venda.Id);
                Assert.Equal(4m, Assert.Single(new CompraPedidoItemDal(conexao).Listar(produto: produto, isAtendido: false)).Quantidade);
            }
        }

        /// <summary>
        /// Histórico de custo médio: ProdutoCadastro_Window shows ProdutoCustoMedio_Window over
        /// new ProdutoCustoMedio_ViewModel(produto), whose Custos the window lists.
        /// </summary>
        [Fact]
        public void HistoricoDeCustoMedio_lista_os_custos_do_produto()
        {
            var produto = _f.NovoProduto();
            using (var conexao = new Conexao())
                new ProdutoCustoMedioDal(conexao).Salvar(new ProdutoCustoMedio
                {
                    Produto = produto, DataHora = DateTimeOffset.Now, EstoqueAnterior = 0, CustoAnterior = 6,
                    QuantidadeEntrada = 10, CustoEntrada = 7.25m, EstoqueFinal = 10, CustoFinal = 7.25m, Descricao = "Entrada",
                });

            var vm = new ProdutoCustoMedio_ViewModel(produto);
            vm.AguardarRespostaCommand();
            var custo = Assert.Single(vm.Custos);
            Assert.Equal(("Entrada", 10m, 7.25m, 10m, 7.25m), (custo.Descricao, custo.QuantidadeEntrada, custo.CustoEntrada, custo.EstoqueFinal, custo.CustoFinal));
        }
    }
}
