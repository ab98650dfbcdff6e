/*
 * Tests the program's start-up path and the general settings. The first test passes a
 * ConfiguracaoLocal through Json.NET and back, then loads a Configuracao with the connection read
 * from that JSON; it also checks that partial JSON gets its missing sections filled with defaults.
 * The second test saves a full set of non-default settings through ConfiguracaoBll inside a
 * transaction, loads them into a new instance and compares them field by field. Both tests change
 * shared static state (ConexaoConfiguracao.Current and the configuracao table) and put it back in
 * finally blocks, because the other classes of the "Database" collection use the same state.
 */
using System;
using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Newtonsoft.Json;
using Npgsql;
using Xunit;

namespace Lorlaren.Business.Tests
{
    /// <summary>The program's start (configuracao.json, Configuracao) and the general settings window.</summary>
    [Collection("Database")]
    public sealed class ConfiguracaoTests
    {
        /// <summary>
        /// xUnit injects the one fixture of the "Database" collection, so the client, charge form,
        /// group and plan used here are the rows it created for the whole run.
        /// </summary>
        readonly DatabaseFixture _db;
        public ConfiguracaoTests(DatabaseFixture db) { _db = db; }

        [Fact]
        public void Inicio_ConfiguracaoJsonGravadaNoLoginAbreOBancoNaVersaoDoApp()
        {
            // The login window writes ConfiguracaoLocal back to configuracao.json; the next start
            // reads it, connects and compares the app's version with the database's.
            var json = JsonConvert.SerializeObject(ConfiguracaoLocal.Current);
            // Deserializing gives a separate object, so the test loads what the next start would
            // read from the file rather than the live ConfiguracaoLocal.Current.
            var lida = JsonConvert.DeserializeObject<ConfiguracaoLocal>(json);
            var configuracao = Configuracao.NovaInstancia();
            // The current connection settings are kept here so the finally block can restore them
            // even if Carregar throws; the tests that run later still connect through
            // ConexaoConfiguracao.Current.
            var atual = ConexaoConfiguracao.Current;
            try
            {
                ConexaoConfiguracao.Current = lida.ConexaoConfiguracao;
                ConfiguracaoBll.Carregar(configuracao);
            }
            finally
            {
                ConexaoConfiguracao.Current = atual;
            }
            // The two are equal only when the version that Carregar reads from the database
            // matches the app's own version.
            Assert.Equal(configuracao.VersaoApp, configuracao.VersaoSistema);

            // Sections left out of the file, or written as null, come back with their defaults.
            var parcial = JsonConvert.DeserializeObject<ConfiguracaoLocal>("{ \"ConfiguracaoDfe\": null, \"ConfiguracaoLogin\": { \"Usuario\": \"ana\" } }");
            // The JSON has no ConfiguracaoImpressao key, so PathReports keeps its default. Empresa
            // stays 1 even though the login section was present with only Usuario set.
            Assert.Equal(@".\Reports", parcial.ConfiguracaoImpressao.PathReports);
            Assert.Equal(1, parcial.ConfiguracaoLogin.Empresa);
            // ConfiguracaoDfe was null in the JSON; the copy still has the 30000 Timeout, so null
            // sections come out of the copy constructor with defaults.
            var copia = new ConfiguracaoLocal(parcial);
            Assert.Equal(30000, copia.ConfiguracaoDfe.Timeout);
            Assert.Equal("ana", copia.ConfiguracaoLogin.Usuario);
        }

        [Fact]
        public void ConfiguracaoBll_SalvarECarregar_CadaChaveVoltaNoSeuCampo()
        {
            // Salvar refuses a connection that has not started a transaction, and throws
            // ArgumentException with the exact message checked below.
            var semTransacao = Assert.Throws<ArgumentException>(() =>
            {
                using var cx = new Conexao();
                ConfiguracaoBll.Salvar(Configuracao.Current, cx);
            });
            Assert.Equal("A conexão deve estar aberta e transacionando", semTransacao.Message);

            // A snapshot of every key-value row before the test; the finally block uses it to
            // restore the old values and to delete any keys that Salvar adds.
            var antes = new ConfiguracaoDal(new Conexao()).Listar();
            var config = Configuracao.NovaInstancia();
            ConfiguracaoBll.Carregar(config);
            try
            {
                CondicaoPagamento condicao;
                using (var cx = new Conexao())
                    condicao = _db.NovaCondicao(cx, "0");
                // Every field gets a value that differs from its default. When the values are read
                // back, that proves each key is mapped to its own field.
                config.ConfiguracaoVenda.ClienteConsumidor = _db.Cliente;
                config.ConfiguracaoVenda.FormaCobrancaVenda = _db.Forma;
                config.ConfiguracaoVenda.CondicaoPagamentoVenda = condicao;
                config.ConfiguracaoVenda.TipoProdutoPadrao = TipoProduto.Servico;
                config.ConfiguracaoDevolucao.MaximoDias = 7;
                config.GrupoProdutoMaquinaTintas = _db.Grupo;
                config.ConfiguracaoFinanceiro.PlanoContasVenda = _db.Plano;
                config.ConfiguracaoFinanceiro.DiasComissao = 10;
                config.ConfiguracaoFinanceiro.PorcentagemMaximaDesconto = 12.5m;
                config.ConfiguracaoFinanceiro.GeraBaixasSeparadas = true;
                config.ConfiguracaoDfe.InformarResponsavelTecnico = true;
                config.ConfiguracaoEntrada.SepararEmpresa = true;
                config.ConfiguracaoEstoque.BloquearEstoqueNegativo = true;
                config.AutoLiberarSeTiverPermissao = true;
                using (var cx = new Conexao())
                {
                    cx.StartTransaction();
                    // The commit makes the new values visible to the Carregar below.
                    ConfiguracaoBll.Salvar(config, cx);
                    cx.Commit();
                }

                var lida = Configuracao.NovaInstancia();
                ConfiguracaoBll.Carregar(lida);
                // Reference-type settings are compared by name or id, not by reference, because
                // the reload builds its own objects.
                Assert.Equal(_db.Cliente.RazaoSocial, lida.ConfiguracaoVenda.ClienteConsumidor.RazaoSocial);
                Assert.Equal(_db.Forma.Id, lida.ConfiguracaoVenda.FormaCobrancaVenda.Id);
                Assert.Equal(condicao.Nome, lida.ConfiguracaoVenda.CondicaoPagamentoVenda.Nome);
                Assert.Equal(TipoProduto.Servico, lida.ConfiguracaoVenda.TipoProdutoPadrao);
                Assert.Equal(7, lida.ConfiguracaoDevolucao.MaximoDias);
                Assert.Equal(_db.Grupo.Nome, lida.GrupoProdutoMaquinaTintas.Nome);
                Assert.Equal(_db.Plano.Id, lida.ConfiguracaoFinanceiro.PlanoContasVenda.Id);
                Assert.Equal(10, lida.ConfiguracaoFinanceiro.DiasComissao);
                Assert.Equal(12.5m, lida.ConfiguracaoFinanceiro.PorcentagemMaximaDesconto);
                Assert.True(lida.ConfiguracaoFinanceiro.GeraBaixasSeparadas);
                Assert.True(lida.ConfiguracaoDfe.InformarResponsavelTecnico);
                Assert.True(lida.ConfiguracaoEntrada.SepararEmpresa);
                Assert.True(lida.ConfiguracaoEstoque.BloquearEstoqueNegativo);
                Assert.True(lida.AutoLiberarSeTiverPermissao);
                // The save does not change VersaoSistema.
                Assert.Equal(config.VersaoSistema, lida.VersaoSistema);
            }
            finally
            {
                // Put the table back as it was for the other tests of this database.
                using (var cx = new Conexao())
                {
                    cx.StartTransaction();
                    // Writes the old value of every key that was in the snapshot back over
                    // whatever the test stored.
                    new ConfiguracaoDal(cx).Salvar(antes);
                    cx.Commit();
                }
                // A plain Npgsql connection built from the current settings removes the rows that
                // writing the snapshot back cannot undo.
                using var pg = new NpgsqlConnection($"Host={ConexaoConfiguracao.Current.Servidor};Port={ConexaoConfiguracao.Current.Porta};Username={ConexaoConfiguracao.Current.Usuario};Password={ConexaoConfiguracao.Current.Senha};Database={ConexaoConfiguracao.Current.Banco}");
                pg.Open();
                // any(@chaves) takes the snapshot's keys as a text array. Example: snapshot keys
                // {a, b} and keys after the test {a, b, c}: only c is deleted.
                using var cmd = new NpgsqlCommand("delete from configuracao where not (configuracao_chave = any(@chaves))", pg);
                cmd.Parameters.AddWithValue("chaves", antes.Select(c => c.Chave).ToArray());
                cmd.ExecuteNonQuery();
            }
        }
    }
}
