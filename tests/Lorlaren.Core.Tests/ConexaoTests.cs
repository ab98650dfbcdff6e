/*
 * Tests Conexao on its own: a simple query, a connection whose password is given encrypted,
 * failure after every retry on a refused port, and a rollback that leaves no row. Tests that
 * change settings work on copies of the fixture's ConexaoConfiguracao.
 */
using Lorlaren.Core.Dal;
using Xunit;

namespace Lorlaren.Core.Tests
{
    [Collection("Database")]
    public sealed class ConexaoTests
    {
        readonly DatabaseFixture _db;
        public ConexaoTests(DatabaseFixture db) => _db = db;

        [Fact]
        public void AbreConexaoComConfiguracaoDoJsonEExecutaConsulta()
        {
            using var conexao = _db.Abrir();
            using var reader = conexao.ExecuteReader("select 1 + 1 as soma");
            Assert.True(reader.Read());
            Assert.Equal(2, reader.GetInt32(0));
        }

        [Fact]
        public void SenhaCifradaDoJsonEDecifradaAoConectar()
        {
            var configuracao = new ConexaoConfiguracao(_db.Configuracao) { Senha = Lorlaren.Tools.Funcoes.Encrypt(_db.Configuracao.Senha) };
            // The password is now in its 24-character encrypted form; connecting with it anyway
            // shows that Conexao decrypts it.
            Assert.Equal(24, configuracao.Senha.Length);
            using var conexao = new Conexao(configuracao);
            using var reader = conexao.ExecuteReader("select current_user");
            Assert.True(reader.Read());
        }

        [Fact]
        public void FalhaTransitoriaEmTodasAsTentativasLancaErro()
        {
            // Nothing listens on port 1, so each attempt is refused, a transient error.
            var configuracao = new ConexaoConfiguracao(_db.Configuracao) { Porta = 1, TentativasConexao = 2 };
            // After both attempts fail, the Conexao constructor throws a DbException subtype.
            Assert.ThrowsAny<System.Data.Common.DbException>(() => new Conexao(configuracao));
        }

        [Fact]
        public void TransacaoDesfeitaNaoGravaNada()
        {
            using var conexao = _db.Abrir();
            // A temporary table lasts only for this session, so nothing needs cleaning up.
            conexao.Execute("create temporary table t_transacao (n int)");
            conexao.StartTransaction();
            conexao.Execute("insert into t_transacao values (1)");
            conexao.RollBack();
            using var reader = conexao.ExecuteReader("select count(*) from t_transacao");
            reader.Read();
            Assert.Equal(0L, reader.GetInt64(0));
        }
    }
}
