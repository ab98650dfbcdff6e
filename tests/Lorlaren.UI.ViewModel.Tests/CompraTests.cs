/*
 * Drives the purchase-side view models (sold items, purchase orders, occurrences, third-party DF-e
 * entries, stock entry, returns to supplier and CT-e), plus document screens in the two smaller
 * classes at the end, through their commands against the shared database. Helpers build stored
 * inputs: NovaEntrada saves a third-party NF-e, with or without one product item. Chave builds
 * that invoice's access key with its mod-11 check digit, and NovoPedido saves a one-line purchase
 * order through CompraPedido_ViewModel. Tests run commands in a window's order, expect refusals
 * through Comando.Falha and read outcomes back through Dals on a fresh Conexao.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;
using static Lorlaren.UI.ViewModel.Tests.ViewModelFixture;

namespace Lorlaren.UI.ViewModel.Tests
{
    /// <summary>
    /// Same "ViewModel" collection as the other view-model tests, so these do not run in parallel
    /// with them and share one ViewModelFixture.
    /// </summary>
    [Collection("ViewModel")]
    public class CompraTests
    {
        readonly ViewModelFixture _f;
        public CompraTests(ViewModelFixture f) { _f = f; }

        [Fact]
        public void ProdutosVendidos()
        {
            var cliente = _f.NovoCliente();
            var produto = _f.NovoProduto(estoque: 5);
            // Sells 2 of the 5 units in stock to a new client.
            VendaTests.Vender(_f, cliente, produto, 2);
            // Client, today's dates and the fixture's company narrow the list to that sale's
            // single item.
            var vm = new VendaItem_ViewModel { FiltroCliente = cliente, FiltroDataI = DateTime.Today, FiltroDataF = DateTime.Today, FiltroEmpresa = _f.Empresa.Id };
            Comando.Ok(vm, vm.PesquisarCommand);
            var item = Assert.Single(vm.VendaItens);
            Assert.Equal(produto.Id, item.Produto.Id);
            Assert.Equal(2m, item.Quantidade);
            // A product never sold, added as a filter beside the same client and dates, leaves no
            // item.
            vm.FiltroProduto = _f.NovoProduto();
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Empty(vm.VendaItens);
        }

        /// <summary>
        /// Dividir a sold item bought on an order: the order's line is split too, checked against
        /// that order's supplier only (another supplier buys in fives), and the notice names the client.
        /// </summary>
        [Fact]
        public void DividirItemVendidoComPedidoDeCompra()
        {
            var cliente = _f.NovoCliente();
            var produto = _f.NovoProduto(estoque: 10, fornecedor: true);
            // This is the product's registered supplier. The order below goes to a different new
            // supplier, so this multiple of 5 must not be applied to the split of 4.
            produto.Fornecedores[0].MultiploCompra = 5;
            using (var cx = new Conexao()) new ProdutoFornecedorDal(cx).Salvar(produto.Fornecedores[0]);
            var venda = VendaTests.Vender(_f, cliente, produto, 4, retirada: false);
            var pedido = new CompraPedido_ViewModel();
            Comando.Ok(pedido, pedido.IniciarEdicaoCommand);
            pedido.PedidoSelecionado.Fornecedor = _f.NovaPessoa(fornecedor: true);
            pedido.Tag = new List<Produto> { produto };
            Comando.Ok(pedido, pedido.AdicionarProdutoCommand);
            pedido.PedidoSelecionado.Itens[0].Quantidade = 4;
            pedido.PedidoSelecionado.Itens[0].ValorUnitario = 6m;
            // Linking the order line to the sold item is what makes the split below reach the
            // order.
            pedido.PedidoSelecionado.Itens[0].VendaItem = venda.Itens[0];
            Comando.Ok(pedido, pedido.SalvarCommand);

            var vm = new VendaItem_ViewModel();
            using (var cx = new Conexao()) vm.VendaItemSelecionado = new VendaItemDal(cx).Carregar(venda.Itens[0].Id);
            // Splits 2 off the 4 sold. The order's line count going from 1 to 2 shows that its
            // line was split too.
            Comando.Ok(vm, vm.DividirCommand, 2m);
            using (var cx = new Conexao())
            {
                Assert.Equal(2, new CompraPedidoItemDal(cx).Listar(pedido.PedidoSelecionado).Count);
                // The notice is found by its origin "Venda-Itens", the sale and item Ids, today's
                // window and its title.
                var aviso = new NotificacaoDal(cx).Listar(DateTime.Today, DateTime.Today.AddDays(1), null, origem: "Venda-Itens", id1: venda.Id, id2: venda.Itens[0].Id).Single(n => n.Titulo == "Divisão do item vendido");
                Assert.Contains($"para o cliente \"{cliente.RazaoSocial}\"", aviso.Descricao);
            }
        }

        /// <summary>Pedido de Compra and Pesquisar Pedidos: CompraPedido_ViewModel.</summary>
        [Fact]
        public void PedidoDeCompra()
        {
            var fornecedor = _f.NovaPessoa(fornecedor: true);
            var produto = _f.NovoProduto();
            // As CompraPedidoCadastro_Window opens a new order.
            var vm = new CompraPedido_ViewModel();
            Comando.Ok(vm, vm.IniciarEdicaoCommand);
            vm.PedidoSelecionado.Fornecedor = fornecedor;
            // An order with a supplier but no line is refused.
            Comando.Falha(vm, vm.SalvarCommand, "O pedido deve ter ao menos um item");
            // Tag carries the products picked in the window. The single product here becomes the
            // order's single line.
            vm.Tag = new List<Produto> { produto };
            Comando.Ok(vm, vm.AdicionarProdutoCommand);
            var item = Assert.Single(vm.PedidoSelecionado.Itens);
            item.Quantidade = 4;
            item.ValorUnitario = 6m;
            Comando.Ok(vm, vm.SalvarCommand);
            Assert.True(vm.PedidoSelecionado.Id > 0);

            // A separate view model searches by supplier and Pendente status, and the new order is
            // expected among them as the only one.
            var pesquisa = new CompraPedido_ViewModel { FiltroFornecedor = fornecedor, FiltroStatus = CompraPedidoStatus.Pendente };
            Comando.Ok(pesquisa, pesquisa.PesquisarCommand);
            var pedido = Assert.Single(pesquisa.Pedidos);
            Assert.Equal(4m, Assert.Single(pedido.Itens).Quantidade);

            // A second line is added to the stored order, and then the first is removed.
            Comando.Ok(vm, vm.IniciarEdicaoCommand);
            vm.Tag = new List<Produto> { _f.NovoProduto() };
            Comando.Ok(vm, vm.AdicionarProdutoCommand);
            // PedidoItemSelecionado is the line just added by AdicionarProdutoCommand.
            vm.PedidoItemSelecionado.Quantidade = 2;
            vm.PedidoItemSelecionado.ValorUnitario = 6m;
            Comando.Ok(vm, vm.SalvarCommand);
            Comando.Ok(vm, vm.IniciarEdicaoCommand);
            // Selecting the first line, of 4 units, and removing it leaves only the 2-unit line to
            // be saved.
            vm.PedidoItemSelecionado = vm.PedidoSelecionado.Itens[0];
            Comando.Ok(vm, vm.RemoverItemCommand);
            Comando.Ok(vm, vm.SalvarCommand);
            using (var cx = new Conexao())
                Assert.Equal(2m, Assert.Single(new CompraPedidoItemDal(cx).Listar(vm.PedidoSelecionado)).Quantidade);
        }

        /// <summary>
        /// A stored order line moved from one sold item to another: the first is no longer bought
        /// and the second is bought in full; a changed quantity on the same link, and the link
        /// undone, are counted too.
        /// </summary>
        [Fact]
        public void LigarItemDoPedidoAOutroItemVendido()
        {
            var cliente = _f.NovoCliente();
            var produto = _f.NovoProduto(estoque: 20);
            // Two sales of the same product, of 4 and of 6 units.
            var venda1 = VendaTests.Vender(_f, cliente, produto, 4, retirada: false);
            var venda2 = VendaTests.Vender(_f, cliente, produto, 6, retirada: false);
            var pedido = new CompraPedido_ViewModel();
            Comando.Ok(pedido, pedido.IniciarEdicaoCommand);
            pedido.PedidoSelecionado.Fornecedor = _f.NovaPessoa(fornecedor: true);
            pedido.Tag = new List<Produto> { produto };
            Comando.Ok(pedido, pedido.AdicionarProdutoCommand);
            var item = pedido.PedidoSelecionado.Itens[0];
            item.Quantidade = 4;
            item.ValorUnitario = 6m;
            item.VendaItem = venda1.Itens[0];
            Comando.Ok(pedido, pedido.SalvarCommand);

            Comando.Ok(pedido, pedido.IniciarEdicaoCommand);
            // Same order line object, now linked to the second sale's item.
            item.VendaItem = venda2.Itens[0];
            Comando.Ok(pedido, pedido.SalvarCommand);
            // Reads the first item's QuantidadeEncomendaComprado from storage on each call.
            Func<Venda, decimal> comprado = v => { using (var cx = new Conexao()) return new VendaItemDal(cx).Carregar(v.Itens[0].Id).QuantidadeEncomendaComprado; };
            // After the move, the first sale drops to 0 and the second takes the line's 4.
            Assert.Equal((0m, 4m), (comprado(venda1), comprado(venda2)));

            Comando.Ok(pedido, pedido.IniciarEdicaoCommand);
            // Changing the quantity on the same link raises the second sale to 6.
            item.Quantidade = 6;
            Comando.Ok(pedido, pedido.SalvarCommand);
            Assert.Equal((0m, 6m), (comprado(venda1), comprado(venda2)));

            Comando.Ok(pedido, pedido.IniciarEdicaoCommand);
            // Clearing the link brings both sales back to 0.
            item.VendaItem = null;
            Comando.Ok(pedido, pedido.SalvarCommand);
            Assert.Equal((0m, 0m), (comprado(venda1), comprado(venda2)));
        }

        /// <summary>
        /// An occurrence added to an order whose supplier sells the product in boxes of 12: the
        /// line buys the whole pending amount, in the product's unit.
        /// </summary>
        [Fact]
        public void PedidoDeCompraDeOcorrenciaComConversao()
        {
            var produto = _f.NovoProduto(fornecedor: true);
            var entrada = produto.Fornecedores[0];
            // The supplier's unit converts at 12 to the product's unit.
            entrada.ConversaoUnidade = 12;
            using (var cx = new Conexao()) new ProdutoFornecedorDal(cx).Salvar(entrada);
            var ocorrencias = new Ocorrencia_ViewModel();
            Comando.Ok(ocorrencias, ocorrencias.InicializarCommand);
            ocorrencias.OcorrenciaSelecionada.Pessoa = _f.NovoCliente();
            ocorrencias.OcorrenciaSelecionada.Tipo = OcorrenciaTipo.Falta;
            // 24 units missing, counted in the product's unit.
            ocorrencias.OcorrenciaSelecionada.Quantidade = 24;
            ocorrencias.OcorrenciaSelecionada.Produto = produto;
            Comando.Ok(ocorrencias, ocorrencias.SalvarCommand);
            var ocorrencia = ocorrencias.OcorrenciaSelecionada;

            var vm = new CompraPedido_ViewModel();
            Comando.Ok(vm, vm.IniciarEdicaoCommand);
            vm.PedidoSelecionado.Fornecedor = entrada.Fornecedor;
            vm.Tag = new List<Ocorrencia> { ocorrencia };
            Comando.Ok(vm, vm.AdicionarOcorrenciasCommand);
            var item = Assert.Single(vm.PedidoSelecionado.Itens);
            // The line's QuantidadeConvertida is expected at the full 24 pending, even with the
            // supplier's conversion of 12.
            Assert.Equal(24m, item.QuantidadeConvertida);
            item.ValorUnitario = 6m;
            Comando.Ok(vm, vm.SalvarCommand);
            // Saving the order records all 24 as bought on the occurrence.
            using (var cx = new Conexao())
                Assert.Equal(24m, new OcorrenciaDal(cx).Carregar(ocorrencia.Id).QuantidadeComprado);
        }

        /// <summary>A third-party invoice already stored, as an entry of goods leaves it.</summary>
        internal Dfe NovaEntrada(Pessoa emitente)
        {
            var natureza = new NaturezaOperacao { Nome = Unico("Compra"), EntradaSaida = EntradaSaida.Entrada };
            // DfeBll.Novo creates a DF-e for the fixture's company. Random.Next(1, 999999) gives a
            // number from 1 to 999998.
            var dfe = Lorlaren.Business.DfeBll.Novo(_f.Empresa.Id, false);
            dfe.NaturezaOperacao = natureza;
            dfe.Modelo = DfeModelo.NFe; dfe.Serie = 1; dfe.Numero = new Random().Next(1, 999999); dfe.Status = DfeStatus.Emitido;
            dfe.Emitente = emitente; dfe.DataHoraEmissao = DateTimeOffset.Now; dfe.DataHoraOperacao = DateTimeOffset.Now;
            using (var cx = new Conexao())
            {
                // The nature is saved first, outside the transaction. Only DfeBll.Salvar runs
                // between StartTransaction and Commit.
                new NaturezaOperacaoDal(cx).Salvar(natureza);
                cx.StartTransaction();
                Lorlaren.Business.DfeBll.Salvar(dfe, cx);
                cx.Commit();
            }
            return dfe;
        }

        /// <summary>An NF-e access key (model 55) with its check digit.</summary>
        static string Chave(long numero)
        {
            // 43 digits go before the check digit: 2 fixed, yyMM, 14 fixed, 2 of model, 3 of
            // series, the number padded to 9 (42 gives 000000042), a 1 and an 8-digit random code.
            string chave = "35" + DateTime.Today.ToString("yyMM") + "11222333000181" + "55" + "001" + numero.ToString("000000000") + "1" + new Random().Next(10000000, 99999999);
            int soma = 0, peso = 2;
            // Weights run 2, 3, ..., 9 and then back to 2, starting from the rightmost digit.
            for (int i = chave.Length - 1; i >= 0; i--, peso = peso == 9 ? 2 : peso + 1)
                soma += (chave[i] - '0') * peso;
            // A remainder of 0 or 1 gives 11 or 10, and both become 0. For example, soma 100
            // leaves 1 and gives 0; soma 105 leaves 6 and gives dv 5.
            int dv = 11 - soma % 11;
            return chave + (dv >= 10 ? 0 : dv);
        }

        /// <summary>A stored third-party invoice with one item of the product, its quantity converted to stock units.</summary>
        internal Dfe NovaEntrada(Pessoa emitente, Produto produto, decimal quantidade, decimal conversao = 1)
        {
            var natureza = new NaturezaOperacao { Nome = Unico("Compra"), EntradaSaida = EntradaSaida.Entrada };
            var dfe = Lorlaren.Business.DfeBll.Novo(_f.Empresa.Id, false);
            dfe.NaturezaOperacao = natureza;
            dfe.Modelo = DfeModelo.NFe; dfe.Serie = 1; dfe.Numero = new Random().Next(1, 999999); dfe.Status = DfeStatus.Emitido;
            dfe.Emitente = emitente; dfe.DataHoraEmissao = DateTimeOffset.Now; dfe.DataHoraOperacao = DateTimeOffset.Now;
            // The key is built from the number just drawn, so each entry has its own key.
            dfe.ChaveAcesso = Chave(dfe.Numero);
            using (var cx = new Conexao())
            {
                // The product is reloaded from storage and given the fixture's unit before
                // DfeItemBll.Novo turns it into the item.
                produto = new ProdutoDal(cx).Carregar(produto.Id);
                produto.UnidadeMedida = _f.Unidade;
                var item = Lorlaren.Business.DfeItemBll.Novo(dfe, produto);
                item.Quantidade = quantidade;
                item.ValorUnitario = 6m;
                item.Cfop = 1102;
                // Stock quantity is quantity times Conversao; EntradaEmEstoqueComConversao enters
                // 2 × 12 = 24 units.
                item.DadosCompra = new DfeItemCompra(item) { Conversao = conversao, UnidadeMedida = _f.Unidade };
                dfe.Itens.Add(item);
                // Totals are computed from the single item at 6 per unit before the save.
                Lorlaren.Business.DfeBll.CalcularTotais(dfe);
                new NaturezaOperacaoDal(cx).Salvar(natureza);
                cx.StartTransaction();
                Lorlaren.Business.DfeBll.Salvar(dfe, cx);
                cx.Commit();
            }
            return dfe;
        }

        /// <summary>Entrada em Estoque: DfeEntradaEstoque_Window loads the invoice and puts each item into a depósito.</summary>
        [Fact]
        public void EntradaEmEstoque()
        {
            var produto = _f.NovoProduto();
            var dfe = NovaEntrada(_f.NovaPessoa(fornecedor: true), produto, 5);
            var vm = new DfeTerceiro_ViewModel { Tag = dfe };
            Comando.Ok(vm, vm.CarregarDfeCommand);
            var item = Assert.Single(vm.DfeSelecionado.Itens);
            // No depósito split is given yet, so the entered quantity differs from the converted 5
            // and the save is refused.
            Comando.Falha(vm, vm.SalvarEntradaEstoqueCommand, "A quantidade da entrada em estoque é diferente da quantidade convertida");
            // All 5 units go to the fixture's depósito.
            item.Estoques = new List<DfeItemEstoque> { new DfeItemEstoque { DfeItem = item, Deposito = _f.Deposito, Quantidade = 5 } };
            vm.DfeSelecionado.EntradaEstoque = new DfeEntradaEstoque { Dfe = vm.DfeSelecionado };
            Comando.Ok(vm, vm.SalvarEntradaEstoqueCommand);
            using (var cx = new Conexao())
                Assert.Equal(5m, new EstoqueDal(cx).Carregar(produto, _f.Deposito, null).Quantidade);
            // A second stock entry for the same invoice is refused.
            Comando.Falha(vm, vm.SalvarEntradaEstoqueCommand, "Já foi dado entrada no documento selecionado");
        }

        /// <summary>
        /// Entrada em Estoque of 2 boxes of 12 at 6,00 a box: the 24 units enter the average cost
        /// at 0,50 each, the item's total over its converted quantity.
        /// </summary>
        [Fact]
        public void EntradaEmEstoqueComConversao()
        {
            var produto = _f.NovoProduto();
            var dfe = NovaEntrada(_f.NovaPessoa(fornecedor: true), produto, 2, conversao: 12);
            var vm = new DfeTerceiro_ViewModel { Tag = dfe };
            Comando.Ok(vm, vm.CarregarDfeCommand);
            var item = Assert.Single(vm.DfeSelecionado.Itens);
            // 24 units, which is the 2 boxes times a conversion of 12.
            item.Estoques = new List<DfeItemEstoque> { new DfeItemEstoque { DfeItem = item, Deposito = _f.Deposito, Quantidade = 24 } };
            vm.DfeSelecionado.EntradaEstoque = new DfeEntradaEstoque { Dfe = vm.DfeSelecionado };
            Comando.Ok(vm, vm.SalvarEntradaEstoqueCommand);
            using (var cx = new Conexao())
                Assert.Equal(0.5m, new ProdutoCustoMedioDal(cx).Ultimo(produto).CustoEntrada);
        }

        /// <summary>
        /// Validar Equivalências (DfeCadastro_Window): an item whose product's tax table has no sale
        /// taxation for the company's state is reported, and the check fails.
        /// </summary>
        [Fact]
        public void ValidarEquivalenciasApontaItemSemTributacao()
        {
            var fornecedor = _f.NovaPessoa(fornecedor: true);
            // Gives the supplier a stored address in the fixture's city.
            using (var cx = new Conexao())
                new PessoaEnderecoDal(cx).Salvar(new PessoaEndereco { IdPessoa = fornecedor.Id, Tipo = TipoEndereco.Padrao, Endereco = new Endereco { Logradouro = "Rua B", Numero = "2", Bairro = "Centro", Cep = "01001000", Cidade = _f.Cidade } });
            var vm = new DfeTerceiro_ViewModel { Tag = NovaEntrada(fornecedor, _f.NovoProduto(), 5) };
            Comando.Ok(vm, vm.CarregarDfeCommand);
            // Configuracao.Current is shared by all tests, so the sale nature is kept here and
            // restored in finally.
            var venda = Configuracao.Current.ConfiguracaoDfe.NaturezaOperacaoVenda;
            try
            {
                // The taxation is looked up under the sale nature of the DF-e settings.
                Configuracao.Current.ConfiguracaoDfe.NaturezaOperacaoVenda = new NaturezaOperacao { Id = 1, Nome = "Venda" };
                // The expected refusal is given as the fragment "não foi encontrada".
                Comando.Falha(vm, vm.ValidarEquivalenciasCommand, "não foi encontrada");
                // Sucesso stays false after the failed check.
                Assert.False(vm.Sucesso);
            }
            finally
            {
                Configuracao.Current.ConfiguracaoDfe.NaturezaOperacaoVenda = venda;
            }
        }

        /// <summary>
        /// Devolução ao Fornecedor and Pesquisar Devoluções: goods received on an invoice go back
        /// to the supplier, and the invoice's balance left to return follows.
        /// </summary>
        [Fact]
        public void DevolucaoAoFornecedor()
        {
            var fornecedor = _f.NovaPessoa(fornecedor: true);
            var produto = _f.NovoProduto();
            var dfe = NovaEntrada(fornecedor, produto, 5);
            var entrada = new DfeTerceiro_ViewModel { Tag = dfe };
            Comando.Ok(entrada, entrada.CarregarDfeCommand);
            Assert.Single(entrada.DfeSelecionado.Itens).Estoques = new List<DfeItemEstoque> { new DfeItemEstoque { DfeItem = entrada.DfeSelecionado.Itens[0], Deposito = _f.Deposito, Quantidade = 5 } };
            entrada.DfeSelecionado.EntradaEstoque = new DfeEntradaEstoque { Dfe = entrada.DfeSelecionado };
            // The stock entry of 5 comes first, so the invoice has goods to return.
            Comando.Ok(entrada, entrada.SalvarEntradaEstoqueCommand);

            // The return records its responsible user, so a user with the return levels does it.
            var usuario = ConfiguracaoTests.NovoUsuario(_f.Empresa, "dev123", 45001, 45002, 45003, 45004, 45005, 45006, 45007, 45008);
            // Logs in as the new user with the password it was created with.
            var login = new Login_ViewModel { EmpresaSelecionada = _f.Empresa, UsuarioSelecionado = new Usuario { Nome = usuario.Nome }, SenhaInformada = "dev123" };
            Comando.Ok(login, login.LoginCommand);
            try
            {
            var vm = new DevolucaoFornecedor_ViewModel();
            // NovaCommand starts a blank return.
            Comando.Ok(vm, vm.NovaCommand);
            vm.DevolucaoSelecionada.Fornecedor = fornecedor;
            var natureza = new NaturezaOperacao { Nome = Unico("Devolução de compra"), EntradaSaida = EntradaSaida.Saida };
            using (var cx = new Conexao()) new NaturezaOperacaoDal(cx).Salvar(natureza);
            vm.DevolucaoSelecionada.NaturezaOperacao = natureza;
            // Searching for entries without a product is refused.
            Comando.Falha(vm, vm.BuscarEntradasCommand, "Informe o produto que vai ser devolvido");
            vm.ProdutoBusca = produto;
            Comando.Ok(vm, vm.BuscarEntradasCommand);
            // LancarEntrada on the single entry found is expected to return an empty string.
            // ItemAlterando then holds the line being edited.
            Assert.Equal(string.Empty, vm.LancarEntrada(Assert.Single(vm.Entradas)));
            // Returns 2 of the 5 units.
            vm.ItemAlterando.Quantidade = 2;
            Comando.Ok(vm, vm.SalvarItemCommand);
            Comando.Ok(vm, vm.SalvarCommand);
            Comando.Ok(vm, vm.FinalizarCommand);
            // The invoice keeps the 3 units not returned.
            var outra = new DevolucaoFornecedor_ViewModel();
            // A new return for the same supplier and product shows the invoice's balance: 5
            // received minus 2 returned leaves 3.
            Comando.Ok(outra, outra.NovaCommand);
            outra.DevolucaoSelecionada.Fornecedor = fornecedor;
            outra.ProdutoBusca = produto;
            Comando.Ok(outra, outra.BuscarEntradasCommand);
            Assert.Equal(3m, Assert.Single(outra.Entradas).Saldo);

            vm.FiltroFornecedor = fornecedor;
            vm.FiltroDataI = DateTime.Today;
            vm.FiltroDataF = DateTime.Today;
            // With FiltroStatus cleared to null, the search by supplier and today is expected to
            // list the one return, now Finalizado.
            vm.FiltroStatus = null;
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Equal(StatusDevolucaoFornecedor.Finalizado, Assert.Single(vm.Devolucoes).Status);
            }
            finally
            {
                // Logs back in as the fixture's user, so the tests after this one do not run as
                // the returning user.
                Assert.True(ViewModelFixture.Login(_f.Empresa).Sucesso);
            }
        }

        /// <summary>A purchase order of one product line, saved as the order window does; returns the line.</summary>
        CompraPedidoItem NovoPedido(Pessoa fornecedor, Produto produto, decimal quantidade, decimal conversao = 1m)
        {
            var pedido = new CompraPedido_ViewModel();
            Comando.Ok(pedido, pedido.IniciarEdicaoCommand);
            pedido.PedidoSelecionado.Fornecedor = fornecedor;
            pedido.Tag = new List<Produto> { produto };
            Comando.Ok(pedido, pedido.AdicionarProdutoCommand);
            pedido.PedidoSelecionado.Itens[0].Quantidade = quantidade;
            pedido.PedidoSelecionado.Itens[0].ValorUnitario = 6m;
            // CompraPedidoItemCadastro_Window edits a copy of the line and hands it back.
            pedido.PedidoItemSelecionado = pedido.PedidoSelecionado.Itens[0];
            // A copy of the line with its ConversaoUnidade replaced. AlterarProdutoCommand puts it
            // back, as the line window does.
            pedido.PedidoItemAlterando = new CompraPedidoItem(pedido.PedidoItemSelecionado) { ConversaoUnidade = conversao };
            Comando.Ok(pedido, pedido.AlterarProdutoCommand);
            Comando.Ok(pedido, pedido.SalvarCommand);
            // The saved line, with its Id and its order.
            return pedido.PedidoSelecionado.Itens[0];
        }

        /// <summary>
        /// Conferir ligações checks a fulfilment against the linked order's product (its sale
        /// multiple), and Clonar copies the stored entry with its items.
        /// </summary>
        [Fact]
        public void ConferirLigacoesEClonarEntrada()
        {
            var fornecedor = _f.NovaPessoa(fornecedor: true);
            var produto = _f.NovoProduto();
            // The product's sale multiple is raised to 5.
            using (var cx = new Conexao()) { produto = new ProdutoDal(cx).Carregar(produto.Id); produto.MultiploVenda = 5; new ProdutoDal(cx).Salvar(produto); }
            // An order of 10 units from the same supplier.
            var linha = NovoPedido(fornecedor, produto, 10);

            var vm = new DfeTerceiro_ViewModel { Tag = NovaEntrada(fornecedor, produto, 5) };
            Comando.Ok(vm, vm.CarregarDfeCommand);
            var item = Assert.Single(vm.DfeSelecionado.Itens);
            // Attends 3 of the line, referenced by Id only. 3 is not a multiple of 5, which brings
            // the refusal.
            item.DadosAtendimentos = new List<DfeItemCompraAtendimento> { new DfeItemCompraAtendimento { DfeItem = item, PedidoCompraItem = new CompraPedidoItem { Id = linha.Id }, QuantidadeAtendimento = 3 } };
            // The fragment keeps the spelling of the message it must match.
            Comando.Falha(vm, vm.ConferirLigacoesCommand, "mulitplo de venda");

            // The clone has Id 0 and the same 5-unit item, and saving it stores a second document.
            Comando.Ok(vm, vm.ClonarDfeCommand);
            Assert.Equal(0, vm.DfeSelecionado.Id);
            Assert.Equal(5m, Assert.Single(vm.DfeSelecionado.Itens).Quantidade);
            Comando.Ok(vm, vm.SalvarDfeCommand);
        }

        /// <summary>
        /// An entry that takes all 6 units of an order line of 2 boxes of 3 leaves none pending
        /// for a second entry, until its fulfilment is removed; with 3 units attended the order
        /// still saves again from its window.
        /// </summary>
        [Fact]
        public void AtendimentoDaEntradaBaixaOPendenteDoPedido()
        {
            var fornecedor = _f.NovaPessoa(fornecedor: true);
            var produto = _f.NovoProduto();
            // 2 boxes of 3 make a line of 6 units.
            var linha = NovoPedido(fornecedor, produto, 2, 3m);

            var primeira = new DfeTerceiro_ViewModel { Tag = NovaEntrada(fornecedor, produto, 6) };
            Comando.Ok(primeira, primeira.CarregarDfeCommand);
            // AutoAtenderCommand links the first entry's 6 units to the pending line, so after the
            // save nothing is pending.
            Comando.Ok(primeira, primeira.AutoAtenderCommand);
            Comando.Ok(primeira, primeira.SalvarDfeCommand);

            var segunda = new DfeTerceiro_ViewModel { Tag = NovaEntrada(fornecedor, produto, 3) };
            Comando.Ok(segunda, segunda.CarregarDfeCommand);
            var item = Assert.Single(segunda.DfeSelecionado.Itens);
            item.DadosAtendimentos = new List<DfeItemCompraAtendimento> { new DfeItemCompraAtendimento { DfeItem = item, PedidoCompraItem = new CompraPedidoItem { Id = linha.Id }, QuantidadeAtendimento = 3 } };
            // The second entry's 3 units exceed the pending 0 and are refused.
            Comando.Falha(segunda, segunda.SalvarDfeCommand, "A quantidade atendida deve ser IGUAL ou MENOR que a quantidade pendênte");

            // Removing the first entry's fulfilments and saving frees the 6 units, so the second
            // entry's 3 can be saved.
            Comando.Ok(primeira, primeira.RemoverAtendimentosCommand);
            Comando.Ok(primeira, primeira.SalvarDfeCommand);
            Comando.Ok(segunda, segunda.SalvarDfeCommand);

            var pedido = new CompraPedido_ViewModel();
            // The order is reloaded by Id and saved again from its window with 3 units attended.
            Comando.Ok(pedido, pedido.CarregarPedidoCommand, linha.Pedido.Id);
            Comando.Ok(pedido, pedido.IniciarEdicaoCommand);
            Comando.Ok(pedido, pedido.SalvarCommand);
        }

        /// <summary>The CT-e's freight estimate is the product's percentage of the item's total with its IPI.</summary>
        [Fact]
        public void RatearFreteSobreOTotalComImpostos()
        {
            var produto = _f.NovoProduto();
            // Freight is set as 10 percent of the product's cost.
            using (var cx = new Conexao()) { produto = new ProdutoDal(cx).Carregar(produto.Id); produto.CustoTipoFrete = TipoFreteProduto.Porcentagem; produto.CustoFrete = 10; new ProdutoDal(cx).Salvar(produto); }
            var dfe = NovaEntrada(_f.NovaPessoa(fornecedor: true), produto, 5);
            var vm = new ConhecimentoTransporte_ViewModel();
            Comando.Ok(vm, vm.CadastrarCommand);
            vm.ConhecimentoSelecionado.ValorServico = 8m;
            using (var cx = new Conexao())
            {
                // The item is 5 × 6 = 30; with IPI of 10 that gives 40, and 10 percent of 40 is
                // the expected 4.
                dfe.Itens[0].Ipi.Valor = 10m;
                new DfeItemIpiDal(cx).Salvar(dfe.Itens[0].Ipi);
                vm.ConhecimentoSelecionado.DfesProxy = new List<DfeConhecimentoTransporte> { new DfeConhecimentoTransporte { Dfe = new DfeDal(cx).Carregar(dfe.Id, CargaBusca.Simples) } };
            }
            Comando.Ok(vm, vm.RatearValorFreteCommand);
            Assert.Equal(4m, vm.ConhecimentoSelecionado.DfesProxy[0].Estimado);
        }

        [Fact]
        public void ConhecimentoDeTransporte()
        {
            var transportadora = _f.NovaPessoa(fornecedor: true);
            var vm = new ConhecimentoTransporte_ViewModel();
            Comando.Ok(vm, vm.CadastrarCommand);
            var c = vm.ConhecimentoSelecionado;
            c.Serie = "1"; c.Numero = new Random().Next(1000, 99999).ToString(); c.DataDocumento = DateTime.Today; c.DataServico = DateTime.Today;
            c.Cfop = 1353; c.ValorServico = 70m; c.ValorDocumento = 70m; c.IcmsCst = "00"; c.CidadeOrigem = _f.Cidade; c.CidadeDestino = _f.Cidade;
            // Every other field is filled, and the emitter is the first thing refused.
            Comando.Falha(vm, vm.SalvarCommand, "Emitente não informado");
            c.Emitente = transportadora;
            // With no DF-e linked, the freight total of 0 differs from the service value of 70.
            Comando.Falha(vm, vm.SalvarCommand, "O valor do frete dos DFes ligado ao conhecimento deve ser igual ao valor do serviço");
            var dfe = NovaEntrada(transportadora);
            // 40 + 30 matches the service value of 70.
            c.DfesProxy = new List<DfeConhecimentoTransporte> { new DfeConhecimentoTransporte { Dfe = dfe, Valor = 40m }, new DfeConhecimentoTransporte { Dfe = NovaEntrada(transportadora), Valor = 30m } };
            Comando.Ok(vm, vm.SalvarCommand);
            vm.FiltroEmitente = transportadora;
            vm.FiltroEmpresa = _f.Empresa.Id;
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Equal(70m, Assert.Single(vm.Conhecimentos).ValorServico);

            // Edited: one DF-e removed stays out once saved and reloaded.
            Comando.Ok(vm, vm.InicializarCommand, c);
            Comando.Ok(vm, vm.AlterarCommand);
            vm.ConhecimentoSelecionado.DfesProxy.RemoveAt(1);
            // After the second DF-e is removed, the first takes all 70 to keep the total equal.
            vm.ConhecimentoSelecionado.DfesProxy[0].Valor = 70m;
            Comando.Ok(vm, vm.SalvarCommand);
            Comando.Ok(vm, vm.InicializarCommand, c);
            Assert.Equal(dfe.Id, Assert.Single(vm.ConhecimentoSelecionado.DfesProxy).Dfe.Id);

            // With its instalments generated (FaturaGerarParcelas_Window), it can still be deleted.
            var parcelas = new Negociacao_ViewModel(FaturaTipo.ContasPagar, null) { ConhecimentoProxy = vm.ConhecimentoSelecionado };
            var fatura = new Fatura { Tipo = FaturaTipo.ContasPagar, IdEmpresa = _f.Empresa.Id, Pessoa = transportadora, FormaCobranca = _f.Forma, Documento = c.Numero, Descricao = "CT-e", Valor = 70m, PlanoConta = _f.Plano };
            // GerarParcelasCommand is run with "30" and the fatura inside a CommandHandler, so
            // Comando.Ok drives it.
            Comando.Ok(parcelas, new Tools.CommandHandler(() => ((Tools.CommandHandler)parcelas.GerarParcelasCommand).Execute("30", fatura)));
            Comando.Ok(parcelas, parcelas.SalvarCommand, "");
            // Deleting the CT-e still succeeds with its instalments stored.
            Comando.Ok(vm, vm.ExcluirCommand);
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Empty(vm.Conhecimentos);
        }

        /// <summary>Consultar NSUs lists the distribution records of the company.</summary>
        [Fact]
        public void ConsultarNsus()
        {
            var nsu = new DfeNfeNsu { IdEmpresa = _f.Empresa.Id, Nsu = new Random().Next(1, 999999), DataHoraConsulta = DateTimeOffset.Now, IsNfe = true,
                EmitenteCnpj = "11222333000181", EmienteRazaoSocial = "Fornecedor Tintas", NfeChave = "35250111222333000181550010000012341000012345", NfeNumero = 1234, NfeValor = 300m, NfeEmissao = DateTimeOffset.Now };
            using (var cx = new Conexao()) new DfeNfeNsuDal(cx).Salvar(nsu);
            var vm = new DfeNfeNsu_ViewModel { FiltroDataI = DateTime.Today };
            // The filter is lower case while the stored name has "Tintas", so the match must
            // ignore case for the record to be found.
            vm.FiltroEmitente = "tintas";
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Contains(vm.Nsus, n => n.NfeNumero == 1234);
            // The Data final picker: a period that ended yesterday leaves today's record out.
            vm.FiltroDataI = vm.FiltroDataF = DateTime.Today.AddDays(-1);
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Empty(vm.Nsus);
            // With the period still set to yesterday, a number filter also leaves nothing.
            vm.FiltroNumero = 9999999;
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Empty(vm.Nsus);
        }

        /// <summary>Consultar Entradas: DfeListagem_Window lists third-party documents through DfeTerceiro_ViewModel.</summary>
        [Fact]
        public void ConsultarEntradas()
        {
            var fornecedor = _f.NovaPessoa(fornecedor: true);
            var entrada = NovaEntrada(fornecedor);
            var vm = new DfeTerceiro_ViewModel { FiltroEmpresa = _f.Empresa.Id, FiltroPessoa = fornecedor, FiltroEmissaoI = DateTime.Today, FiltroEmissaoF = DateTime.Today };
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Equal(entrada.Id, Assert.Single(vm.Dfes).Id);
            // The own-documents view model with the same company and person lists none of the
            // third-party entries.
            var proprias = new DfePropria_ViewModel { FiltroEmpresa = _f.Empresa.Id, FiltroPessoa = fornecedor };
            Comando.Ok(proprias, proprias.PesquisarCommand);
            Assert.Empty(proprias.Dfes);
        }

        /// <summary>Carregar (DfeCarregar_Window) names a stored document by issuer, model, series and number, without its Id.</summary>
        [Fact]
        public void Carregar_pelo_emitente_modelo_serie_e_numero_traz_o_documento_gravado()
        {
            var fornecedor = _f.NovaPessoa(fornecedor: true);
            var entrada = NovaEntrada(fornecedor);
            // The DF-e named here has no Id, only issuer, model, series and number.
            var vm = new DfeTerceiro_ViewModel { Tag = new Dfe { Emitente = fornecedor, Destinatario = null, Modelo = DfeModelo.NFe, Serie = entrada.Serie, Numero = entrada.Numero } };
            Comando.Ok(vm, vm.CarregarDfeCommand);
            Assert.Equal(entrada.Id, vm.DfeSelecionado.Id);
        }

        /// <summary>Entrada Manual: DfeCadastro_Window starts a third-party document and validates it on save.</summary>
        [Fact]
        public void EntradaManual()
        {
            var vm = new DfeTerceiro_ViewModel();
            Comando.Ok(vm, vm.CadastrarCommand);
            Assert.False(vm.DfeSelecionado.EmissaoPropria);
            Assert.Equal(DfeTipo.Entrada, vm.DfeSelecionado.Tipo);
            // The first refusal on a blank entry is for the emitter; the next one, with an emitter
            // set, is for the missing items.
            Comando.Falha(vm, vm.SalvarDfeCommand, "O emitente não foi selecionado");
            vm.DfeSelecionado.Emitente = _f.NovaPessoa(fornecedor: true);
            Comando.Falha(vm, vm.SalvarDfeCommand, "Nenhum item foi adicionado ao DFe");
        }
    }

    [Collection("ViewModel")]
    public class FiscalDocumentosTests
    {
        readonly ViewModelFixture _f;
        public FiscalDocumentosTests(ViewModelFixture f) { _f = f; }

        [Fact]
        public void Inutilizacao()
        {
            // The constructor gets null, and the search covers only today for the company.
            var vm = new DfeInutilizacao_ViewModel(null) { FiltroEmpresa = _f.Empresa.Id, FiltroDataInicial = DateTime.Today, FiltroDataFinal = DateTime.Today };
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Empty(vm.Inutilizacoes);
            vm.InutilizacaoSelecionada = new DfeInutilizacao { IdEmpresa = _f.Empresa.Id, Modelo = DfeModelo.Sat, Serie = 1, NumeroInicial = 5, NumeroFinal = 6, Justificativa = "Numeração pulada por falha" };
            // A Sat-model range is refused when sent for inutilização.
            Comando.Falha(vm, vm.InutilizarCommand, "Não é possível enviar inutilizaçao para DFe do modelo");
        }

        /// <summary>Escrituração Fiscal: an EFD ICMS/IPI file of a period with no movement.</summary>
        [Fact]
        public void EscrituracaoFiscal()
        {
            var arquivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            // A SpedFiscal file for January 2020, a period with no movement.
            var vm = new Escrituracao_ViewModel { TipoArquivo = TipoEscrituracao.SpedFiscal, DataInicial = new DateTime(2020, 1, 1), DataFinal = new DateTime(2020, 1, 31), CaminhoArquivo = arquivo };
            Comando.Ok(vm, vm.GerarArquivoCommand);
            var linhas = File.ReadAllLines(arquivo);
            // The file is expected to open with a |0000| record and close with a |9999| record.
            Assert.StartsWith("|0000|", linhas.First());
            Assert.StartsWith("|9999|", linhas.Last());
        }
    }

    [Collection("ViewModel")]
    public class DfePropriaTests
    {
        readonly ViewModelFixture _f;
        public DfePropriaTests(ViewModelFixture f) { _f = f; }

        /// <summary>Gerenciar DFes / DFe Avulso: an own document is started and refused without recipient.</summary>
        [Fact]
        public void DfeAvulso()
        {
            var vm = new DfePropria_ViewModel();
            Comando.Ok(vm, vm.CadastrarCommand);
            Assert.True(vm.DfeSelecionado.EmissaoPropria);
            Assert.Equal(DfeTipo.Saida, vm.DfeSelecionado.Tipo);
            // An own document with no recipient is refused.
            Comando.Falha(vm, vm.SalvarDfeCommand, "O destinatário não foi selecionado");
            vm.FiltroEmpresa = _f.Empresa.Id;
            vm.FiltroStatus = null;
            Comando.Ok(vm, vm.PesquisarCommand);
            // With FiltroStatus null, the own-documents search must list no third-party document.
            Assert.DoesNotContain(vm.Dfes, d => !d.EmissaoPropria);
        }
    }
}
