/*
 * Builds the database connection settings once for the "Database" test collection and makes them
 * the process-wide current settings. Each value comes from an environment variable or its default
 * and goes into a JSON text. That text is read back through ConexaoConfiguracao's stream
 * constructor. Abrir then gives every test a new Conexao on these settings.
 */
using System;
using System.IO;
using System.Text;
using Lorlaren.Core.Dal;
using Xunit;

namespace Lorlaren.Core.Tests
{
    /// <summary>
    /// Points the tests at the database that test.sh creates, through a ConexaoConfiguracao read
    /// from JSON as the program reads configuracao.json.
    /// </summary>
    public sealed class DatabaseFixture
    {
        public ConexaoConfiguracao Configuracao { get; }

        public DatabaseFixture()
        {
            // These Npgsql switches are set ahead of anything else, so they are on before the
            // first connection is opened.
            AppContext.SetSwitch("Npgsql.EnableStoredProcedureCompatMode", true);
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
            string json = "{" +
                "\"ModeloDatabase\": 0," +
                $"\"Servidor\": \"{Env("LORLAREN_DB_HOST", "127.0.0.1")}\"," +
                $"\"Porta\": {Env("LORLAREN_DB_PORT", "5432")}," +
                $"\"Usuario\": \"{Env("LORLAREN_DB_USER", "postgres")}\"," +
                $"\"Senha\": \"{Env("LORLAREN_DB_PASSWORD", "postgres")}\"," +
                $"\"Banco\": \"{Env("LORLAREN_DB_NAME", "lorlaren_test")}\"," +
                "\"PoolConexao\": true }";
            Configuracao = new ConexaoConfiguracao(new MemoryStream(Encoding.UTF8.GetBytes(json)));
            ConexaoConfiguracao.Current = Configuracao;
        }

        /// <summary>
        /// Each call opens a new Conexao, which callers dispose with using.
        /// </summary>
        public Conexao Abrir() => new Conexao(Configuracao);

        static string Env(string nome, string padrao) => Environment.GetEnvironmentVariable(nome) ?? padrao;
    }

    [CollectionDefinition("Database")]
    public sealed class DatabaseCollection : ICollectionFixture<DatabaseFixture> { }
}
