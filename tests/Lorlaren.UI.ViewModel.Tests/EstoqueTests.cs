/*
 * Drives the stock screen models against the database: each test makes a product with a known
 * opening stock through the fixture, runs commands on a view model, and checks either the lists
 * the model fills or the quantity read back through EstoqueDal. The deposit register is handed, as
 * commands and callbacks, to Cadastro.Executar. The other tests step through the commands one
 * after another, often with a refused save first to check the validation message and then a
 * completed one. The class sits in the ViewModel collection, so xUnit does not run it in parallel
 * with the other classes of that collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;
using static Lorlaren.UI.ViewModel.Tests.ViewModelFixture;

namespace Lorlaren.UI.ViewModel.Tests
{
    [Collection("ViewModel")]
    public class EstoqueTests
    {
        /// <summary>
        /// Supplies the company, the default deposit and the product and customer factories that
        /// every test here builds on.
        /// </summary>
        readonly ViewModelFixture _f;
        public EstoqueTests(ViewModelFixture f) { _f = f; }

        /// <summary>
        /// Reads the stored quantity of a product in one deposit on its own connection. When
        /// EstoqueDal finds no stock record, ?. and ?? turn the missing record into 0, so a deposit
        /// that never received the product compares equal to 0m.
        /// </summary>
        decimal Estoque(Produto produto, Deposito deposito)
        {
            using (var cx = new Conexao())
                return new EstoqueDal(cx).Carregar(produto, deposito, null)?.Quantidade ?? 0;
        }

        /// <summary>
        /// Saves a second deposit of the fixture's company, so a test has a deposit other than
        /// _f.Deposito to filter on or to transfer into.
        /// </summary>
        Deposito NovoDeposito()
        {
            var d = new Deposito { IdEmpresa = _f.Empresa.Id, Nome = Unico("Deposito") };
            using (var cx = new Conexao()) new DepositoDal(cx).Salvar(d);
            return d;
        }

        [Fact]
        public void Depositos()
        {
            var vm = new Deposito_ViewModel();
            // The register scenario gets the commands and the message expected for a blank name.
            // It also gets a filler that names the deposit and ties it to the company, a filter
            // setter on that name and company, the result list, and the key to find the saved
            // record by.
            Cadastro.Executar(vm, vm.InicializarCommand, vm.SalvarCommand, vm.PesquisarCommand, vm.ExcluirCommand, () => vm.DepositoSelecionado,
                "O nome não pode ficar em branco", d => { d.Nome = Unico("Deposito"); d.IdEmpresa = _f.Empresa.Id; },
                d => { vm.NomeFiltro = d.Nome; vm.EmpresaFiltro = _f.Empresa; }, () => vm.Depositos, d => d.Id);
        }

        [Fact]
        public void MovimentacaoDeEstoque()
        {
            // The opening stock of 12 is expected to appear as the product's only movement, stored
            // in the fixture's deposit.
            var produto = _f.NovoProduto(estoque: 12);
            var vm = new EstoqueMovimentacao_ViewModel { FiltroProduto = produto, FiltroEmpresa = _f.Empresa.Id };
            Comando.Ok(vm, vm.PesquisarCommand);
            var mov = Assert.Single(vm.Movimentacoes);
            Assert.Equal(12m, mov.Estoque);
            Assert.Equal(_f.Deposito.Id, mov.Deposito.Id);
            // A deposit that never held the product must leave the list empty, which shows the
            // deposit filter takes effect.
            vm.FiltroDeposito = NovoDeposito();
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Empty(vm.Movimentacoes);
        }

        [Fact]
        public void ContagemDeEstoque()
        {
            var produto = _f.NovoProduto(estoque: 10);
            var vm = new EstoqueContagem_ViewModel();
            // Counted 7 against a stock of 10, stamped a minute ago. The first save is refused
            // because no product is set yet.
            vm.ContagemSelecionada = new EstoqueContagem { DataHora = DateTimeOffset.Now.AddMinutes(-1), Deposito = _f.Deposito, Quantidade = 7 };
            Comando.Falha(vm, vm.SalvarCommand, "O produto não foi selecionado");
            vm.ContagemSelecionada.Produto = produto;
            Comando.Ok(vm, vm.SalvarCommand);

            // Searches only pending counts of this product from yesterday to today, the range in
            // which the count just saved falls.
            vm.FiltroDataI = DateTime.Today.AddDays(-1);
            vm.FiltroDataF = DateTime.Today;
            vm.FiltroProduto = produto;
            vm.FiltroStatus = StatusContagem.Pendente;
            Comando.Ok(vm, vm.PesquisarCommand);
            var contagem = Assert.Single(vm.Contagens);
            // EstoqueAnterior is the 10 on hand, and Diferenca is counted minus previous: 7 − 10 =
            // −3.
            Assert.Equal(10m, contagem.EstoqueAnterior);
            Assert.Equal(-3m, contagem.Diferenca);

            // ProcessarCommand works on the counts placed in Tag. Processing sets the stored stock
            // to the counted 7 and leaves the count under Processado, where the next search finds
            // it.
            vm.Tag = vm.Contagens;
            Comando.Ok(vm, vm.ProcessarCommand);
            Assert.Equal(7m, Estoque(produto, _f.Deposito));
            vm.FiltroStatus = StatusContagem.Processado;
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Single(vm.Contagens);
        }

        [Fact]
        public void TransferenciaDeEstoque()
        {
            var produto = _f.NovoProduto(estoque: 8);
            var destino = NovoDeposito();
            var vm = new EstoqueTransferencia_ViewModel();
            // Initialised and then put into edit mode before the origin and destination are set on
            // TransferenciaSelecionada.
            Comando.Ok(vm, vm.InicializarCommand);
            Comando.Ok(vm, vm.IniciarEdicaoCommand);
            vm.TransferenciaSelecionada.Origem = _f.Deposito;
            vm.TransferenciaSelecionada.Destino = destino;
            vm.TransferenciaItemAlterando = new EstoqueTransferenciaItem { Produto = produto, Quantidade = 0 };
            // The item save refuses a quantity of zero. The item is then replaced by one of 3
            // units at the product's final cost.
            Comando.Falha(vm, vm.SalvarItemCommand, "A quantidade deve ser maior que zero");
            vm.TransferenciaItemAlterando = new EstoqueTransferenciaItem { Produto = produto, Quantidade = 3, ValorUnitario = produto.CustoFinal };
            Comando.Ok(vm, vm.SalvarItemCommand);
            Comando.Ok(vm, vm.SalvarCommand);
            Assert.True(vm.TransferenciaSelecionada.Id > 0);

            // Finalising moves the units: 8 − 3 leaves 5 in the origin, and the new deposit, empty
            // before, holds 3.
            Comando.Ok(vm, vm.FinalizarCommand);
            Assert.Equal(5m, Estoque(produto, _f.Deposito));
            Assert.Equal(3m, Estoque(produto, destino));

            vm.FiltroDataInicial = DateTime.Today;
            vm.FiltroDataFinal = DateTime.Today;
            // FiltroStatus null takes transfers of any status, so the finalised one is found by
            // today's date and the product.
            vm.FiltroStatus = null;
            vm.FiltroProduto = produto;
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Equal(TransferenciaStatus.Finalizado, Assert.Single(vm.Transferencias).Status);
        }

        [Fact]
        public void Inventario()
        {
            var produto = _f.NovoProduto(estoque: 4);
            // Inventory for today, valued at cost and limited to products with a balance; the 4
            // units are expected to total 24.
            var vm = new Inventario_ViewModel { FiltroData = DateTime.Today, FiltroProduto = produto, FiltroTipoValor = InventarioTipoValor.Custo, FiltroSomenteComSaldo = true };
            Comando.Ok(vm, vm.GerarInventarioCommand);
            var linha = Assert.Single(vm.Inventarios);
            Assert.Equal(4m, linha.Quantidade);
            Assert.Equal(24m, linha.Total);
            // A date two days back, before the product got its opening stock, gives no line.
            vm.FiltroData = DateTime.Today.AddDays(-2);
            Comando.Ok(vm, vm.GerarInventarioCommand);
            Assert.Empty(vm.Inventarios);
            vm.FiltroData = DateTime.Today;
            // Split by deposit, the single line names the fixture's deposit, where the opening
            // stock was placed.
            vm.FiltroSepararDeposito = true;
            Comando.Ok(vm, vm.GerarInventarioCommand);
            Assert.Equal(_f.Deposito.Nome, Assert.Single(vm.Inventarios).Deposito.Nome);
        }

        [Fact]
        public void ItensAbaixoDoMinimo()
        {
            var produto = _f.NovoProduto(estoque: 2);
            // The product is reloaded and saved with a minimum of 5, so its stock of 2 falls below
            // that minimum.
            using (var cx = new Conexao())
            {
                produto = new ProdutoDal(cx).Carregar(produto.Id);
                produto.EstoqueMinimo = 5;
                new ProdutoDal(cx).Salvar(produto);
            }
            var vm = new ItensEstoqueAbaixoMinimo_ViewModel { NomeFiltro = produto.Nome, IsSomenteComEstoqueFiltro = true, QuantidadeMeses = 3 };
            Comando.Ok(vm, vm.PesquisarCommand);
            var item = Assert.Single(vm.ListaItens);
            // The suggested purchase is expected to be 3, the 5 minimum less the 2 on hand.
            Assert.Equal(3m, item.SugestaoCompraProxy);
        }

        [Fact]
        public void SugestaoDeCompra()
        {
            var produto = _f.NovoProduto(estoque: 25);
            // With 25 on hand and nothing sold, the default search hides the product because it
            // has no suggestion. Once IsOcultarSemSugestao is off, the product is listed with zero
            // sold.
            var vm = new SugestaoCompra_ViewModel { NomeFiltro = produto.Nome, DiasCobertura = 30 };
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Empty(vm.ListaItens);
            vm.IsOcultarSemSugestao = false;
            Comando.Ok(vm, vm.PesquisarCommand);
            var item = Assert.Single(vm.ListaItens);
            Assert.Equal(0m, item.QuantidadeVendida);

            // 20 sold 9,5 days ago, 5 left: 2 a day over 10 days, 60 for 30 days, suggests 55.
            VendaTests.Vender(_f, _f.NovoCliente(), produto, 20, dataHora: DateTimeOffset.Now.AddDays(-9.5));
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Equal(55m, Assert.Single(vm.ListaItens).SugestaoCompraProxy);
        }
            [Fact]
        public void Sac()
        {
            var cliente = _f.NovoCliente();
            var produto = _f.NovoProduto();
            var vm = new Sac_ViewModel();
            Comando.Ok(vm, vm.InicializarCommand);
            Comando.Ok(vm, vm.IniciarEdicaoCommand);
            vm.SacSelecionado.Produto = produto;
            vm.SacSelecionado.Deposito = _f.Deposito;
            vm.SacSelecionado.Quantidade = 1;
            vm.SacSelecionado.Motivo = "Lata amassada";
            Comando.Falha(vm, vm.SalvarCommand, "O cliente não foi preenchido");
            vm.SacSelecionado.Cliente = cliente;
            Comando.Ok(vm, vm.SalvarCommand);
            vm.FiltroPessoa = cliente;
            vm.FiltroDataInicial = DateTime.Today;
            vm.FiltroStatus = null;
            vm.FiltroEmpresa = null;
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Equal("Lata amassada", Assert.Single(vm.Sacs).Motivo);
        }

        /// <summary>Inventário, Exportar: the SPED inventory file is written with the product's H010 line.</summary>
        [Fact]
        public void ExportarInventarioGravaOArquivoComH010()
        {
            // The temporary file path travels in Tag. The test then looks for a line that opens
            // with the H010 record followed by the product's Id between pipes.
            var produto = _f.NovoProduto(estoque: 4);
            var arquivo = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".txt");
            var vm = new Inventario_ViewModel { FiltroData = DateTime.Today, Tag = arquivo };
            Comando.Ok(vm, vm.ExportarInventarioCommand);
            Assert.Contains(System.IO.File.ReadAllLines(arquivo), l => l.StartsWith($"|H010|{produto.Id}|"));
        }

        /// <summary>EstoqueMovimentacaoListagem_Window, Exportar Excel: the "# ID" column holds each movement's Id.</summary>
        [Fact]
        public void ExportarMovimentacoesGravaOIdDeCadaMovimentacao()
        {
            var produto = _f.NovoProduto(estoque: 3);
            var vm = new EstoqueMovimentacao_ViewModel { FiltroProduto = produto, FiltroEmpresa = _f.Empresa.Id };
            // A manual movement of 2 is added beside the opening 3, so the search returns two
            // movements.
            vm.MovimentacaoSelecionada.Produto = produto;
            vm.MovimentacaoSelecionada.Deposito = _f.Deposito;
            vm.MovimentacaoSelecionada.Estoque = 2;
            Comando.Ok(vm, vm.SalvarCommand);
            Comando.Ok(vm, vm.PesquisarCommand);
            var arquivo = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            // The rows to export go in Tag and the file path goes as the command's parameter. Rows
            // 1 and 2 of the first column are then compared, in order, with the listed Ids; row 0
            // is not read.
            vm.Tag = vm.Movimentacoes;
            Comando.Ok(vm, vm.ExportarExcelCommand, arquivo);
            using var planilha = new Lorlaren.Excel.Leitura(arquivo);
            Assert.Equal(vm.Movimentacoes.Select(m => m.Id.ToString()), new[] { 1, 2 }.Select(l => (string)planilha.Ler(l, 0)));
        }

        /// <summary>EstoqueMovimentacaoCadastro_Window: a manual entry of 5 raises stock by 5.</summary>
        [Fact]
        public void MovimentacaoManualAlteraOEstoque()
        {
            var produto = _f.NovoProduto(estoque: 2);
            // A manual entry of 5 on top of the opening 2 must leave 7 in the deposit.
            var vm = new EstoqueMovimentacao_ViewModel();
            vm.MovimentacaoSelecionada.Produto = produto;
            vm.MovimentacaoSelecionada.Deposito = _f.Deposito;
            vm.MovimentacaoSelecionada.Estoque = 5;
            Comando.Ok(vm, vm.SalvarCommand);
            Assert.Equal(7m, Estoque(produto, _f.Deposito));
        }
    }
}
