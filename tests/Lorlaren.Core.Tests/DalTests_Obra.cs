/*
 * Checks ObraDal and ObraTelefoneDal. Each test saves a new Obra with a Unico name, the scenario
 * client and company, and an address in the scenario city.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Core.Tests
{
    [Collection("Database")]
    public sealed class DalTests_Obra
    {
        readonly DatabaseFixture _db;
        public DalTests_Obra(DatabaseFixture db) { _db = db; }

        static Obra Nova(Conexao cx, CenarioEz b)
        {
            var o = new Obra { Nome = CenarioEz.Unico("Obra"), Pessoa = b.Cliente, IdEmpresa = b.Empresa.Id, IsEnderecoValidado = true, Endereco = new Endereco { Logradouro = "Rua C", Numero = "10", Cidade = b.Cidade } };
            new ObraDal(cx).Salvar(o);
            return o;
        }

        [Fact]
        public void ObraDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new ObraDal(cx);
            var o = Nova(cx, b);
            // After Concluir, the reload is expected to show Concluido true. The validated flag
            // and the address city must also survive the round trip.
            dal.Concluir(o);

            var lida = dal.Carregar(o.Id);
            Assert.True(lida.Concluido);
            Assert.True(lida.IsEnderecoValidado);
            Assert.Equal(b.Cidade.Nome, lida.Endereco.Cidade.Nome);
            // Filtering by the unique name makes a single row the expected result.
            var item = Assert.Single(dal.Listar(o.Nome, b.Cliente, b.Cidade, b.Empresa, true, CargaBusca.Grade));
            Assert.Equal(b.Cliente.RazaoSocial, item.Pessoa.RazaoSocial);

            dal.Excluir(o.Id);
            Assert.Null(dal.Carregar(o.Id));
        }

        [Fact]
        public void ObraTelefoneDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var o = Nova(cx, b);
            var dal = new ObraTelefoneDal(cx);
            var t = new ObraTelefone { Obra = o, Nome = "Mestre de obras", Numero = "1140004000" };
            dal.Salvar(t);

            Assert.Equal("1140004000", dal.Carregar(t.Id).Numero);
            Assert.Single(dal.Listar(o));

            dal.Excluir(t.Id);
            Assert.Null(dal.Carregar(t.Id));
        }
    }
}
