/*
 * Checks login, permission lookups and the daily automatic backup against the shared database.
 * Sessao.Current is global state shared by every test in the Database collection. For that reason
 * each test that logs in another user restores the fixture's login with Sessao.Login(_db.Acesso)
 * in a finally block. The backup test likewise changes the local connection configuration and
 * writes the earlier paths back afterwards. Permission checks rest on the NivelAcessoBll.Niveis
 * catalog, and one test checks that catalog by reflection.
 */
using System;
using System.IO;
using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Business.Tests
{
    /// <summary>Login, session permissions and the backup taken after login.</summary>
    [Collection("Database")]
    public sealed class SessaoTests
    {
        readonly DatabaseFixture _db;
        public SessaoTests(DatabaseFixture db) { _db = db; }

        [Fact]
        public void Login_UsuarioComNiveisDoCatalogo_PermiteSoOsSeusNiveisNaSuaEmpresa()
        {
            // The user window keeps only levels found in NivelAcessoBll.Niveis (Usuario_ViewModel).
            var usuario = new Usuario { Nome = DatabaseFixture.Unico("Vendedor") };
            UsuarioBll.Validar(usuario);
            using (var cx = new Conexao())
            {
                // The user, its company link, its module and one level are saved in one
                // transaction, so the login below finds them all.
                cx.StartTransaction();
                new UsuarioDal(cx).Salvar(usuario);
                new UsuarioEmpresaDal(cx).Salvar(usuario, _db.Empresa.Id);
                new UsuarioModuloDal(cx).Salvar(usuario, Modulo.ComercialVenda);
                new NivelAcessoDal(cx).Salvar(usuario, NivelAcessoBll.Niveis.Find(n => n.Id == NivelAcessoBll.NivVendaVender));
                cx.Commit();
            }

            try
            {
                Acesso acesso;
                using (var cx = new Conexao())
                {
                    // The user is loaded by its upper-cased name, and the access record is saved
                    // before Sessao.Login receives it.
                    acesso = new Acesso { Usuario = new UsuarioDal(cx).Carregar(usuario.Nome.ToUpper()), Empresa = _db.Empresa, Versao = Configuracao.Current.VersaoApp };
                    new AcessoDal(cx).Salvar(acesso);
                }
                Sessao.Login(acesso);

                Assert.True(Sessao.Current.IsLogado);
                Assert.True(Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVendaVender));
                Assert.False(Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVendaAlterar));
                // PermiteAcessos passes with only one of the two levels granted, since
                // NivVendaAlterar is missing and NivVendaVender is present.
                Assert.True(Sessao.Current.PermiteAcessos(new[] { NivelAcessoBll.NivVendaAlterar, NivelAcessoBll.NivVendaVender }));
                Assert.True(Sessao.Current.PermiteModulo(Modulo.ComercialVenda));
                Assert.False(Sessao.Current.PermiteModulo(Modulo.Financeiro));

                // The same user in a company not among his own has no level at all.
                acesso.Empresa = new Empresa { Id = _db.Empresa.Id + 1000 };
                Assert.False(Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVendaVender));

                Sessao.Logoff();
                Assert.False(Sessao.Current.IsLogado);
                // After Logoff no level is granted, not even one the user holds.
                Assert.False(Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVendaVender));
            }
            finally
            {
                // Restores the fixture's session for the other tests, even when an assertion above
                // failed.
                Sessao.Login(_db.Acesso);
            }
        }

        [Fact]
        public void Login_SysAdmin_UsuarioZeroPermiteTudo()
        {
            // Login_ViewModel builds this user for "sysadmin"; Id 0 passes every check.
            try
            {
                // A user with Id 0 is saved only inside the access record, with no UsuarioDal row
                // or level created for it.
                var acesso = new Acesso { Usuario = new Usuario { Id = 0, Nome = "SysAdmin" }, Empresa = _db.Empresa, Versao = Configuracao.Current.VersaoApp };
                using (var cx = new Conexao())
                    new AcessoDal(cx).Salvar(acesso);
                Sessao.Login(acesso);

                Assert.True(Sessao.Current.IsLogado);
                Assert.True(Sessao.Current.PermiteAcesso(NivelAcessoBll.NivContasReceberDescontar));
                // Ids 1 and 2 are not taken from the catalog, and the check passes for them all
                // the same.
                Assert.True(Sessao.Current.PermiteAcessos(new[] { 1, 2 }));
                Assert.True(Sessao.Current.PermiteModulo(Modulo.Financeiro));
            }
            finally
            {
                Sessao.Login(_db.Acesso);
            }
        }

        [Fact]
        public void UsuarioBll_Validar_NomeEmBrancoRecusado()
        {
            var usuario = new Usuario { Nome = "  " };
            // The throwing form and the ref form of Validar must report the same text.
            var ex = Assert.Throws<ArgumentException>(() => usuario.Validar());
            Assert.Equal("O nome/login não pode ficar em branco", ex.Message);

            string resposta = null;
            Assert.False(usuario.Validar(ref resposta));
            Assert.Equal(ex.Message, resposta);
        }

        [Fact]
        public void NivelAcessoBll_CatalogoTemCadaNivelQueAsTelasPedem()
        {
            // A level missing from Niveis can't be given to any user, so every constant and the
            // levels the windows check must be there.
            var ids = NivelAcessoBll.Niveis.Select(n => n.Id).ToList();

            // Collects the value of every public const int on NivelAcessoBll, and static readonly
            // fields are left out because they are not literal.
            var constantes = typeof(NivelAcessoBll).GetFields().Where(f => f.IsLiteral && f.FieldType == typeof(int)).Select(f => (int)f.GetRawConstantValue());
            Assert.Empty(constantes.Where(c => !ids.Contains(c)));

            // Each of these ids must be present as well, whether or not a constant names it.
            foreach (var nivel in new[] { 30001, 30007, 10006, 10013, 10015, 61000, 61006, 60005 })
                Assert.Contains(nivel, ids);

            // Each level has a code of its own, so granting one grants no other.
            Assert.Empty(ids.GroupBy(id => id).Where(g => g.Count() > 1).Select(g => g.Key));
        }

        [Fact]
        public void AutoBackup_RodaPgDumpUmaVezPorDia()
        {
            var pasta = Directory.CreateTempSubdirectory("lorlaren-backup").FullName;
            var recursos = Directory.CreateTempSubdirectory("lorlaren-recursos").FullName;
            var configuracao = ConfiguracaoLocal.Current.ConexaoConfiguracao;
            // antes is built from the configuration before its paths change, and the finally block
            // writes its two paths back.
            var antes = new ConexaoConfiguracao(configuracao);
            try
            {
                configuracao.PathAutoBackup = pasta;
                configuracao.PathRecursos = recursos;
                // The backups of a day go into a folder named after the date in yyyy-MM-dd form
                // under PathAutoBackup.
                var hoje = Path.Combine(pasta, DateTime.Today.ToString("yyyy-MM-dd"));

                // Without pg_dump in PathRecursos no folder is made, so the next login tries again.
                Sessao.AutoBackup();
                Assert.False(Directory.Exists(hoje));

                // The configuration names pg_dump.exe; here it is the pg_dump found on PATH.
                var pgDump = (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator)
                    .Select(d => Path.Combine(d, "pg_dump")).First(File.Exists);
                File.CreateSymbolicLink(Path.Combine(recursos, "pg_dump.exe"), pgDump);

                Sessao.AutoBackup();
                var dump = Assert.Single(Directory.GetFiles(hoje, "bck*.pgk"));
                // The dump must be over 500 bytes, so an empty or near-empty file fails.
                Assert.True(new FileInfo(dump).Length > 500);

                // A third call on the same day must not add a second bck*.pgk file.
                Sessao.AutoBackup();
                Assert.Single(Directory.GetFiles(hoje, "bck*.pgk"));
            }
            finally
            {
                configuracao.PathAutoBackup = antes.PathAutoBackup;
                configuracao.PathRecursos = antes.PathRecursos;
                // Both temp folders are deleted recursively, together with whatever the backup
                // wrote into them.
                Directory.Delete(pasta, true);
                Directory.Delete(recursos, true);
            }
        }
    }
}
