/*
 * Exercises the sample screens end to end through their view models. Each test saves a fresh
 * product flagged as a sample. It then works with that product on the entry, transfer, occurrence
 * and stock-control screens and checks what each screen's search returns. The constructor creates
 * a user holding the listed levels and logs in as that user before every test. Dispose logs the
 * fixture's session back in afterwards. Entrada is the shared step that records a supplier
 * delivery, and the listing and transfer tests build on it.
 */
using System;
using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;
using static Lorlaren.UI.ViewModel.Tests.ViewModelFixture;

namespace Lorlaren.UI.ViewModel.Tests
{
    /// <summary>
    /// The sample screens record who did each thing (and list only entries with a known user), so
    /// these run as a user with the sample levels; the sysadmin session is restored afterwards.
    /// </summary>
    [Collection("ViewModel")]
    public class AmostraTests : IDisposable
    {
        readonly ViewModelFixture _f;
        public AmostraTests(ViewModelFixture f)
        {
            _f = f;
            // The ids are passed as they stand; NovoUsuario grants only the entries of
            // NivelAcessoBll.Niveis whose Id is in this list.
            var usuario = ConfiguracaoTests.NovoUsuario(_f.Empresa, "amo123", 2000, 2001, 2002, 2010, 2011, 2012, 2013, 2014, 2020, 2021, 2022, 2023, 2024, 2025);
            // Logging in through the login screen makes this user the current session, so
            // Sessao.Current.Acesso.Usuario in Entrada is this user.
            var login = new Login_ViewModel { EmpresaSelecionada = _f.Empresa, UsuarioSelecionado = new Usuario { Nome = usuario.Nome }, SenhaInformada = "amo123" };
            Comando.Ok(login, login.LoginCommand);
        }

        /// <summary>
        /// xUnit calls this after each test, failed or not, so the next test in the collection
        /// starts from the fixture's login again.
        /// </summary>
        public void Dispose() => Assert.True(ViewModelFixture.Login(_f.Empresa).Sucesso);

        Produto NovaAmostra()
        {
            var p = _f.NovoProduto();
            using (var cx = new Conexao())
            {
                // NovoProduto's result is reloaded so the save below writes the stored record with
                // only IsAmostra changed.
                p = new ProdutoDal(cx).Carregar(p.Id);
                p.IsAmostra = true;
                new ProdutoDal(cx).Salvar(p);
            }
            return p;
        }

        /// <summary>Entrada de Amostras: a supplier's delivery of sample pieces, one unit per piece.</summary>
        Amostra_ViewModel Entrada(Pessoa fornecedor, Produto amostra, int pecas)
        {
            var vm = new Amostra_ViewModel { FiltroEmpresa = _f.Empresa };
            // Inicializar runs first because it provides the AmostraSelecionada that the next
            // lines fill.
            Comando.Ok(vm, vm.InicializarCommand);
            vm.IsEditando = true;
            vm.AmostraSelecionada.Empresa = _f.Empresa;
            vm.AmostraSelecionada.Usuario = Lorlaren.Business.Sessao.Current.Acesso.Usuario;
            vm.AmostraSelecionada.NumeroNota = "123";
            vm.AmostraSelecionada.DataEntrada = DateTimeOffset.Now;
            // The product is staged in ItemAlterando with QuantidadeLancamento, and SalvarItem
            // adds it to the entry; EntradaDeAmostras passes 2 and later reads back 2 items.
            vm.ItemAlterando = new AmostraItem { Produto = amostra, ValorUnitario = 5m };
            vm.QuantidadeLancamento = pecas;
            Comando.Ok(vm, vm.SalvarItemCommand);
            // The save is first tried without a supplier to check that refusal, so an entry
            // holding items is still refused until Fornecedor is set.
            Comando.Falha(vm, vm.SalvarCommand, "Selecione o fornecedor da entrada");
            vm.AmostraSelecionada.Fornecedor = fornecedor;
            Comando.Ok(vm, vm.SalvarCommand);
            return vm;
        }

        [Fact]
        public void EntradaDeAmostras()
        {
            var fornecedor = _f.NovaPessoa(fornecedor: true);
            var amostra = NovaAmostra();
            var vm = Entrada(fornecedor, amostra, 2);
            // The search is narrowed to this supplier and to a window from today to tomorrow;
            // FiltroStatus is set to null so the status doesn't narrow it.
            vm.FiltroFornecedor = fornecedor;
            vm.FiltroDataI = DateTime.Today;
            vm.FiltroDataF = DateTime.Today.AddDays(1);
            vm.FiltroStatus = null;
            Comando.Ok(vm, vm.PesquisarCommand);
            var entrada = Assert.Single(vm.Amostras);
            // Two pieces were entered, so the listing's piece total for the entry is 2.
            Assert.Equal(2, entrada.TotalPecasProxy);
            // Carregar takes the listed row and loads the full entry with its items.
            Comando.Ok(vm, vm.CarregarCommand, entrada);
            Assert.Equal(2, vm.AmostraSelecionada.Itens.Count);
        }

        [Fact]
        public void TransferenciaDeAmostras()
        {
            var amostra = NovaAmostra();
            Entrada(_f.NovaPessoa(fornecedor: true), amostra, 1);
            var destino = new Empresa { RazaoSocial = Unico("Filial"), NomeFantasia = Unico("Filial"), Cnpj = "11444777000161", EnderecoCidade = _f.Cidade, Status = AtivoInativo.Ativo };
            using (var cx = new Conexao()) new EmpresaDal(cx).Salvar(destino);

            var vm = new AmostraTransferencia_ViewModel { FiltroEmpresa = _f.Empresa, FiltroProduto = amostra };
            Comando.Ok(vm, vm.PesquisarCommand);
            // Entrada recorded one piece, so the search for this product in the source company
            // finds exactly one unit, which is then marked for transfer.
            var unidade = Assert.Single(vm.Unidades);
            unidade.IsDestacadoProxy = true;
            // With a unit marked but no destination chosen, the transfer is refused.
            Comando.Falha(vm, vm.TransferirCommand, "Selecione a empresa de destino");
            vm.EmpresaDestino = destino;
            Comando.Ok(vm, vm.TransferirCommand);
            // Searching the destination company afterwards finds that single unit, now under the
            // destination's Id.
            vm.FiltroEmpresa = destino;
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Equal(destino.Id, Assert.Single(vm.Unidades).Empresa.Id);
        }

        [Fact]
        public void OcorrenciasDeAmostras()
        {
            var amostra = NovaAmostra();
            var vm = new OcorrenciaAmostra_ViewModel();
            Comando.Ok(vm, vm.InicializarCommand);
            vm.OcorrenciaSelecionada.Amostra = amostra;
            vm.OcorrenciaSelecionada.Empresa = _f.Empresa;
            vm.OcorrenciaSelecionada.Tipo = OcorrenciaAmostraTipo.Falta;
            // Sample, company and type are not enough: the save is refused until Quantidade is
            // set.
            Comando.Falha(vm, vm.SalvarCommand, "Informe a quantidade da ocorrência");
            vm.OcorrenciaSelecionada.Quantidade = 1;
            Comando.Ok(vm, vm.SalvarCommand);
            vm.FiltroEmpresa = _f.Empresa;
            vm.FiltroAmostra = amostra;
            vm.FiltroStatus = null;
            Comando.Ok(vm, vm.PesquisarCommand);
            // The sample is new, so the only occurrence found is the one just saved, with quantity
            // 1.
            Assert.Equal(1m, Assert.Single(vm.Ocorrencias).Quantidade);
        }

        [Fact]
        public void ControleDeAmostras()
        {
            var amostra = NovaAmostra();
            // The search reports only failures (ControleAmostras_Window shows any reply).
            var vm = new ControleAmostras_ViewModel { FiltroProdutoNome = amostra.Nome + "%" };
            Comando.Executar(vm, vm.PesquisarCommand);
            // An empty reply means the search succeeded; the reply is also the assert message, so
            // a failure shows what the screen said.
            Assert.True(string.IsNullOrEmpty(vm.RespostaComando), vm.RespostaComando);
            Assert.Equal(amostra.Id, Assert.Single(vm.Amostras).Id);
            // With FiltroSomenteAmostraEmFalta on, the same sample drops out of the result.
            vm.FiltroSomenteAmostraEmFalta = true;
            Comando.Executar(vm, vm.PesquisarCommand);
            Assert.Empty(vm.Amostras);
        }
    }
}
