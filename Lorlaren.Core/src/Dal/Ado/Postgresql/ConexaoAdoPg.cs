/*
 * Wraps a Conexao to build and run Npgsql commands on its open connection and current transaction,
 * and offers static routines that create, dump and restore a PostgreSQL database. When a command
 * helper fails, it logs the SQL text and the exception and then rethrows. Execute also rolls the
 * Conexao back, while ExecuteReader instead closes all connections of the configured database
 * model. Backup and Restore run pg_dump, psql and pg_restore as child processes and pass
 * credentials through process environment variables. Both collect the tools' output in the shared
 * static _BackupResposta buffer through OutputHandler. Restore works in a fixed order: confirm the
 * database is absent, create it, prepare pg_trgm, then restore.
 */
using Npgsql;
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Lorlaren.Tools;
using Lorlaren.Core.Model;
using System.Diagnostics;
using System.Transactions;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class ConexaoAdoPg
    {
        #region Atributos

        /// <summary>
        /// Connection owner whose ConexaoPG and TransacaoPG every command built here is bound to,
        /// and whose RollBack runs when Execute fails.
        /// </summary>
        private Conexao _Conexao;

        /// <summary>
        /// Static buffer shared by every call of this class. Backup and Restore each reset it, and
        /// OutputHandler fills it from both standard output and standard error of the child
        /// processes.
        /// </summary>
        private static StringBuilder _BackupResposta;

        #endregion

        #region Construtor

        public ConexaoAdoPg(Conexao conn)
        {
            _Conexao = conn;
        }

        #endregion

        #region Métodos de acesso

        /// <summary>
        /// CommandTimeout 0 means no time limit in Npgsql. The command joins the pending
        /// transaction when there is one, so writes commit or roll back together. The caller owns
        /// and disposes the returned command.
        /// </summary>
        public NpgsqlCommand GetCommand(string query)
        {
            NpgsqlCommand cmd = new NpgsqlCommand(query, _Conexao.ConexaoPG);
            cmd.CommandTimeout = 0;

            if (_Conexao.TransacaoPG != null)
            {
                cmd.Transaction = _Conexao.TransacaoPG;
            }

            return cmd;
        }

        /// <summary>
        /// On any failure it logs the SQL text and the exception, then rolls back the whole Conexao
        /// transaction, which undoes earlier statements in it too. It then rethrows the original
        /// exception with its stack.
        /// </summary>
        public void Execute(NpgsqlCommand cmd)
        {
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Funcoes.GravarLog(cmd.CommandText);
                Funcoes.GravarLog(ex);
                _Conexao.RollBack();

                throw;
            }
        }

        /// <summary>
        /// The caller must dispose the returned reader. On failure it logs the SQL and the
        /// exception and closes all connections of the configured database model instead of rolling
        /// back, then rethrows.
        /// </summary>
        public NpgsqlDataReader ExecuteReader(NpgsqlCommand cmd)
        {
            try
            {
                return cmd.ExecuteReader();
            }
            catch (Exception ex)
            {
                Funcoes.GravarLog(cmd.CommandText);
                Funcoes.GravarLog(ex);
                Conexao.CloseAllConnections(_Conexao.Configuracao.ModeloDatabase);
                throw;
            }
        }

        #endregion

        #region Métodos de acesso a manuntenção do sistema

        /// <summary>
        /// Null or empty passes through unchanged. Otherwise the name must start with a letter or
        /// underscore and continue with letters, digits, underscores, dollar signs or hyphens; for
        /// example "loja_01" passes and "loja; x" throws ArgumentException. Every place below that
        /// splices the name into SQL or a command line passes it through here first.
        /// </summary>
        private static string ValidarNomeBanco(string banco)
        {
            if (!string.IsNullOrEmpty(banco) && !Regex.IsMatch(banco, @"^[\p{L}_][\p{L}\p{N}_$-]*$"))
            {
                throw new ArgumentException("Nome do banco de dados inválido.");
            }

            return banco;
        }

        /// <summary>
        /// Connects to the built-in "postgres" database instead of the configured one, then issues
        /// CREATE DATABASE with the validated name. It runs outside any Conexao, so no transaction
        /// applies.
        /// </summary>
        public static void CreateDatabase(ConexaoConfiguracao configuracao)
        {
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder();
            builder.Host = configuracao.Servidor;
            builder.Port = configuracao.Porta;
            builder.Username = configuracao.Usuario;
            builder.Password = configuracao.SenhaDescriptograda;
            builder.Database = "postgres";

            using (NpgsqlConnection conexao = new NpgsqlConnection(builder.ToString()))
            {
                conexao.Open();

                NpgsqlCommand cmd = new NpgsqlCommand($"create database {ValidarNomeBanco(configuracao.Banco)}", conexao);
                cmd.ExecuteNonQuery();

                conexao.Close();
            }
        }

        /// <summary>
        /// Both output streams use this handler, and their events can arrive on different threads,
        /// so each append takes a lock on the buffer. A null Data, sent at end of stream, appends
        /// an empty line.
        /// </summary>
        private static void OutputHandler(object sendingProcess, DataReceivedEventArgs outLine)
        {
            lock (_BackupResposta) _BackupResposta.AppendLine(outLine.Data);
        }

        /// <summary>
        /// Returns true only when the dump file exists, is larger than 500 bytes, and the captured
        /// output contains neither "fail" nor "error" in any letter case. retorno receives the tool
        /// output, or the exception message on failure. The finally block always saves a Log row
        /// through a new Conexao, so an error there can still escape this method.
        /// </summary>
        public static bool Backup(ConexaoConfiguracao configuracao, string pathDestino, ref string retorno)
        {
            string dest = string.Empty;

            try
            {
                // pg_dump is looked up only in PathRecursos. A missing file raises an exception
                // that the catch below turns into a false return.
                string pathPG = Path.Combine(configuracao.PathRecursos, @"pg_dump.exe");

                if (!File.Exists(pathPG))
                {
                    throw new Exception(@"Não foi possível fazer o Backup. O arquivo ""pg_dump.exe"" não foi encontrado. Ajuste a configuração do PathRecursos.");
                }

                if (!Directory.Exists(pathDestino))
                {
                    Directory.CreateDirectory(pathDestino);
                }

                // pg_dump takes its credentials from the PG* environment variables, which the
                // child inherits from the current process. They stay set after this method
                // returns.
                Environment.SetEnvironmentVariable("PGHOST", configuracao.Servidor);
                Environment.SetEnvironmentVariable("PGPORT", configuracao.Porta.ToString());
                Environment.SetEnvironmentVariable("PGUSER", configuracao.Usuario);
                Environment.SetEnvironmentVariable("PGPASSWORD", configuracao.SenhaDescriptograda);

                // The name has minute resolution: a run at 14:05 gives a name ending "_14-05.pgk",
                // and two runs in the same minute write to the same file.
                dest = Path.Combine(pathDestino, string.Format("bck{0:yyyy-MM-dd_HH-mm}.pgk", DateTime.Now));

                // -v makes pg_dump verbose, which fills the captured log. -F c picks the custom
                // archive format that pg_restore reads, -b includes large objects, and -f names
                // the output file, quoted so paths may contain spaces.
                ProcessStartInfo info = new ProcessStartInfo
                {
                    FileName = pathPG,
                    Arguments = $"-v -F c -b -f \"{dest}\" {ValidarNomeBanco(configuracao.Banco)}",
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };

                using (Process processo = new Process())
                {
                    // The buffer is reset before the handlers are attached, so output from earlier
                    // runs is not mixed in.
                    _BackupResposta = new StringBuilder();

                    processo.StartInfo = info;
                    processo.OutputDataReceived += new DataReceivedEventHandler(OutputHandler);
                    processo.ErrorDataReceived += new DataReceivedEventHandler(OutputHandler);

                    processo.Start();

                    // Async reads of both streams start after Start. Waiting while both are
                    // drained keeps the child from stalling on a full pipe.
                    processo.BeginOutputReadLine();
                    processo.BeginErrorReadLine();
                    processo.WaitForExit();
                }

                retorno = _BackupResposta.ToString();

                // The captured output is saved as a .log file in the destination folder and also
                // written to the application log.
                File.WriteAllText(Path.Combine(pathDestino, "log" + DateTime.Now.ToString("yyyy-MM-dd_HH-ss") + ".log"), retorno);
                Funcoes.GravarLog("[BACKUP]" + Environment.NewLine + retorno);

                // Example: a 300-byte file fails even with clean output, and output containing
                // "Error" fails even with a large file, because the text is lowercased before the
                // search.
                return File.Exists(dest) && new FileInfo(dest).Length > 500 && !retorno.ToLower().Contains("fail") && !retorno.ToLower().Contains("error");
            }
            catch (Exception ex)
            {
                Funcoes.GravarLog(ex);
                retorno = ex.Message;
                return false;
            }
            finally
            {
                // dest is still empty when the failure came before the name was built, such as a
                // missing pg_dump, so the description then shows an empty destination.
                Log log = new Log
                {
                    Origem = "Manutenção do Sistema",
                    Operacao = TipoOperacaoLog.Backup,
                    Descricao = $"Backup no destino \"{dest}\"{Environment.NewLine}Log:{Environment.NewLine}{retorno}"
                };

                // The audit row is written through its own connection to the configured database.
                using (Conexao conn = new Conexao(configuracao))
                {
                    LogDal logDal = new LogDal(conn);
                    logDal.Salvar(log);
                }
            }
        }

        /// <summary>
        /// Restores a custom-format dump into a new database with the configured name and throws
        /// ArgumentException if that database already exists. psql creates the database, pg_trgm is
        /// prepared in it, connections are closed, and pg_restore loads pathBackup. Output of both
        /// tools ends up in logrestore.log beside the backup file, and nothing is returned.
        /// </summary>
        public static void Restore(ConexaoConfiguracao configuracao, string pathBackup)
        {
            bool existeBanco = true;

            try
            {
                // Any exception while constructing a Conexao sets existeBanco false, whatever its
                // cause.
                new Conexao(configuracao);
            }
            catch
            {
                existeBanco = false;
            }

            // Runs whether or not the probe succeeded, before the existence check can throw.
            Conexao.CloseAllConnections(configuracao.ModeloDatabase);

            if (existeBanco)
            {
                throw new ArgumentException("O banco de dados já existe. Restaure o banco com outro nome ou renomeie o banco atual.");
            }

            string pathPG = configuracao.PathRecursos;

            // psql and pg_restore must both be in PathRecursos before any process starts; psql is
            // checked first.
            if (!File.Exists(Path.Combine(pathPG, "psql.exe")))
            {
                throw new Exception(@"Não foi possível fazer o Restore. O arquivo ""psql.exe"" não foi encontrado. Ajuste a configuração do PathPostgreSQL.");
            }
            else if (!File.Exists(Path.Combine(pathPG, "pg_restore.exe")))
            {
                throw new Exception(@"Não foi possível fazer o Restore. O arquivo ""pg_restore.exe"" não foi encontrado. Ajuste a configuração do PathPostgreSQL.");
            }

            // The buffer is reset only once here, so psql and pg_restore output build up in a
            // single log.
            _BackupResposta = new StringBuilder();

            Environment.SetEnvironmentVariable("PGHOST", configuracao.Servidor);
            Environment.SetEnvironmentVariable("PGPORT", configuracao.Porta.ToString());
            Environment.SetEnvironmentVariable("PGUSER", configuracao.Usuario);
            Environment.SetEnvironmentVariable("PGPASSWORD", configuracao.SenhaDescriptograda);

            // psql runs a single CREATE DATABASE command using the PG* environment variables. No
            // -d is passed, so psql's default database choice applies.
            ProcessStartInfo info = new ProcessStartInfo
            {
                FileName = Path.Combine(pathPG, "psql.exe"),
                CreateNoWindow = true,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                Arguments = $"-c \"create database {ValidarNomeBanco(configuracao.Banco)}\""
            };

            using (Process processo = new Process())
            {
                processo.StartInfo = info;
                processo.OutputDataReceived += new DataReceivedEventHandler(OutputHandler);
                processo.ErrorDataReceived += new DataReceivedEventHandler(OutputHandler);

                processo.Start();

                processo.BeginOutputReadLine();
                processo.BeginErrorReadLine();
                processo.WaitForExit();
            }

            // Runs in the new database before pg_restore, so restored objects find the pg_trgm
            // extension installed and gin_trgm_ops marked as the default operator class.
            using (Conexao conn = new Conexao(configuracao))
            {
                conn.Execute("create extension if not exists pg_trgm;");
                conn.Execute("update pg_opclass set opcdefault = true where opcname='gin_trgm_ops';");
            }

            // Closes this program's connections again before pg_restore starts on the new
            // database.
            Conexao.CloseAllConnections(configuracao.ModeloDatabase);

            // Reuses the same ProcessStartInfo with its hidden window and redirection, changing
            // only the program and the arguments. -v gives verbose output, -d names the target
            // database, and the quoted dump path comes last.
            info.FileName = Path.Combine(pathPG, "pg_restore.exe");
            info.Arguments = $@"-v -d {ValidarNomeBanco(configuracao.Banco)} ""{pathBackup}""";

            using (Process processo = new Process())
            {
                processo.StartInfo = info;
                processo.OutputDataReceived += new DataReceivedEventHandler(OutputHandler);
                processo.ErrorDataReceived += new DataReceivedEventHandler(OutputHandler);

                processo.Start();

                processo.BeginOutputReadLine();
                processo.BeginErrorReadLine();
                processo.WaitForExit();
            }

            // The log goes to the folder of the backup file and replaces any earlier
            // logrestore.log.
            string pathLogRestore = Path.Combine(new FileInfo(pathBackup).DirectoryName, "logrestore.log");

            if (File.Exists(pathLogRestore))
            {
                File.Delete(pathLogRestore);
            }

            File.WriteAllText(pathLogRestore, _BackupResposta.ToString());
        }

        #endregion
    }
}
