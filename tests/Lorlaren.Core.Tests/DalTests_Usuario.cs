/*
 * Round-trip tests for the user DAL and for the DALs that tie a user to companies, modules and
 * access levels. Each test saves a user through UsuarioDal first, because the other three DALs
 * take the saved Usuario. It then writes links, reads them back and removes them.
 */
using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Core.Tests
{
    [Collection("Database")]
    public sealed class DalTests_Usuario
    {
        readonly DatabaseFixture _db;
        public DalTests_Usuario(DatabaseFixture db) { _db = db; }

        [Fact]
        public void UsuarioDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new UsuarioDal(cx);
            // BotoesDesktop is saved in the order 3, 1 and must come back in that order; the
            // seller is the scenario's customer.
            var u = new Usuario { Nome = CenarioEz.Unico("Operador"), Vendedor = b.Cliente, BotoesDesktop = new[] { 3, 1 }, EmailConfiguracao = new EmailConfiguracao { Smtp = "smtp", Porta = 25 } };
            dal.Salvar(u);
            // The password is written by its own call after Salvar; the load below must give back
            // exactly the string passed.
            dal.AlterarSenha(u, "hash");
            // This company link is what fills lido.Empresas on load.
            new UsuarioEmpresaDal(cx).Salvar(u, b.Empresa.Id);

            var lido = dal.Carregar(u.Id);
            Assert.Equal("hash", lido.Senha);
            Assert.Equal(new[] { 3, 1 }, lido.BotoesDesktop);
            Assert.Equal(b.Cliente.RazaoSocial, lido.Vendedor.RazaoSocial);
            Assert.Equal(new[] { b.Empresa.Id }, lido.Empresas);
            // Loading by name must still find the user when the name is given in upper case.
            Assert.Equal(u.Id, dal.Carregar(u.Nome.ToUpper()).Id);
            // The Grade list must carry the seller's NomeFantasia.
            Assert.Equal(b.Cliente.NomeFantasia, Assert.Single(dal.Listar(u.Nome, AtivoInativo.Ativo, CargaBusca.Grade)).Vendedor.NomeFantasia);

            dal.Excluir(u.Id);
            Assert.Null(dal.Carregar(u.Id));
        }

        [Fact]
        public void UsuarioEmpresaDal_SalvaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var u = new Usuario { Nome = CenarioEz.Unico("Filial") };
            new UsuarioDal(cx).Salvar(u);
            var dal = new UsuarioEmpresaDal(cx);
            dal.Salvar(u, b.Empresa.Id);
            // Saving the same user-company pair twice must leave one link: the list holds the
            // company Id once.
            dal.Salvar(u, b.Empresa.Id);

            Assert.Equal(new[] { b.Empresa.Id }, dal.Listar(u));

            dal.Excluir(u, b.Empresa.Id);
            Assert.Empty(dal.Listar(u));
        }

        [Fact]
        public void UsuarioModuloDal_SalvaListaExclui()
        {
            CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var u = new Usuario { Nome = CenarioEz.Unico("Modulos") };
            new UsuarioDal(cx).Salvar(u);
            var dal = new UsuarioModuloDal(cx);
            dal.Salvar(u, Modulo.Financeiro);
            dal.Salvar(u, Modulo.ComercialCompra);

            // The list is sorted by enum value before the compare, so the test does not rely on
            // the order the DAL returns.
            Assert.Equal(new[] { Modulo.ComercialCompra, Modulo.Financeiro }, dal.Listar(u).OrderBy(x => x));

            dal.Excluir(u, Modulo.Financeiro);
            // Removing one module must leave the other.
            Assert.Equal(Modulo.ComercialCompra, Assert.Single(dal.Listar(u)));
        }

        [Fact]
        public void NivelAcessoDal_SalvaListaExclui()
        {
            CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var u = new Usuario { Nome = CenarioEz.Unico("Niveis") };
            new UsuarioDal(cx).Salvar(u);
            var dal = new NivelAcessoDal(cx);
            // The level is given its Id, 101, directly; Salvar links it to the user, and the list
            // gives it back under that Id.
            var nivel = new NivelAcesso { Id = 101, Descricao = "Cancelar vendas" };
            dal.Salvar(u, nivel);

            Assert.Equal(101, Assert.Single(dal.Listar(u)).Id);

            dal.Excluir(u, nivel);
            Assert.Empty(dal.Listar(u));
        }
    }
}
