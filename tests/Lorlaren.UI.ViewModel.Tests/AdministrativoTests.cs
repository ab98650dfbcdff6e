/*
 * Exercises the administrative screen models against the database. Each test builds a view model,
 * sets its properties and runs its commands through the Comando and Cadastro helpers. It then
 * checks the result on the view model's lists and messages, or reads it back through a Dal class
 * on a fresh Conexao. The simple registers all use one Cadastro.Executar call shape, while people,
 * products, promotions, partner control and the colour catalogue have hand-written flows. Some
 * tests log in a restricted user and log the fixture company back in before they end, so the login
 * is state shared across the collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;
using static Lorlaren.UI.ViewModel.Tests.ViewModelFixture;

namespace Lorlaren.UI.ViewModel.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, which the tests that swap the
    /// logged-in user mid-test depend on.
    /// </summary>
    [Collection("ViewModel")]
    public class AdministrativoTests
    {
        /// <summary>
        /// xUnit passes the same fixture instance to each test in the collection. It supplies the
        /// company, unit, department, group, fiscal table and city, and it creates new people and
        /// products.
        /// </summary>
        readonly ViewModelFixture _f;
        public AdministrativoTests(ViewModelFixture f) { _f = f; }

        [Fact]
        public void Marcas()
        {
            var vm = new Marca_ViewModel();
            // Each simple register passes the same arguments in this order: the view model, its
            // initialize, save, search and delete commands, the selected item, the message
            // expected when the required field is blank, a fill action giving a valid item, a
            // setter that copies the filled value into the search parameter, the result list and
            // the id of an item.
            Cadastro.Executar(vm, vm.InicializarCommand, vm.SalvarCommand, vm.PesquisarCommand, vm.ExcluirCommand, () => vm.MarcaSelecionada,
                "O nome/descrição não pode ficar em branco", m => m.Nome = Unico("Marca"), m => vm.ParametroBusca = m.Nome, () => vm.Marcas, m => m.Id);
        }

        [Fact]
        public void GruposDePessoas()
        {
            var vm = new GrupoPessoa_ViewModel();
            Cadastro.Executar(vm, vm.InicializarCommand, vm.SalvarCommand, vm.PesquisarCommand, vm.ExcluirCommand, () => vm.GrupoSelecionado,
                "O nome/descrição não pode ficar em branco", g => g.Nome = Unico("Grupo"), g => vm.ParametroBusca = g.Nome, () => vm.Grupos, g => g.Id);
        }

        [Fact]
        public void Cidades()
        {
            var vm = new Cidade_ViewModel();
            // Besides the unique name, the fill action sets a state and a numeric code. Only the
            // name is copied into the search parameter.
            Cadastro.Executar(vm, vm.InicializarCommand, vm.SalvarCommand, vm.PesquisarCommand, vm.ExcluirCommand, () => vm.CidadeSelecionada,
                "O nome não pode ficar em branco", c => { c.Nome = Unico("Cidade"); c.Uf = UnidadeFederativa.MG; c.Ibge = 3106200; },
                c => vm.ParametroBusca = c.Nome, () => vm.Cidades, c => c.Id);
        }

        [Fact]
        public void Indicacoes()
        {
            var vm = new Indicacao_ViewModel();
            Cadastro.Executar(vm, vm.InicializarCommand, vm.SalvarCommand, vm.PesquisarCommand, vm.ExcluirCommand, () => vm.IndicacaoSelecionada,
                "O nome/descrição não pode ficar em branco", i => i.Nome = Unico("Indicacao"), i => vm.ParametroBusca = i.Nome, () => vm.Indicacoes, i => i.Id);
        }

        [Fact]
        public void GruposDeProdutos()
        {
            var vm = new GrupoProduto_ViewModel();
            Cadastro.Executar(vm, vm.InicializarCommand, vm.SalvarCommand, vm.PesquisarCommand, vm.ExcluirCommand, () => vm.GrupoSelecionado,
                "O nome/descrição não pode ficar em branco", g => g.Nome = Unico("Grupo"), g => vm.ParametroBusca = g.Nome, () => vm.Grupos, g => g.Id);
        }

        /// <summary>Editing a group shows its sub-groups, and the one removed in the form is deleted on save.</summary>
        [Fact]
        public void SubGruposDoGrupoDeProdutos()
        {
            // Builds the group by hand instead of using Cadastro, because sub-groups must be added
            // between initializing and saving.
            var vm = new GrupoProduto_ViewModel();
            Comando.Ok(vm, vm.InicializarCommand);
            vm.GrupoSelecionado.Nome = Unico("Grupo");
            vm.GrupoSelecionado.SubGrupos.AddRange(new[] { new SubGrupoProduto { Nome = Unico("Sub") }, new SubGrupoProduto { Nome = Unico("Sub") } });
            Comando.Ok(vm, vm.SalvarCommand);
            // Re-initializing with the saved group loads it again, so the count of two reflects
            // the sub-groups that were stored and not the ones added in memory.
            Comando.Ok(vm, vm.InicializarCommand, vm.GrupoSelecionado);
            Assert.Equal(2, vm.GrupoSelecionado.SubGrupos.Count);
            // Removing one and saving again must delete it. The check after this reads through
            // SubGrupoProdutoDal and not the view model, so it sees what was actually stored.
            vm.GrupoSelecionado.SubGrupos.RemoveAt(0);
            Comando.Ok(vm, vm.SalvarCommand);
            using (var cx = new Conexao())
                Assert.Single(new SubGrupoProdutoDal(cx).Listar(vm.GrupoSelecionado));
        }

        [Fact]
        public void Departamentos()
        {
            var vm = new Departamento_ViewModel();
            Cadastro.Executar(vm, vm.InicializarCommand, vm.SalvarCommand, vm.PesquisarCommand, vm.ExcluirCommand, () => vm.DepartamentoSelecionado,
                "O nome/descrição não pode ficar em branco", d => d.Nome = Unico("Departamento"), d => vm.ParametroBusca = d.Nome, () => vm.Departamentos, d => d.Id);
        }

        [Fact]
        public void Similaridades()
        {
            var vm = new Similaridade_ViewModel();
            Cadastro.Executar(vm, vm.InicializarCommand, vm.SalvarCommand, vm.PesquisarCommand, vm.ExcluirCommand, () => vm.SimilaridadeSelecionada,
                "O nome/descrição não pode ficar em branco", s => s.Nome = Unico("Similaridade"), s => vm.ParametroBusca = s.Nome, () => vm.Similaridades, s => s.Id);
        }

        [Fact]
        public void UnidadesDeMedida()
        {
            var vm = new UnidadeMedida_ViewModel();
            // Here the required field named in the message is Sigla. The fill action gives it a
            // fixed value and makes the name the unique part the search uses.
            Cadastro.Executar(vm, vm.InicializarCommand, vm.SalvarCommand, vm.PesquisarCommand, vm.ExcluirCommand, () => vm.UnidadeMedidaSelecionada,
                "A sigla não pode ficar em branco", u => { u.Sigla = "CX"; u.Nome = Unico("Caixa"); }, u => vm.ParametroBusca = u.Nome, () => vm.Unidades, u => u.Id);
        }

        [Fact]
        public void Veiculos()
        {
            var vm = new Veiculo_ViewModel();
            // The plate is "T" plus the first six characters of the trimmed Unico value,
            // upper-cased, which makes seven characters. Substring(0, 6) throws if that value has
            // fewer than six characters after trimming.
            Cadastro.Executar(vm, vm.InicializarCommand, vm.SalvarCommand, vm.PesquisarCommand, vm.ExcluirCommand, () => vm.VeiculoSelecionado,
                "A placa não pode ficar em branco", v => { v.Placa = "T" + Unico("").Trim().Substring(0, 6).ToUpper(); v.Uf = UnidadeFederativa.SP; v.IsAtivo = AtivoInativo.Ativo; },
                v => vm.FiltroPlaca = v.Placa, () => vm.Veiculos, v => v.Id);
        }
            [Fact]
        public void Pessoas()
        {
            // Drives a person through a save that fails and one that passes, then a filtered
            // search, a status change and a search by Id and phone.
            var vm = new Pessoa_ViewModel();
            Comando.Ok(vm, vm.InicializarCommand);
            // A digit in the name is also searched as a pessoa_id, so the unique part is kept to letters.
            vm.PessoaSelecionada.RazaoSocial = string.Concat(Unico("Pessoa").Select(c => char.IsDigit(c) ? (char)('g' + c - '0') : c));
            vm.PessoaSelecionada.NomeFantasia = vm.PessoaSelecionada.RazaoSocial;
            // With no role flag set, the save is refused before anything else is checked.
            // IsCliente is set only after this.
            Comando.Falha(vm, vm.SalvarCommand, "Selecione ao menos um \"tipo\" de pessoa");
            vm.PessoaSelecionada.IsCliente = true;
            vm.PessoaSelecionada.TipoPessoa = TipoPessoa.Fisica;
            vm.PessoaSelecionada.Cnpj = "52998224725";
            vm.PessoaSelecionada.Email = "cliente@exemplo.com.br";
            vm.PessoaSelecionada.Telefones = new List<Telefone> { new Telefone { Nome = "Celular", Numero = "11999990000" } };
            var indicacao = new Indicacao { Nome = Unico("Indicacao") };
            // The referral is saved through its Dal first, so the person refers to a stored
            // record.
            using (var cx = new Conexao()) new IndicacaoDal(cx).Salvar(indicacao);
            vm.PessoaSelecionada.Indicacao = indicacao;
            // An address already validated is saved without the public CEP lookup.
            vm.PessoaSelecionada.Enderecos = new List<PessoaEndereco> { new PessoaEndereco { Tipo = TipoEndereco.Padrao, IsValidado = true, Endereco = new Endereco { Logradouro = "Rua B", Numero = "2", Bairro = "Centro", Cep = "01001000", Cidade = _f.Cidade } } };
            Comando.Ok(vm, vm.SalvarCommand);
            var pessoa = vm.PessoaSelecionada;

            vm.NomeFiltro = pessoa.RazaoSocial;
            vm.IsClienteFiltro = true;
            vm.StatusPessoaFiltro = StatusPessoa.Ativo;
            Comando.Ok(vm, vm.PesquisarCommand);
            // Assert.Single returns the only match, so the test compares that match's Id with the
            // saved person.
            Assert.Equal(pessoa.Id, Assert.Single(vm.Pessoas).Id);

            Comando.Ok(vm, vm.InicializarCommand, pessoa);
            Assert.Equal("Rua B", Assert.Single(vm.PessoaSelecionada.Enderecos).Endereco.Logradouro);
            // After the status command, a search on Bloqueado finds the person that was saved as
            // Ativo. The test therefore expects the command to move it from Ativo to Bloqueado.
            Comando.Ok(vm, vm.AlterarStatusCommand);
            vm.StatusPessoaFiltro = StatusPessoa.Bloqueado;
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Single(vm.Pessoas);

            // Its Id typed as the name finds it outside the roles filtered, and the phone filter keeps it.
            vm.NomeFiltro = pessoa.Id.ToString();
            vm.IsClienteFiltro = false;
            vm.TelefoneFiltro = "11999990000";
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Equal(pessoa.Id, Assert.Single(vm.Pessoas).Id);
        }

        /// <summary>Controle de parceiro: opening it runs the partner's sales search; the window copies the period into the filters before it.</summary>
        [Fact]
        public void ControleDeParceiroListaAsVendasDoPeriodo()
        {
            // The sale is created before the screen opens, so the partner already has one sale
            // when the window loads.
            var parceiro = _f.NovoCliente();
            var venda = VendaTests.Vender(_f, parceiro, _f.NovoProduto(estoque: 1), 1);
            var vm = new PessoaControleParceiro_ViewModel();
            DateTime inicio = DateTime.Today.AddDays(-10);
            // The event gates every PesquisarVendaCommand. Once Set it stays set, so the later
            // search runs without waiting.
            using var aberta = new System.Threading.ManualResetEventSlim();
            vm.AntesExecutarComando += (s, e) =>
            {
                // The lambda captures the variable inicio and not its value. Changing it later
                // changes the dates each following search uses.
                if (vm.ComandoExecutado == vm.PesquisarVendaCommand) { aberta.Wait(); vm.DataInicialFiltro = inicio; vm.DataFinalFiltro = inicio; }
            };
            // The search the opening starts is held until the opening has reported. It clears Sucesso
            // when it starts, which may be after the opening set it, so the opening is checked by the partner it loaded.
            Comando.Executar(vm, vm.InicializarCommand, parceiro);
            Assert.Equal(parceiro.Id, vm.ParceiroSelecionado.Id);
            // Running a command that sets the event releases the held search. The assertion after
            // it expects that search, with both dates ten days back, to have found no sale.
            Comando.Ok(vm, new Tools.CommandHandler(() => aberta.Set()));
            Assert.Empty(vm.Vendas);
            // With both dates on today, the search is expected to find the one sale made at the
            // start.
            inicio = DateTime.Today;
            Comando.Ok(vm, vm.PesquisarVendaCommand);
            Assert.Equal(venda.Id, Assert.Single(vm.Vendas).Id);
        }

        /// <summary>Controle de parceiro: a partner with no sales and no contacts reads 'never' for both.</summary>
        [Fact]
        public void ControleDeParceiroSemVendasNemContatos()
        {
            var vm = new PessoaControleParceiro_ViewModel();
            using var aberta = new System.Threading.ManualResetEventSlim();
            // Holds the search that the opening starts. Both "never" texts are read with no sale
            // and no contact on record.
            vm.AntesExecutarComando += (s, e) => { if (vm.ComandoExecutado == vm.PesquisarVendaCommand) aberta.Wait(); };
            Comando.Executar(vm, vm.InicializarCommand, _f.NovoCliente());
            // The commission text is checked while the sales search is still held. The sale text
            // is checked only after the search is released.
            Assert.Equal("Nunca atualizado!", vm.DataUltimaComissao);
            Comando.Ok(vm, new Tools.CommandHandler(() => aberta.Set()));
            Assert.Equal("Nunca comprou!", vm.DataUltimaVenda);
        }

        /// <summary>
        /// Controle de parceiro: a user without the remove level is refused the removal of a
        /// contact, and it is reported as refused after the contact's save succeeded.
        /// </summary>
        [Fact]
        public void ControleDeParceiroRecusaARemocaoSemNivel()
        {
            // The new user has only the level to add contacts, so removal needs a level this user
            // lacks.
            var usuario = ConfiguracaoTests.NovoUsuario(_f.Empresa, "parceiro1", Lorlaren.Business.NivelAcessoBll.NivPessoaContatoAdicionar);
            var login = new Login_ViewModel { EmpresaSelecionada = _f.Empresa, UsuarioSelecionado = new Usuario { Nome = usuario.Nome }, SenhaInformada = "parceiro1" };
            Comando.Ok(login, login.LoginCommand);
            PessoaControleParceiro_ViewModel vm;
            // The view model is built while the restricted user is logged in. The finally block
            // logs the fixture company back in even if construction throws. The refusals asserted
            // later run after that login, so the test relies on the view model keeping the
            // restricted user's levels from construction.
            try { vm = new PessoaControleParceiro_ViewModel(); }
            finally { Assert.True(ViewModelFixture.Login(_f.Empresa).Sucesso); }
            using var aberta = new System.Threading.ManualResetEventSlim();
            vm.AntesExecutarComando += (s, e) => { if (vm.ComandoExecutado == vm.PesquisarVendaCommand) aberta.Wait(); };
            Comando.Executar(vm, vm.InicializarCommand, _f.NovoCliente());
            Comando.Ok(vm, new Tools.CommandHandler(() => aberta.Set()));
            vm.ContatoSelecionado = new PessoaContato { Tipo = TipoPessoaContato.Visita, Data = DateTime.Now, Observacao = "Visita" };
            // Saving the contact must succeed first, so the refusal that follows is checked
            // against a command that follows a success.
            Comando.Ok(vm, vm.SalvarContatoCommand);
            Comando.Executar(vm, vm.RemoverContatoCommand);
            Assert.False(vm.Sucesso);
            Assert.Contains("Usuário sem permissão", vm.RespostaComando);
            // The contact stays in the list after the refused removal.
            Assert.Single(vm.Contatos);
        }

        [Fact]
        public void Produtos()
        {
            var vm = new Produto_ViewModel();
            Comando.Ok(vm, vm.InicializarCommand);
            var p = vm.ProdutoSelecionado;
            // Fills every field except Ncm, so the first save fails only on the Ncm check.
            p.Nome = Unico("Tinta"); p.UnidadeMedida = _f.Unidade; p.Departamento = _f.Departamento; p.GrupoProduto = _f.Grupo; p.TabelaFiscal = _f.TabelaFiscal;
            p.MultiploVenda = 1; p.VendaValor = 25m; p.CustoFinal = 15m; p.Status = StatusProduto.Ativo;
            p.Fornecedores = new List<ProdutoFornecedor> { new ProdutoFornecedor { Fornecedor = _f.NovaPessoa(fornecedor: true), CodigoFornecedor = "F-1", UnidadeMedida = _f.Unidade, MultiploCompra = 1, ConversaoUnidade = 1 } };
            Comando.Falha(vm, vm.SalvarCommand, "O Ncm é obrigatório");
            p.Ncm = "32081010";
            Comando.Ok(vm, vm.SalvarCommand);
            var produto = vm.ProdutoSelecionado;

            vm.NomeFiltro = produto.Nome;
            vm.IsAtivoFiltro = true;
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Equal(25m, Assert.Single(vm.Produtos).VendaValor);
            // A later search with an Ncm filter that the saved value does not match must return
            // nothing.
            vm.FiltroNcm = "3209";
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Empty(vm.Produtos);
        }

        /// <summary>
        /// A user who may register products but not change or delete them, nor use the paint
        /// machine: saving a stored product, deleting it and the paint machine are refused, and
        /// each refusal is reported as such although the command before it succeeded. A new
        /// product started on the same screen model after the stored one is saved.
        /// </summary>
        [Fact]
        public void ProdutoComNivelDeCadastroApenas()
        {
            var produto = _f.NovoProduto();
            var fornecedor = _f.NovaPessoa(fornecedor: true);
            // The new user may register products but has no level for changing, deleting or the
            // paint machine.
            var usuario = ConfiguracaoTests.NovoUsuario(_f.Empresa, "produto1", Lorlaren.Business.NivelAcessoBll.NivProdutoCadastrar);
            var login = new Login_ViewModel { EmpresaSelecionada = _f.Empresa, UsuarioSelecionado = new Usuario { Nome = usuario.Nome }, SenhaInformada = "produto1" };
            Comando.Ok(login, login.LoginCommand);
            try
            {
                var vm = new Produto_ViewModel();
                Comando.Ok(vm, vm.InicializarCommand, produto);
                // Comando.Executar is used instead of Comando.Ok because this command is expected
                // to fail. Sucesso and RespostaComando are then checked by hand.
                Comando.Executar(vm, vm.SalvarCommand);
                Assert.False(vm.Sucesso);
                Assert.Contains("Usuário sem permissão", vm.RespostaComando);
                // The search fills the list again before the delete and paint-machine commands,
                // which act on the product found.
                vm.NomeFiltro = produto.Nome;
                Comando.Ok(vm, vm.PesquisarCommand);
                Comando.Executar(vm, vm.ExcluirCommand);
                Assert.False(vm.Sucesso);
                Assert.Contains("Usuário sem permissão", vm.RespostaComando);
                Comando.Ok(vm, vm.PesquisarCommand);
                Comando.Executar(vm, vm.MaquinaTintasCommand);
                Assert.False(vm.Sucesso);
                Assert.Contains("Usuário sem permissão", vm.RespostaComando);
                // Initializing with no argument starts a new product. The cadastro level covers
                // this, so the save succeeds and gives it an Id.
                Comando.Ok(vm, vm.InicializarCommand);
                var p = vm.ProdutoSelecionado;
                p.Nome = Unico("Tinta"); p.UnidadeMedida = _f.Unidade; p.Departamento = _f.Departamento; p.GrupoProduto = _f.Grupo; p.TabelaFiscal = _f.TabelaFiscal;
                p.MultiploVenda = 1; p.VendaValor = 25m; p.CustoFinal = 15m; p.Status = StatusProduto.Ativo; p.Ncm = "32081010";
                p.Fornecedores = new List<ProdutoFornecedor> { new ProdutoFornecedor { Fornecedor = fornecedor, CodigoFornecedor = "F-1", UnidadeMedida = _f.Unidade, MultiploCompra = 1, ConversaoUnidade = 1 } };
                Comando.Ok(vm, vm.SalvarCommand);
                Assert.True(vm.ProdutoSelecionado.Id > 0);
            }
            finally
            {
                // Logs the fixture company back in even when an assertion above fails, so the
                // restricted user does not stay logged in for the next test.
                Assert.True(ViewModelFixture.Login(_f.Empresa).Sucesso);
            }
        }

        /// <summary>Alteração em Massa: ProdutoAlteracaoMassa_Window lists with Produto_ViewModel and saves each product changed.</summary>
        [Fact]
        public void AlteracaoEmMassa()
        {
            var a = _f.NovoProduto(fornecedor: true);
            var b = _f.NovoProduto(fornecedor: true);
            // The name filter may also match products other than the two made here. The Where
            // clause keeps only those two.
            var vm = new Produto_ViewModel { NomeFiltro = "Produto", IsAtivoFiltro = true, GrupoProdutoFiltro = _f.Grupo };
            Comando.Ok(vm, vm.PesquisarCommand);
            // ToList takes a snapshot of the matches before the loop, so the loop does not
            // enumerate vm.Produtos while the commands run.
            foreach (var produto in vm.Produtos.Where(x => x.Id == a.Id || x.Id == b.Id).ToList())
            {
                Comando.Ok(vm, vm.InicializarCommand, produto);
                vm.ProdutoSelecionado.VendaValor = 12m;
                // Ncm is set on each product because a save without it is refused, as the Produtos
                // test shows.
                vm.ProdutoSelecionado.Ncm = "32081010";
                Comando.Ok(vm, vm.SalvarCommand);
            }
            using (var cx = new Conexao())
            {
                // Reads each product back through ProdutoDal to confirm the new price was stored,
                // not just set on the view model.
                Assert.Equal(12m, new ProdutoDal(cx).Carregar(a.Id).VendaValor);
                Assert.Equal(12m, new ProdutoDal(cx).Carregar(b.Id).VendaValor);
            }
        }

        /// <summary>Promoções: PromocaoListagem_Window drives Promocao_ViewModel.</summary>
        [Fact]
        public void Promocoes()
        {
            var produto = _f.NovoProduto();
            var vm = new Promocao_ViewModel();
            Comando.Ok(vm, vm.InicializarCommand);
            vm.PromocaoSelecionada.Nome = Unico("Promocao");
            vm.PromocaoSelecionada.Inicio = DateTime.Today;
            vm.PromocaoSelecionada.Fim = DateTime.Today.AddDays(7);
            // A promotion with a name and a seven-day period but no item is refused.
            Comando.Falha(vm, vm.SalvarCommand, "A promoção deve ter ao menos um item");
            vm.PromocaoItemSelecionado = new PromocaoItem { Produto = produto, Valor = 8m };
            // Adding the selected item to the promotion lets the next save succeed.
            Comando.Ok(vm, vm.AdicionarProdutoCommand);
            Comando.Ok(vm, vm.SalvarCommand);
            vm.NomeFiltro = vm.PromocaoSelecionada.Nome;
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Single(vm.Promocoes);
            using (var cx = new Conexao())
                Assert.Equal(8m, new PromocaoItemDal(cx).Carregar(new ProdutoDal(cx).Carregar(produto.Id)).Valor);
        }
            /// <summary>Tintas Sherwin-Williams: the colour catalogue TXT is imported and listed.</summary>
        [Fact]
        public void TintasSherwinWilliams()
        {
            var vm = new SherwinWilliams_ViewModel { MarcaTinta = MarcaTinta.SherwinWilliams };
            // An empty file in the temp folder, named with a new Guid, must be refused with the
            // no-data message.
            var vazio = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".txt");
            System.IO.File.WriteAllText(vazio, string.Empty);
            vm.Arquivos = new List<string> { vazio };
            Comando.Falha(vm, vm.ImportarTxtCommand, "O arquivo selecionado não contem dados");

            var arquivo = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".txt");
            // A header and two rows for the same colour code that differ only in colorant and
            // amounts. The file is written in code page 1252, which CodePagesEncodingProvider
            // supplies.
            System.IO.File.WriteAllLines(arquivo, new[]
            {
                "Colecao;CodCor;NomeCor;MsgAviso;Produto;Base;Embalagem;Capacidade;Corante;Oncas;Mls",
                "\"Cores 2025\";\"SW6258\";\"Tricorn Black\";\"\";\"METALATEX\";\"B4\";\"GALAO\";\"3.6\";\"B1\";\"1Y12\";\"45.5\"",
                "\"Cores 2025\";\"SW6258\";\"Tricorn Black\";\"\";\"METALATEX\";\"B4\";\"GALAO\";\"3.6\";\"L1\";\"0Y06\";\"3.25\"",
            }, System.Text.CodePagesEncodingProvider.Instance.GetEncoding(1252));
            vm.Arquivos = new List<string> { arquivo };
            Comando.Ok(vm, vm.ImportarTxtCommand);
            // The catalogue is then listed by product and colour code, and the imported colour
            // name must appear.
            vm.ProdutoFiltro = "METALATEX";
            vm.CodCorFiltro = "SW6258";
            Comando.Ok(vm, vm.ListarCatalogoCommand);
            Assert.Contains(vm.Lista, c => c.NomeCor == "Tricorn Black");
        }

        /// <summary>Produtos, filter "em promoção": a product on a valid promotion is listed with its price.</summary>
        [Fact]
        public void FiltroDePromocaoListaOProdutoEmPromocao()
        {
            var produto = _f.NovoProduto();
            var promocao = new Promocao { Nome = Unico("Promocao"), Inicio = DateTime.Today, Fim = DateTime.Today.AddDays(7) };
            using (var cx = new Conexao())
            {
                // The promotion is saved before its item, so the item refers to a stored
                // promotion.
                new PromocaoDal(cx).Salvar(promocao);
                new PromocaoItemDal(cx).Salvar(new PromocaoItem { Promocao = promocao, Produto = produto, Valor = 8m });
            }
            var vm = new Produto_ViewModel { NomeFiltro = produto.Nome, IsAtivoFiltro = true, FiltroIsPromocao = true };
            Comando.Ok(vm, vm.PesquisarCommand);
            // VendaValorProxy is expected to show the promotion's 8 for the product on the
            // promotion filter.
            Assert.Equal(8m, Assert.Single(vm.Produtos).VendaValorProxy);
        }
    }
}
