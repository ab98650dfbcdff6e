/*
 * Drives the sale-related screen models (sales, returns, CRM types and entries, building sites,
 * occurrences, bonuses and delivery manifests) through their commands against the fixture's
 * database, and checks the results by reading back through the DAL classes. The static helper
 * Vender builds, saves and bills one sale, and Devolver, DevolucaoNovaComSoONivelDeCadastrar and
 * Romaneios build on the sale it returns. Estoque reads a product's stock in the fixture depot for
 * the before-and-after counts. Names come from Unico and clients are created fresh, so each search
 * finds only what its own test stored. Tests that log in as a restricted user log the fixture back
 * in within finally, because the session carries over to later tests.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;
using static Lorlaren.UI.ViewModel.Tests.ViewModelFixture;

namespace Lorlaren.UI.ViewModel.Tests
{
    /// <summary>
    /// Shares the fixture and its logged-in session with the other classes of the "ViewModel"
    /// collection, and xUnit does not run tests of one collection in parallel.
    /// </summary>
    [Collection("ViewModel")]
    public class VendaTests
    {
        /// <summary>
        /// Gives the company, depot, consumer client and city, and makes new clients, people and
        /// products.
        /// </summary>
        readonly ViewModelFixture _f;
        public VendaTests(ViewModelFixture f) { _f = f; }

        /// <summary>
        /// A product never stocked in the fixture depot gives no record, and ?. with ?? turn that
        /// into 0 instead of throwing.
        /// </summary>
        decimal Estoque(Produto produto)
        {
            using (var cx = new Conexao())
                return new EstoqueDal(cx).Carregar(produto, _f.Deposito, null)?.Quantidade ?? 0;
        }

        /// <summary>
        /// Vender: a new sale for a client, one item as the sale window adds it, the installments,
        /// the save (stock reserved) and the billing (receivable created, goods taken at the
        /// counter).
        /// </summary>
        internal static Venda Vender(ViewModelFixture f, Pessoa cliente, Produto produto, decimal quantidade, bool retirada = true, DateTimeOffset? dataHora = null)
        {
            // Each call uses a fresh screen model, so nothing is left over from an earlier sale.
            var vm = new Venda_ViewModel();
            Comando.Ok(vm, vm.NovaVendaCommand);
            // A null dataHora keeps the date and time the new sale started with.
            vm.VendaSelecionada.DataHora = dataHora ?? vm.VendaSelecionada.DataHora;
            // A new sale starts on the fixture's consumer client, which is checked before the real
            // client replaces it.
            Assert.Equal(f.Consumidor.Id, vm.VendaSelecionada.Cliente.Id);
            vm.VendaSelecionada.Tipo = TipoVenda.Venda;
            // A sale not set for an invoice: no NFC-e is issued at the counter.
            vm.VendaSelecionada.IsFiscal = false;
            vm.VendaSelecionada.Cliente = cliente;
            // First() throws on a client without addresses, so the client passed in must have at
            // least one.
            vm.VendaSelecionada.ClienteEndereco = cliente.Enderecos.First();

            PromocaoItem promocao;
            using (var cx = new Conexao())
            {
                // The product is loaded again by id, and its unit of measure in full, so the item
                // carries the stored data rather than the instance passed in.
                var p = new ProdutoDal(cx).Carregar(produto.Id);
                // The promotion found for the product goes into the item's price calculation;
                // FreteSobreItemSemValor passes null there instead.
                promocao = new PromocaoItemDal(cx).Carregar(p);
                vm.ItemLancando = new VendaItem { Venda = vm.VendaSelecionada, Produto = p, UnidadeMedida = new UnidadeMedidaDal(cx).Carregar(p.UnidadeMedida.Id), Deposito = f.Deposito };
            }
            // Prices the item before the quantity and pickup flag are set, in the same order as
            // the sale window.
            VendaItemBll.CalcularSemCarregar(vm.ItemLancando, promocao);
            vm.ItemLancando.Quantidade = quantidade;
            vm.ItemLancando.IsRetirada = retirada;
            Comando.Ok(vm, vm.SalvarItemCommand);

            // Adding the item also worked out the installments; the seller is still missing.
            Assert.Equal(vm.VendaSelecionada.Total, vm.VendaSelecionada.TotalFaturas);
            // The save is refused until a seller is set, and the client itself is then given as
            // the commissioned person.
            Comando.Falha(vm, vm.SalvarVendaCommand, "Informe ao menos um vendedor");
            vm.SalvarComissionado(cliente);
            Comando.Ok(vm, vm.SalvarVendaCommand);
            long id = vm.VendaSelecionada.Id;
            // A positive id shows the sale was stored.
            Assert.True(id > 0);

            // The sale is reloaded before billing so that Faturar works on the stored sale. It is
            // reloaded again afterwards so the status is read as stored.
            Comando.Ok(vm, vm.CarregarVendaCommand, id);
            Comando.Ok(vm, vm.FaturarCommand);
            Comando.Ok(vm, vm.CarregarVendaCommand, id);
            Assert.Equal(StatusVenda.Faturado, vm.VendaSelecionada.Status);
            // Callers get the reloaded sale, so its Id, Total and Itens are the stored ones.
            return vm.VendaSelecionada;
        }

        [Fact]
        public void VenderEPesquisarVendas()
        {
            var cliente = _f.NovoCliente();
            var produto = _f.NovoProduto(estoque: 10);
            var venda = Vender(_f, cliente, produto, 2);
            // With 2 units the total is 20, so each unit costs 10. The stock then drops from 10 to
            // 8, because the sale was billed with pickup at the counter.
            Assert.Equal(20m, venda.Total);
            Assert.Equal(8m, Estoque(produto));
            // The receivables for the new client add up to the sale total, so billing created them
            // in full.
            using (var cx = new Conexao())
                Assert.Equal(20m, new FaturaDal(cx).Listar(FaturaTipo.ContasReceber, pessoa: cliente).Sum(f => f.Valor));

            // A new client with a date range of today leaves exactly this sale to be found.
            var pesquisa = new Venda_ViewModel { ClienteFiltro = cliente, DataInicialFiltro = DateTime.Today, DataFinalFiltro = DateTime.Today };
            Comando.Ok(pesquisa, pesquisa.PesquisarCommand);
            var listada = Assert.Single(pesquisa.ListaVendas);
            Assert.Equal(venda.Id, listada.Id);
            Assert.Equal(cliente.NomeFantasia, listada.Cliente.NomeFantasia);
            // The listed sale carries its client's fantasy name and the same total of 20.
            Assert.Equal(20m, listada.Total);
        }

        /// <summary>
        /// The freight typed on a sale whose only item is fully discounted goes to that item, as
        /// the sale window spreads it after the discounts change.
        /// </summary>
        [Fact]
        public async Task FreteSobreItemSemValor()
        {
            var vm = new Venda_ViewModel();
            Comando.Ok(vm, vm.NovaVendaCommand);
            vm.VendaSelecionada.Tipo = TipoVenda.Venda;
            using (var cx = new Conexao())
            {
                // A product with one unit in stock, loaded again with its unit of measure, as in
                // Vender.
                var p = new ProdutoDal(cx).Carregar(_f.NovoProduto(estoque: 1).Id);
                vm.ItemLancando = new VendaItem { Venda = vm.VendaSelecionada, Produto = p, UnidadeMedida = new UnidadeMedidaDal(cx).Carregar(p.UnidadeMedida.Id), Deposito = _f.Deposito };
            }
            // No promotion is passed, so the item is priced from the product alone.
            VendaItemBll.CalcularSemCarregar(vm.ItemLancando, null);
            vm.ItemLancando.Quantidade = 1;
            Comando.Ok(vm, vm.SalvarItemCommand);
            var item = Assert.Single(vm.VendaSelecionada.Itens);
            // The discount equals price times quantity, so whatever the price, the item's net
            // value becomes 0.
            item.Desconto = item.ValorUnitario * item.Quantidade;
            // Freight of 5 and surcharge of 0 are spread over the items, and the only item takes
            // all 5 even though its value is 0.
            await vm.RatearFreteAcrescimo(5m, 0m);
            Assert.Equal(5m, item.Frete);
        }

        [Fact]
        public void Devolver()
        {
            var cliente = _f.NovoCliente();
            var produto = _f.NovoProduto(estoque: 10);
            Vender(_f, cliente, produto, 3);
            // Selling 3 from 10 leaves 7.
            Assert.Equal(7m, Estoque(produto));

            var vm = new Devolucao_ViewModel();
            Comando.Ok(vm, vm.NovaDevolucaoCommand);
            // Run with Executar rather than Ok, because the refusal is read from RespostaComando
            // while no client is chosen yet.
            Comando.Executar(vm, vm.PesquisarVendasCommand);
            Assert.Equal("Selecione o cliente antes de carregar os itens passíveis de devolução", vm.RespostaComando);
            vm.DevolucaoSelecionada.Cliente = cliente;
            vm.DataInicialFiltro = DateTime.Today;
            vm.DataFinalFiltro = DateTime.Today;
            Comando.Ok(vm, vm.PesquisarVendasCommand);
            // The client's only sale has one item, and it is chosen for return.
            vm.VendaItemSelecionado = Assert.Single(vm.VendaItens);
            Comando.Ok(vm, vm.IncluirItensCommand);
            var item = Assert.Single(vm.DevolucaoSelecionada.Itens);
            // The included item takes the whole 3 units sold, as a plain return.
            Assert.Equal(3m, item.Quantidade);
            Assert.Equal(TipoDevolucaoItem.Devolucao, item.Tipo);
            Comando.Ok(vm, vm.SalvarCommand);
            // Altered and saved again, the pending return posts its item's cost entry once.
            Comando.Ok(vm, vm.AlteraDevolucaoCommand);
            // The second save, after altering, must not add a second cost entry. Assert.Single
            // over descriptions starting with "Devoluçao" shows exactly one exists.
            Comando.Ok(vm, vm.SalvarCommand);
            using (var cx = new Conexao())
                Assert.Single(new ProdutoCustoMedioDal(cx).Listar(produto), c => c.Descricao.StartsWith("Devoluçao"));
            Comando.Ok(vm, vm.FinalizarDevolucaoCommand);
            // Finalizing puts the 3 units back: 7 + 3 = 10.
            Assert.Equal(10m, Estoque(produto));

            vm.ClienteFiltro = cliente;
            // The status filter is cleared so that the finalized return is found.
            vm.StatusDevolucaoFiltro = null;
            vm.DataInicialFiltro = DateTime.Today;
            vm.DataFinalFiltro = DateTime.Today;
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Equal(StatusDevolucao.Finalizado, Assert.Single(vm.ListaDevolucoes).Status);
        }

        /// <summary>A user who may register returns, but not alter them, saves a new return.</summary>
        [Fact]
        public void DevolucaoNovaComSoONivelDeCadastrar()
        {
            var cliente = _f.NovoCliente();
            Vender(_f, cliente, _f.NovoProduto(estoque: 10), 3);
            // This user has only the level to register returns, and logs in with the password it
            // was created with.
            var usuario = ConfiguracaoTests.NovoUsuario(_f.Empresa, "dev789", NivelAcessoBll.NivDevolucaoCadastrar);
            var login = new Login_ViewModel { EmpresaSelecionada = _f.Empresa, UsuarioSelecionado = new Usuario { Nome = usuario.Nome }, SenhaInformada = "dev789" };
            Comando.Ok(login, login.LoginCommand);
            try
            {
                var vm = new Devolucao_ViewModel();
                Comando.Ok(vm, vm.NovaDevolucaoCommand);
                vm.DevolucaoSelecionada.Cliente = cliente;
                vm.DataInicialFiltro = vm.DataFinalFiltro = DateTime.Today;
                Comando.Ok(vm, vm.PesquisarVendasCommand);
                vm.VendaItemSelecionado = Assert.Single(vm.VendaItens);
                Comando.Ok(vm, vm.IncluirItensCommand);
                Comando.Ok(vm, vm.SalvarCommand);
                // The message from RespostaComando is shown if the id stays 0.
                Assert.True(vm.DevolucaoSelecionada.Id > 0, vm.RespostaComando);
            }
            finally
            {
                // Logs the fixture user back in even when an assertion failed, and checks that
                // this worked, so later tests keep their permissions.
                Assert.True(ViewModelFixture.Login(_f.Empresa).Sucesso);
            }
        }
            [Fact]
        public void TiposDeCrm()
        {
            var vm = new CrmTipo_ViewModel();
            // A shared create, search and delete run for CRM types. It takes the commands, the
            // selected item, the blank-name message, how to fill an item, how to filter for it,
            // the result list and the id to compare.
            Cadastro.Executar(vm, vm.InicializarCommand, vm.SalvarCommand, vm.PesquisarCommand, vm.ExcluirCommand, () => vm.TipoSelecionado,
                "O nome não pode ficar em branco", t => { t.Nome = Unico("Visita"); t.IsAtivo = true; },
                t => { vm.FiltroNome = t.Nome; vm.FiltroIsAtivo = null; }, () => vm.Tipos, t => t.Id);
        }

        [Fact]
        public void Crm()
        {
            var tipo = new CrmTipo { Nome = Unico("Ligacao"), IsAtivo = true };
            // The type is stored directly through the DAL, so it has an id before the entry uses
            // it.
            using (var cx = new Conexao()) new CrmTipoDal(cx).Salvar(tipo);
            var cliente = _f.NovoCliente();
            var vm = new Crm_ViewModel();
            // As CrmListagem_Window opens a new entry.
            vm.AtendimentoAlterando = new Lorlaren.Core.Model.Crm { IdEmpresa = _f.Empresa.Id };
            vm.AtendimentoAlterando.Tipo = tipo;
            vm.AtendimentoAlterando.Cliente = cliente;
            var obra = new Obra { Nome = Unico("Obra"), Pessoa = cliente, IdEmpresa = _f.Empresa.Id, IsEnderecoValidado = true,
                Endereco = new Endereco { Logradouro = "Rua C", Numero = "3", Bairro = "Centro", Cep = "01001000", Cidade = _f.Cidade } };
            // The site is stored first, with a validated address, so the entry refers to a stored
            // record.
            using (var cx = new Conexao()) new ObraDal(cx).Salvar(obra);
            vm.AtendimentoAlterando.Obra = obra;
            vm.AtendimentoAlterando.Data = DateTime.Today;
            vm.AtendimentoAlterando.Previsao = DateTime.Today.AddDays(2);
            // Every other field is set, so the missing description is the only cause of the
            // refusal.
            Comando.Falha(vm, vm.SalvarCommand, "A descrição é obrigatória");
            vm.AtendimentoAlterando.Descricao = "Retornar orçamento";
            Comando.Ok(vm, vm.SalvarCommand);

            vm.FiltroCliente = cliente;
            vm.FiltroDataInicial = DateTime.Today.AddDays(-1);
            vm.FiltroDataFinal = DateTime.Today.AddDays(1);
            // The company filter is cleared; the client and a three-day window around today narrow
            // the search to this entry.
            vm.FiltroEmpresa = null;
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Equal("Retornar orçamento", Assert.Single(vm.Atendimentos).Descricao);
            // An observation text that matches nothing empties the same search.
            vm.FiltroObservacao = "nada disso";
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Empty(vm.Atendimentos);
        }

        [Fact]
        public void Obras()
        {
            var cliente = _f.NovoCliente();
            var vm = new Obra_ViewModel();
            Comando.Ok(vm, vm.InicializarCommand);
            var o = vm.ObraSelecionada;
            o.Pessoa = cliente; o.IdEmpresa = _f.Empresa.Id; o.IsEnderecoValidado = true;
            o.Endereco = new Endereco { Logradouro = "Rua da Obra", Numero = "10", Bairro = "Centro", Cep = "01001000", Cidade = _f.Cidade };
            // Client, company and validated address are already set, so only the missing name
            // stops the save.
            Comando.Falha(vm, vm.SalvarCommand, "O nome é obrigatório");
            o.Nome = Unico("Obra");
            Comando.Ok(vm, vm.SalvarCommand);
            // The company, name and client filters together match only the site just saved.
            vm.FiltroEmpresa = _f.Empresa.Id;
            vm.FiltroNome = o.Nome;
            vm.FiltroPessoa = cliente;
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Equal("Rua da Obra", Assert.Single(vm.Obras).Endereco.Logradouro);
        }

        /// <summary>
        /// A user who may change sites but not register them opens a stored site and then starts a
        /// new one on the same screen model: saving the new one is refused.
        /// </summary>
        [Fact]
        public void ObraNovaDepoisDeUmaAbertaPedeNivelDeCadastro()
        {
            var vm = new Obra_ViewModel();
            Comando.Ok(vm, vm.InicializarCommand);
            var o = vm.ObraSelecionada;
            o.Nome = Unico("Obra"); o.Pessoa = _f.NovoCliente(); o.IsEnderecoValidado = true;
            o.Endereco = new Endereco { Logradouro = "Rua da Obra", Numero = "10", Bairro = "Centro", Cep = "01001000", Cidade = _f.Cidade };
            // The site is saved under the fixture user before switching to the restricted one.
            Comando.Ok(vm, vm.SalvarCommand);
            var usuario = ConfiguracaoTests.NovoUsuario(_f.Empresa, "obra1", NivelAcessoBll.NivObraAlterar);
            var login = new Login_ViewModel { EmpresaSelecionada = _f.Empresa, UsuarioSelecionado = new Usuario { Nome = usuario.Nome }, SenhaInformada = "obra1" };
            Comando.Ok(login, login.LoginCommand);
            try
            {
                var edicao = new Obra_ViewModel();
                // The stored site is opened first. Calling Inicializar again without an argument
                // then starts a new site on the same model, whose save needs the register level
                // this user lacks.
                Comando.Ok(edicao, edicao.InicializarCommand, o);
                Comando.Ok(edicao, edicao.InicializarCommand);
                Comando.Falha(edicao, edicao.SalvarCommand, "Usuário sem permissão");
            }
            finally
            {
                Assert.True(ViewModelFixture.Login(_f.Empresa).Sucesso);
            }
        }

        [Fact]
        public void Ocorrencias()
        {
            var cliente = _f.NovoCliente();
            var produto = _f.NovoProduto();
            var vm = new Ocorrencia_ViewModel();
            Comando.Ok(vm, vm.InicializarCommand);
            vm.OcorrenciaSelecionada.Pessoa = cliente;
            vm.OcorrenciaSelecionada.Tipo = OcorrenciaTipo.Falta;
            vm.OcorrenciaSelecionada.Quantidade = 1;
            // Client, type and quantity are set, so the save fails only for the missing product.
            Comando.Falha(vm, vm.SalvarCommand, "O produto não foi selecionado");
            vm.OcorrenciaSelecionada.Produto = produto;
            Comando.Ok(vm, vm.SalvarCommand);
            vm.FiltroPessoa = cliente;
            vm.FiltroStatus = null;
            vm.FiltroEmpresa = null;
            // As the Pedido de Compra opens the list: only what is still to be bought.
            vm.FiltroCompraPendente = true;
            Comando.Ok(vm, vm.PesquisarCommand);
            var ocorrencia = Assert.Single(vm.Ocorrencias);
            // One tuple comparison checks status, client and product together; a new occurrence is
            // open.
            Assert.Equal((OcorrenciaStatus.Aberto, cliente.RazaoSocial, produto.Nome), (ocorrencia.Status, ocorrencia.Pessoa.RazaoSocial, ocorrencia.Produto.Nome));
            vm.OcorrenciaSelecionada = ocorrencia;
            // After deletion, the same filters find nothing.
            Comando.Ok(vm, vm.ExcluirCommand);
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Empty(vm.Ocorrencias);
        }

        [Fact]
        public void Bonificacao()
        {
            var cliente = _f.NovoCliente();
            var produto = _f.NovoProduto(estoque: 5);
            var vm = new Bonificacao_ViewModel();
            Comando.Ok(vm, vm.InicializarCommand);
            Comando.Ok(vm, vm.IniciarEdicaoCommand);
            vm.BonificacaoItemAlterando = new BonificacaoItem { Produto = produto, Deposito = _f.Deposito, Quantidade = 2, ValorUnitario = produto.VendaValor };
            Comando.Ok(vm, vm.SalvarItemCommand);
            // The item is already in, so only the missing client stops the save.
            Comando.Falha(vm, vm.SalvarCommand, "O cliente não foi selecionado");
            vm.BonificacaoSelecionada.Cliente = cliente;
            Comando.Ok(vm, vm.SalvarCommand);
            Assert.True(vm.BonificacaoSelecionada.Id > 0);

            vm.FiltroCliente = cliente;
            vm.FiltroStatus = null;
            vm.FiltroEmpresa = null;
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Single(vm.Bonificacoes);
        }
            /// <summary>Romaneios: the undelivered items of a billed sale go on a delivery manifest.</summary>
        [Fact]
        public void Romaneios()
        {
            var cliente = _f.NovoCliente();
            var produto = _f.NovoProduto(estoque: 10);
            // With retirada false, the 4 units stay to be delivered instead of being taken at the
            // counter.
            var venda = Vender(_f, cliente, produto, 4, retirada: false);
            var vm = new RomaneioEntrega_ViewModel();
            Comando.Ok(vm, vm.InicializarCommand);
            // Edit mode is switched on directly, not through a command.
            vm.IsEditando = true;
            vm.RomaneioSelecionado.Previsao = DateTime.Today.AddDays(1);
            // A manifest with no items is refused.
            Comando.Falha(vm, vm.SalvarCommand, "O romaneio deve ter ao menos um item");
            using (var cx = new Conexao())
                vm.Tag = new VendaItemDal(cx).Listar(venda: venda, carga: CargaBusca.Completa);
            Comando.Ok(vm, vm.AdicionarItensCommand);
            // All 4 undelivered units go on the manifest as one item.
            Assert.Equal(4m, Assert.Single(vm.RomaneioSelecionado.Itens).Quantidade);
            vm.RomaneioSelecionado.Motorista = _f.NovaPessoa();
            // The plate is "T" plus the first 6 characters of a unique string, upper-cased, so
            // Unico must give at least 6 characters after trimming.
            vm.RomaneioSelecionado.Veiculo = new Veiculo { Placa = "T" + Unico("").Trim().Substring(0, 6).ToUpper(), Uf = UnidadeFederativa.SP, IsAtivo = AtivoInativo.Ativo };
            // The vehicle is stored before the manifest refers to it.
            using (var cx = new Conexao()) new VeiculoDal(cx).Salvar(vm.RomaneioSelecionado.Veiculo);
            Comando.Ok(vm, vm.SalvarCommand);

            // A separate model searches, so the result does not come from the editing model's
            // state.
            var pesquisa = new RomaneioEntrega_ViewModel { FiltroPessoa = cliente, FiltroEmpresa = _f.Empresa.Id, FiltroStatus = null };
            Comando.Ok(pesquisa, pesquisa.PesquisarCommand);
            Assert.Equal(vm.RomaneioSelecionado.Id, Assert.Single(pesquisa.Romaneios).Id);

            // Taken at the counter meanwhile, the item can't close the load; the refusal names the client.
            using (var cx = new Conexao())
            {
                var item = new VendaItemDal(cx).Carregar(venda.Itens[0].Id);
                item.IsRetirada = true;
                // The pickup is posted inside its own transaction and committed before closing the
                // manifest is tried.
                cx.StartTransaction();
                VendaItemBll.Retirar(item, cx);
                cx.Commit();
            }
            // The expected message names the client id formatted with N0, which uses digit
            // grouping and no decimals according to the current culture.
            Comando.Falha(vm, vm.FecharRomaneioCommand, $"#Cliente: {cliente.Id:N0} ");
        }
    }
}
