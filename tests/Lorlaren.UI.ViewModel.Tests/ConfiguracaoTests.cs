/*
 * Drives the configuration and management screens through their view models: the company and user
 * registers, login and logoff, password change, general and local settings, the action history,
 * the notification centre and the dashboard. NovoUsuario creates a user with the chosen levels and
 * a password, and AmostraTests and GerencialTests call it as well. Sessao.Current is a single
 * session shared by the whole ViewModel collection. For that reason, each test here that logs in
 * as another user logs the fixture's user back in within a finally block. ConfiguracoesGerais
 * likewise writes the original setting back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Xunit;
using static Lorlaren.UI.ViewModel.Tests.ViewModelFixture;

namespace Lorlaren.UI.ViewModel.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection don't run in parallel, which keeps the logins made here
    /// from mixing with other classes that change the session.
    /// </summary>
    [Collection("ViewModel")]
    public class ConfiguracaoTests
    {
        readonly ViewModelFixture _f;
        public ConfiguracaoTests(ViewModelFixture f) { _f = f; }

        /// <summary>A user of the test company with the given access levels, saved through Usuario_ViewModel.</summary>
        internal static Usuario NovoUsuario(Empresa empresa, string senha, params long[] niveis)
        {
            var vm = new Usuario_ViewModel();
            // Inicializar provides the blank UsuarioSelecionado filled below; that same object is
            // returned, so the caller sees the Id the save gives it.
            Comando.Ok(vm, vm.InicializarCommand);
            var u = vm.UsuarioSelecionado;
            u.Nome = Unico("usuario");
            u.Status = AtivoInativo.Ativo;
            u.Empresas.Add(empresa.Id);
            // Only levels found in NivelAcessoBll.Niveis are granted: an id with no match is
            // dropped without error, and an empty niveis, as in AlterarSenha, gives a user with no
            // levels.
            u.NiveisAcesso.AddRange(NivelAcessoBll.Niveis.Where(n => niveis.Contains(n.Id)));
            Comando.Ok(vm, vm.SalvarCommand);
            // The register screen keeps no password: it is set through Alterar Senha.
            using (var cx = new Conexao())
                new UsuarioDal(cx).AlterarSenha(u, Funcoes.Encrypt(senha));
            return u;
        }

        static Login_ViewModel Login(Empresa empresa, string usuario, string senha)
        {
            var vm = new Login_ViewModel { EmpresaSelecionada = empresa, UsuarioSelecionado = new Usuario { Nome = usuario }, SenhaInformada = senha };
            // Executar, unlike Comando.Ok, leaves the outcome to the caller, so a refused login
            // can be checked through RespostaComando.
            Comando.Executar(vm, vm.LoginCommand);
            return vm;
        }

        [Fact]
        public void Empresas()
        {
            var vm = new Empresa_ViewModel();
            // The company register has no Excluir, so null skips the delete step; the search finds
            // the new company through vm.Status = true.
            Cadastro.Executar(vm, vm.InicializarCommand, vm.SalvarCommand, vm.PesquisarCommand, null, () => vm.EmpresaSelecionada,
                "A razão social não pode ficar em branco",
                e => { e.RazaoSocial = Unico("Filial"); e.NomeFantasia = Unico("Filial"); e.Cnpj = "11444777000161"; e.EnderecoCidade = _f.Cidade; e.Status = AtivoInativo.Ativo; },
                e => vm.Status = true, () => vm.Empresas, e => e.Id);
        }

        [Fact]
        public void UsuariosLoginESair()
        {
            // This test ends with a logoff, so the finally block logs the fixture's user back in
            // even when an assertion fails earlier.
            try
            {
                var vm = new Usuario_ViewModel();
                Comando.Ok(vm, vm.InicializarCommand);
                Comando.Falha(vm, vm.SalvarCommand, "O nome/login não pode ficar em branco");

                var usuario = NovoUsuario(_f.Empresa, "abc123", 13);
                vm.NomeBusca = usuario.Nome;
                vm.StatusBusca = true;
                Comando.Ok(vm, vm.PesquisarCommand);
                // The search returns this user alone, holding only level 13.
                Assert.Equal(13, Assert.Single(Assert.Single(vm.Usuarios).NiveisAcesso).Id);

                // A wrong password gives the mismatch reply; the right one logs in and replaces
                // the current session with this user.
                Assert.Equal("A senha não confere", Login(_f.Empresa, usuario.Nome, "errada").RespostaComando);
                Assert.True(Login(_f.Empresa, usuario.Nome, "abc123").Sucesso);
                Assert.True(Sessao.Current.IsLogado);
                Assert.Equal(usuario.Id, Sessao.Current.Acesso.Usuario.Id);
                // PermiteAcesso follows the granted levels: 13 was given and 14 wasn't.
                Assert.True(Sessao.Current.PermiteAcesso(13));
                Assert.False(Sessao.Current.PermiteAcesso(14));
                // Without the create level the screen refuses the save.
                var semNivel = new Usuario_ViewModel();
                Comando.Ok(semNivel, semNivel.InicializarCommand);
                semNivel.UsuarioSelecionado.Nome = Unico("outro");
                Comando.Falha(semNivel, semNivel.SalvarCommand, "Usuário sem permissão");

                Sessao.Logoff();
                Assert.False(Sessao.Current.IsLogado);
            }
            finally
            {
                Assert.True(ViewModelFixture.Login(_f.Empresa).Sucesso);
            }
        }

        /// <summary>Saving a user again writes only the new level: the kept level and company are not granted twice.</summary>
        [Fact]
        public void AlterarUsuarioConcedeSoONovo()
        {
            var usuario = NovoUsuario(_f.Empresa, "abc123", 13);
            var vm = new Usuario_ViewModel();
            // The saved user is loaded into a fresh screen with level 13, then 14 is added and the
            // user is saved again.
            Comando.Ok(vm, vm.InicializarCommand, usuario);
            vm.UsuarioSelecionado.NiveisAcesso.AddRange(NivelAcessoBll.Niveis.Where(n => n.Id == 14));
            Comando.Ok(vm, vm.SalvarCommand);

            // The insert log for the level table, filtered by this user's Id, must hold 2 entries:
            // 13 from the creation and 14 from this save. Granting 13 again would make it 3.
            var log = new Log_ViewModel { FiltroOrigem = NivelAcessoDal.TabelaOrigem, FiltroTipoOperacao = TipoOperacaoLog.Inclusao, FiltroCodigo1 = usuario.Id, FiltroDataI = DateTime.Today, FiltroDataF = DateTime.Today };
            Comando.Ok(log, log.PesquisarCommand);
            Assert.Equal(2, log.Logs.Count);
            // The company link names the user only in its description, so FiltroCodigo1 is cleared
            // and the text is matched instead; a single entry shows the company was linked once.
            log.FiltroOrigem = UsuarioEmpresaDal.TabelaOrigem;
            log.FiltroCodigo1 = null;
            log.FiltroDescricao = $"ao usuário \"{usuario.Id}\"";
            Comando.Ok(log, log.PesquisarCommand);
            Assert.Single(log.Logs);
        }

        /// <summary>
        /// Alterar Senha: UsuarioAlterarSenha_Window writes the new password through UsuarioDal and
        /// the next login checks it.
        /// </summary>
        [Fact]
        public void AlterarSenha()
        {
            try
            {
                // No levels are passed; the login right after still succeeds with none.
                var usuario = NovoUsuario(_f.Empresa, "antiga");
                Assert.True(Login(_f.Empresa, usuario.Nome, "antiga").Sucesso);
                // After that login the session's user is this new user, so the password is written
                // for it.
                using (var cx = new Conexao())
                    new UsuarioDal(cx).AlterarSenha(Sessao.Current.Acesso.Usuario, Funcoes.Encrypt("nova123"));
                Assert.Equal("A senha não confere", Login(_f.Empresa, usuario.Nome, "antiga").RespostaComando);
                Assert.True(Login(_f.Empresa, usuario.Nome, "nova123").Sucesso);
            }
            finally
            {
                Assert.True(ViewModelFixture.Login(_f.Empresa).Sucesso);
            }
        }

        [Fact]
        public void ConfiguracoesGerais()
        {
            var vm = new Configuracao_ViewModel();
            Comando.Ok(vm, vm.InicializarCommand);
            // The old value is kept for the finally block; the test saves it plus 7 (30 becomes
            // 37) so the stored value visibly changes.
            int antes = vm.ConfiguracaoSelecionada.ConfiguracaoDevolucao.MaximoDias;
            try
            {
                vm.ConfiguracaoSelecionada.ConfiguracaoDevolucao.MaximoDias = antes + 7;
                Comando.Ok(vm, vm.SalvarCommand);
                // The save updates Configuracao.Current, and a fresh screen reads back the same
                // value, so both the in-memory and the stored setting changed.
                Assert.Equal(antes + 7, Configuracao.Current.ConfiguracaoDevolucao.MaximoDias);
                var outra = new Configuracao_ViewModel();
                Comando.Ok(outra, outra.InicializarCommand);
                Assert.Equal(antes + 7, outra.ConfiguracaoSelecionada.ConfiguracaoDevolucao.MaximoDias);
            }
            finally
            {
                vm.ConfiguracaoSelecionada.ConfiguracaoDevolucao.MaximoDias = antes;
                Comando.Ok(vm, vm.SalvarCommand);
            }
        }

        [Fact]
        public void ConfiguracaoLocal()
        {
            var vm = new ConfiguracaoLocal_ViewModel();
            Comando.Ok(vm, vm.InicializarCommand);
            vm.ConfiguracaoAtual.ConfiguracaoVisual.Zoom = 1.25m;
            // Aplicar puts the screen's settings into ConfiguracaoLocal.Current; the connection
            // part must still match ConexaoConfiguracao.Current after only the zoom changed.
            Comando.Ok(vm, vm.AplicarCommand);
            Assert.Equal(1.25m, Business.ConfiguracaoLocal.Current.ConfiguracaoVisual.Zoom);
            Assert.Equal(ConexaoConfiguracao.Current.Banco, Business.ConfiguracaoLocal.Current.ConexaoConfiguracao.Banco);
        }
    }

    /// <summary>
    /// Management screens, run in the same collection and built on users from
    /// ConfiguracaoTests.NovoUsuario.
    /// </summary>
    [Collection("ViewModel")]
    public class GerencialTests
    {
        readonly ViewModelFixture _f;
        public GerencialTests(ViewModelFixture f) { _f = f; }

        /// <summary>
        /// The history lists what the users did.
        /// </summary>
        [Fact]
        public void Historico()
        {
            var usuario = ConfiguracaoTests.NovoUsuario(_f.Empresa, "log123", 13);
            // Declared outside the try so that the brand saved under the new user can be searched
            // after the fixture's login is restored.
            Marca marca;
            try
            {
                var login = new Login_ViewModel { EmpresaSelecionada = _f.Empresa, UsuarioSelecionado = new Usuario { Nome = usuario.Nome }, SenhaInformada = "log123" };
                Comando.Ok(login, login.LoginCommand);
                var cadastro = new Marca_ViewModel();
                cadastro.MarcaSelecionada.Nome = Unico("Marca");
                // The brand is saved while the new user is logged in, so its insert log carries
                // that user.
                Comando.Ok(cadastro, cadastro.SalvarCommand);
                marca = cadastro.MarcaSelecionada;
            }
            finally
            {
                Assert.True(ViewModelFixture.Login(_f.Empresa).Sucesso);
            }

            // The new user's login is logged under the "Acesso" origin for the fixture's company.
            var vm = new Log_ViewModel { FiltroOrigem = "Acesso", FiltroDataI = DateTime.Today, FiltroDataF = DateTime.Today, FiltroEmpresa = _f.Empresa.Id, FiltroUsuario = usuario };
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Contains(vm.Logs, l => l.Descricao.StartsWith("Fez login no sistema."));
            vm.FiltroUsuario = null;
            // After the restore, the session's access Id matches a single entry, whose user is
            // SysAdmin.
            vm.FiltroCodigo1 = Sessao.Current.Acesso.Id;
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Equal("SysAdmin", Assert.Single(vm.Logs).Usuario.Nome);
            vm.FiltroOrigem = "Marca";
            vm.FiltroCodigo1 = marca.Id;
            // The brand was inserted once and never deleted, so the insert filter finds one entry
            // and the delete filter finds none.
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Equal(TipoOperacaoLog.Inclusao, Assert.Single(vm.Logs).Operacao);
            vm.FiltroTipoOperacao = TipoOperacaoLog.Exclusao;
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Empty(vm.Logs);
        }

        [Fact]
        public void CentralDeNotificacoes()
        {
            var notificacao = new Notificacao
            {
                Empresa = _f.Empresa, Usuario = Sessao.Current.Acesso.Usuario, Tipo = NotificacaoTipo.Liberacao, Permissao = NivelAcessoBll.NivNotificacaoVendaDescontoAcimaLimite,
                Origem = "Teste", Titulo = Unico("Desconto acima do limite"), Descricao = "Pedido de liberação",
            };
            // The notification is stored directly with a permission level; the approver below is
            // given exactly that level.
            using (var cx = new Conexao()) new NotificacaoDal(cx).Salvar(notificacao);
            var aprovador = ConfiguracaoTests.NovoUsuario(_f.Empresa, "lib123", NivelAcessoBll.NivNotificacaoVendaDescontoAcimaLimite);

            var vm = new Notificacao_ViewModel { FiltroTitulo = notificacao.Titulo, FiltroDataI = DateTime.Today, FiltroDataF = DateTime.Today, FiltroStatus = StatusNotificacao.Pendente };
            Comando.Ok(vm, vm.PesquisarCommand);
            vm.NotificacaoSelecionada = Assert.Single(vm.Notificacoes);

            // Approval needs the approver's name first, and then that user's correct password; a
            // wrong password is refused.
            Comando.Falha(vm, vm.LiberarCommand, "Informe o usuário da liberação");
            vm.UsuarioLiberacao = aprovador.Nome;
            vm.SenhaLiberacao = "errada";
            Comando.Falha(vm, vm.LiberarCommand, "A senha informada está incorreta");
            vm.SenhaLiberacao = "lib123";
            Comando.Ok(vm, vm.LiberarCommand);

            // Once approved, the notification no longer counts as Pendente and is found under
            // Concluida; its full history holds a Liberado entry.
            vm.FiltroStatus = StatusNotificacao.Concluida;
            Comando.Ok(vm, vm.PesquisarCommand);
            var liberada = Assert.Single(vm.Notificacoes);
            using (var cx = new Conexao())
                Assert.Contains(new NotificacaoDal(cx).Carregar(liberada.Id, CargaBusca.Completa).Historico, h => h.Tipo == NotificacaoHistoricoTipo.Liberado);
        }

        [Fact]
        public void Dashboard()
        {
            // The window covers the last seven days; only the presence of each series is checked,
            // not its values.
            var vm = new Dashboard_ViewModel { FiltroDataInicial = DateTime.Today.AddDays(-7), FiltroDataFinal = DateTime.Today };
            Comando.Ok(vm, vm.AtualizarVendaBrutoDiaMesCommand);
            Assert.NotNull(vm.VendaBrutoDiaMes);
            Assert.NotNull(vm.DevolucaoBrutoDiaMes);
            Comando.Ok(vm, vm.AtualizarVendaLiquidoHoraCommand);
            Assert.NotNull(vm.VendaLiquidoHora);
        }
    }
}
