/*
 * Runs the updater's AtualizarCommand against a real database and a local SiteAtualizacao server,
 * and checks what it does to a program folder built for each test. InitializeAsync writes
 * old-content files into a temporary folder, starts the site on a sibling folder and points
 * LORLAREN_ATUALIZACAO_URL at it. It also remembers the database's stored version and redirects
 * the process base directory to the program folder; DisposeAsync undoes each of these. Tests set
 * the database version with GravarVersao, publish a package with Publicar and run the command
 * through Atualizar, which waits for DepoisExecutarComando.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using AtualizadorSite;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Atualizador.Tests
{
    /// <summary>
    /// Runs the updater's command in a temporary program folder (the updater works on the folder it
    /// runs from, AppDomain.CurrentDomain.BaseDirectory) against the test database and the local
    /// stand-in of the update site, reached through LORLAREN_ATUALIZACAO_URL.
    /// </summary>
    public sealed class AtualizadorTests : IAsyncLifetime
    {
        /// <summary>
        /// _raiz holds both the program folder and the site folder, so one recursive delete clears
        /// both.
        /// </summary>
        string _raiz, _programa, _pasta;
        SiteAtualizacao _site;
        /// <summary>
        /// Captured before the base directory is redirected and restored in DisposeAsync, because
        /// the change applies to the whole process.
        /// </summary>
        object _baseAntes;
        /// <summary>
        /// The database's versaosistema value at the start. The tests overwrite it, so it is
        /// written back afterwards.
        /// </summary>
        string _versaoAntes;

        [ModuleInitializer]
        internal static void Switches()
        {
            // [ModuleInitializer] runs when the assembly loads, so these switches are set before
            // any Npgsql connection is opened.
            AppContext.SetSwitch("Npgsql.EnableStoredProcedureCompatMode", true);
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        }

        static string Env(string nome, string padrao) => Environment.GetEnvironmentVariable(nome) ?? padrao;

        public async Task InitializeAsync()
        {
            _raiz = Directory.CreateTempSubdirectory("lorlaren-atualizador").FullName;
            _programa = Path.Combine(_raiz, "programa");
            _pasta = Path.Combine(_raiz, "site");
            Directory.CreateDirectory(_pasta);
            // Connection settings for the program folder. They are built from the same
            // LORLAREN_DB_* variables and defaults as Conexao(), so they point at the same
            // database the helpers use.
            Escrever("configuracao.json", "{ \"ConexaoConfiguracao\": {" +
                "\"ModeloDatabase\": 0," +
                $"\"Servidor\": \"{Env("LORLAREN_DB_HOST", "127.0.0.1")}\"," +
                $"\"Porta\": {Env("LORLAREN_DB_PORT", "5432")}," +
                $"\"Usuario\": \"{Env("LORLAREN_DB_USER", "postgres")}\"," +
                $"\"Senha\": \"{Env("LORLAREN_DB_PASSWORD", "postgres")}\"," +
                $"\"Banco\": \"{Env("LORLAREN_DB_NAME", "lorlaren_test")}\"," +
                "\"PoolConexao\": true } }");
            Escrever("Lorlaren.UI.Desktop.exe", "programa 185");
            Escrever("Lorlaren.UI.Desktop.exe.config", "config 185");
            Escrever("Lorlaren.Atualizador.exe", "atualizador 185");
            // A leftover AtualizadorNEW.exe, which the first test expects in the backup and then
            // overwritten by the package's copy.
            Escrever("Lorlaren.AtualizadorNEW.exe", "atualizador que sobrou");
            Escrever("Select.Html.dep", "select 185");
            Escrever(Path.Combine("Schemas", "nfe.xsd"), "schema 185");
            Escrever(Path.Combine("Lib", "antiga.dll"), "lib 185");
            // A file the updater does not list; the first test expects it neither backed up nor
            // changed.
            Escrever("outro.txt", "de fora da lista");
            // A .dll beside the exe, used to check that the package's copy replaces it.
            Escrever("Lorlaren.UI.Desktop.dll", "dll 185");

            // The site serves files from _pasta, which is where Publicar writes its packages.
            _site = await SiteAtualizacao.IniciarAsync(_pasta);
            Environment.SetEnvironmentVariable("LORLAREN_ATUALIZACAO_URL", _site.Url);
            _versaoAntes = LerVersao();
            _baseAntes = AppContext.GetData("APP_CONTEXT_BASE_DIRECTORY");
            // Redirects the base directory the updater works on to the program folder, with the
            // trailing separator a base directory normally carries.
            AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", _programa + Path.DirectorySeparatorChar);
        }

        public async Task DisposeAsync()
        {
            AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", _baseAntes);
            Environment.SetEnvironmentVariable("LORLAREN_ATUALIZACAO_URL", null);
            GravarVersao(_versaoAntes);
            await _site.DisposeAsync();
            // An IOException while deleting, such as a file still held open, is ignored so that
            // cleanup cannot fail a test whose assertions already ran.
            try { Directory.Delete(_raiz, true); } catch (IOException) { }
        }

        void Escrever(string nome, string conteudo)
        {
            // Creates any subfolder named in the path, so names like Schemas/nfe.xsd can be
            // written.
            var caminho = Path.Combine(_programa, nome);
            Directory.CreateDirectory(Path.GetDirectoryName(caminho));
            File.WriteAllText(caminho, conteudo);
        }

        string Ler(string nome) => File.ReadAllText(Path.Combine(_programa, nome));

        static ConexaoConfiguracao Conexao() => new ConexaoConfiguracao
        {
            Servidor = Env("LORLAREN_DB_HOST", "127.0.0.1"), Porta = int.Parse(Env("LORLAREN_DB_PORT", "5432")),
            Usuario = Env("LORLAREN_DB_USER", "postgres"), Senha = Env("LORLAREN_DB_PASSWORD", "postgres"), Banco = Env("LORLAREN_DB_NAME", "lorlaren_test"),
        };

        static string LerVersao()
        {
            using var cx = new Conexao(Conexao());
            // Find returns null if the key is missing, and reading Valor would then throw. The
            // versaosistema row must therefore already exist.
            return new ConfiguracaoDal(cx).Listar().Find(c => c.Chave == "versaosistema").Valor;
        }

        /// <summary>The database's version, as the general settings save it.</summary>
        static void GravarVersao(string versao)
        {
            // Log is given an empty company and user before the save, since this test process
            // never logs in.
            Log.EmpresaAtual = new Empresa();
            Log.UsuarioAtual = new Usuario();
            using var cx = new Conexao(Conexao());
            cx.StartTransaction();
            new ConfiguracaoDal(cx).Salvar(new List<ConfiguracaoChaveValor> { new ConfiguracaoChaveValor { Chave = "versaosistema", Valor = versao } });
            cx.Commit();
        }

        /// <summary>The version package on the site: the files of the new version, by their path in the program folder.</summary>
        void Publicar(int versao, Dictionary<string, string> arquivos)
        {
            // Packages sit under lorlaren, the current branch and binarios inside the site folder,
            // one zip per version. The name is the version padded to four digits; for example,
            // version 42 becomes 0042.zip.
            var pasta = Path.Combine(_pasta, "lorlaren", Configuracao.Current.CurrentBranch, "binarios");
            Directory.CreateDirectory(pasta);
            using var zip = ZipFile.Open(Path.Combine(pasta, $"{versao:D4}.zip"), ZipArchiveMode.Create);
            // Entry names use '/' for subfolders, as in "Schemas/nfe_v2.xsd". Each entry's writer
            // is disposed before the next entry is created, as a zip in Create mode allows only
            // one open entry at a time.
            foreach (var a in arquivos)
                using (var w = new StreamWriter(zip.CreateEntry(a.Key).Open()))
                    w.Write(a.Value);
        }

        static async Task<Atualizador_ViewModel> Atualizar()
        {
            var vm = new Atualizador_ViewModel();
            // Completed by DepoisExecutarComando, so awaiting it waits for the command to finish.
            var fim = new TaskCompletionSource();
            // TrySetResult, unlike SetResult, does not throw if the event is raised more than
            // once.
            vm.DepoisExecutarComando += (s, e) => fim.TrySetResult();
            vm.AtualizarCommand.Execute(null);
            // Fails the test if the command has not finished within one minute, instead of hanging
            // the run.
            Assert.Same(fim.Task, await Task.WhenAny(fim.Task, Task.Delay(TimeSpan.FromMinutes(1))));
            return vm;
        }

        [Fact]
        public async Task Atualizar_FazBackupBaixaOPacoteDaVersaoDoBancoESubstituiOsArquivos()
        {
            // One above the program's own version, so the updater has a newer package to fetch.
            var versao = Configuracao.Current.VersaoApp + 1;
            GravarVersao(versao.ToString());
            Publicar(versao, new Dictionary<string, string>
            {
                ["Lorlaren.UI.Desktop.exe"] = "programa novo",
                ["Lorlaren.UI.Desktop.exe.config"] = "config nova",
                ["Lorlaren.AtualizadorNEW.exe"] = "atualizador novo",
                ["Select.Html.depNEW"] = "select novo",
                ["Schemas/nfe_v2.xsd"] = "schema novo",
                ["Lib/nova.dll"] = "lib nova",
                ["Lorlaren.UI.Desktop.dll"] = "dll nova",
            });

            var vm = await Atualizar();

            // RespostaComando is the failure message, so a failed update shows the updater's
            // reply.
            Assert.True(vm.Sucesso, vm.RespostaComando);
            Assert.True(vm.IsConcluido);
            Assert.Equal(versao, vm.VersaoSistema);
            Assert.True(vm.BackupRealizado);
            Assert.True(vm.DownloadRealizado);
            Assert.True(vm.AtualizacaoRealizada);

            // Backup: the folders zipped, the files copied, before anything is replaced.
            Assert.Equal(Path.Combine(_programa, "Atualizacao"), Path.GetDirectoryName(Path.GetDirectoryName(vm.PathBackup)));
            // The listed program files and configuracao.json are copied, and each folder is
            // zipped; outro.txt and the .dll are left out of the backup. Ordinal sorting makes the
            // expected order independent of culture.
            Assert.Equal(new[] { "Lib.zip", "Lorlaren.Atualizador.exe", "Lorlaren.AtualizadorNEW.exe", "Lorlaren.UI.Desktop.exe", "Lorlaren.UI.Desktop.exe.config", "Schemas.zip", "Select.Html.dep", "configuracao.json" },
                Directory.GetFiles(vm.PathBackup).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal("programa 185", File.ReadAllText(Path.Combine(vm.PathBackup, "Lorlaren.UI.Desktop.exe")));
            using (var schemas = ZipFile.OpenRead(Path.Combine(vm.PathBackup, "Schemas.zip")))
                Assert.Equal("nfe.xsd", Assert.Single(schemas.Entries).FullName);

            // Download: the package named after the database's version.
            Assert.Equal($"{versao:D4}.zip", Path.GetFileName(vm.PathDownload));
            Assert.True(File.Exists(vm.PathDownload));

            // Replace: what the list marks to delete is gone or comes from the package; the rest stays.
            Assert.Equal("programa novo", Ler("Lorlaren.UI.Desktop.exe"));
            Assert.Equal("config nova", Ler("Lorlaren.UI.Desktop.exe.config"));
            Assert.Equal("atualizador novo", Ler("Lorlaren.AtualizadorNEW.exe"));
            Assert.Equal("select novo", Ler("Select.Html.depNEW"));
            // Whole folders are replaced: only the package's file remains in Schemas and in Lib.
            Assert.Equal(new[] { "nfe_v2.xsd" }, Directory.GetFiles(Path.Combine(_programa, "Schemas")).Select(Path.GetFileName));
            Assert.Equal(new[] { "nova.dll" }, Directory.GetFiles(Path.Combine(_programa, "Lib")).Select(Path.GetFileName));
            // The updater's own exe and Select.Html.dep keep their old contents, because the
            // package delivers those files under their NEW names.
            Assert.Equal("atualizador 185", Ler("Lorlaren.Atualizador.exe"));
            Assert.Equal("select 185", Ler("Select.Html.dep"));
            Assert.Contains("ConexaoConfiguracao", Ler("configuracao.json"));
            Assert.Equal("de fora da lista", Ler("outro.txt"));
            // A .dll beside the exe, outside the delete list, is replaced by the package's.
            Assert.Equal("dll nova", Ler("Lorlaren.UI.Desktop.dll"));
        }

        [Fact]
        public async Task Atualizar_SemPacoteNoSiteOuVersaoIgual_NaoTocaNoPrograma()
        {
            // The database asks for a version the site doesn't have: the download fails after the
            // backup, and the program's files stay as they were.
            var versao = Configuracao.Current.VersaoApp + 2;
            // Two above the program's version, for which nothing was published, so the site
            // answers 404.
            GravarVersao(versao.ToString());

            var vm = await Atualizar();

            Assert.False(vm.Sucesso);
            Assert.Contains("404", vm.RespostaComando);
            Assert.True(vm.BackupRealizado);
            Assert.False(vm.DownloadRealizado);
            // AtualizacaoRealizada is null rather than false because the replacement step is never
            // reached.
            Assert.Null(vm.AtualizacaoRealizada);
            Assert.Equal("programa 185", Ler("Lorlaren.UI.Desktop.exe"));
            Assert.Equal("schema 185", Ler(Path.Combine("Schemas", "nfe.xsd")));

            // With the program already at the database's version there is nothing to do.
            GravarVersao(Configuracao.Current.VersaoApp.ToString());
            vm = await Atualizar();
            Assert.False(vm.Sucesso);
            // When the stored version equals the program's, the command stops before the backup,
            // which is why BackupRealizado stays null.
            Assert.Equal("A sua versão já está compatível com o banco de dados", vm.RespostaComando);
            Assert.Null(vm.BackupRealizado);
        }
    }
}
