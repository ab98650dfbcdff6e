/*
 * Tests the main window's backup: pg_dump output is written into a temporary folder, restored into
 * a new database and checked for a row saved just before. The PostgreSQL tools are found on PATH
 * and linked under the .exe names that the settings expect. The finally block closes pooled
 * connections, drops the restored database and deletes both folders.
 */
using System;
using System.IO;
using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Npgsql;
using Xunit;

namespace Lorlaren.Core.Tests
{
    [Collection("Database")]
    public sealed class BackupTests
    {
        readonly DatabaseFixture _db;
        public BackupTests(DatabaseFixture db) { _db = db; }

        /// <summary>
        /// The main window's backup action (Conexao.Backup with pg_dump into a chosen folder), then
        /// the dump restored under another name holds the same rows; restoring over a database that
        /// exists is refused.
        /// </summary>
        [Fact]
        public void Backup_RestauradoEmOutroBancoTemOsMesmosDados()
        {
            CenarioEz.Obter(_db);
            var pasta = Directory.CreateTempSubdirectory("lorlaren-backup").FullName;
            var recursos = Directory.CreateTempSubdirectory("lorlaren-recursos").FullName;
            // The configuration names the Windows tools; here they are the ones found on PATH.
            foreach (var ferramenta in new[] { "pg_dump", "psql", "pg_restore" })
                File.CreateSymbolicLink(Path.Combine(recursos, ferramenta + ".exe"), (Environment.GetEnvironmentVariable("PATH") ?? "")
                    .Split(Path.PathSeparator).Select(d => Path.Combine(d, ferramenta)).First(File.Exists));
            // A copy of the fixture's settings in which only PathRecursos changes, so Backup and
            // Restore find the linked tools.
            var configuracao = new ConexaoConfiguracao(_db.Configuracao) { PathRecursos = recursos };
            // A random database name, so the restore target does not exist yet.
            var restaurado = new ConexaoConfiguracao(configuracao) { Banco = "lorlaren_restore_" + Guid.NewGuid().ToString("N").Substring(0, 10) };
            var marca = new Marca { Nome = CenarioEz.Unico("Marca") };
            try
            {
                using (var cx = _db.Abrir())
                    new MarcaDal(cx).Salvar(marca);

                string resposta = null;
                // resposta serves as the assertion message if the backup fails.
                Assert.True(Conexao.Backup(configuracao, pasta, ref resposta), resposta);
                // Exactly one bck*.pgk file must appear in the empty folder.
                var dump = Assert.Single(Directory.GetFiles(pasta, "bck*.pgk"));
                // The latest backup log row from "Manutenção do Sistema" must name the dump's
                // path.
                using (var cx = _db.Abrir())
                    Assert.Contains(dump, new LogDal(cx).Ultimo(origem: "Manutenção do Sistema", operacao: TipoOperacaoLog.Backup, carga: CargaBusca.Simples).Descricao);

                // The restore creates the new database, and also writes logrestore.log into the
                // dump's folder.
                Conexao.Restore(restaurado, dump);
                using (var cx = new Conexao(restaurado))
                    Assert.Equal(marca.Nome, new MarcaDal(cx).Carregar(marca.Id).Nome);
                Assert.True(File.Exists(Path.Combine(pasta, "logrestore.log")));

                // A second restore to the same name is refused before anything is overwritten.
                var ex = Assert.Throws<ArgumentException>(() => Conexao.Restore(restaurado, dump));
                Assert.StartsWith("O banco de dados já existe", ex.Message);
            }
            finally
            {
                // Pooled sessions are closed first, and "with (force)" ends any sessions still
                // open, so the drop can go ahead.
                Conexao.CloseAllConnections(ModeloDatabase.AdoPostgreSQL);
                // Connects to the postgres maintenance database with pooling off, so no pooled
                // session keeps the restored database busy.
                using (var cn = new NpgsqlConnection(new NpgsqlConnectionStringBuilder { Host = configuracao.Servidor, Port = configuracao.Porta, Username = configuracao.Usuario, Password = configuracao.Senha, Database = "postgres", Pooling = false }.ToString()))
                {
                    cn.Open();
                    using (var cmd = new NpgsqlCommand($"drop database if exists {restaurado.Banco} with (force)", cn))
                        cmd.ExecuteNonQuery();
                }
                Directory.Delete(pasta, true);
                Directory.Delete(recursos, true);
            }
        }
    }
}
