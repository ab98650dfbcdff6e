/*
 * Builds one shared set of reference rows the first time any test asks for it: a city, a company,
 * a user, a deposit, the product catalogue pieces, a person, and billing and account rows. Every
 * later caller in the process gets the same instance. Each test opens its own connection and saves
 * fresh rows that point at the shared ones, and names from Unico keep rows of different tests
 * apart. The company tests save through a Dal and read back with Carregar or Listar. One of them
 * also deletes, then expects Carregar to return null.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Core.Tests
{
    /// <summary>
    /// Rows the E..Z Dal tests hang their data on, saved once through the project's own Dals.
    /// </summary>
    public sealed class CenarioEz
    {
        /// <summary>
        /// Lazily built shared scenario. It is only assigned after Criar finishes, so a failure in
        /// Criar leaves it null and the next caller tries again.
        /// </summary>
        static CenarioEz _atual;
        /// <summary>
        /// Guards the check-and-create in Obter so that tests running at once build the scenario
        /// only once.
        /// </summary>
        static readonly object _trava = new object();

        public Cidade Cidade { get; private set; }
        public Empresa Empresa { get; private set; }
        public Usuario Usuario { get; private set; }
        public Deposito Deposito { get; private set; }
        public Departamento Departamento { get; private set; }
        public UnidadeMedida Unidade { get; private set; }
        public GrupoProduto Grupo { get; private set; }
        public TabelaFiscal TabelaFiscal { get; private set; }
        public Produto Produto { get; private set; }
        public Pessoa Cliente { get; private set; }
        public FormaCobranca Forma { get; private set; }
        public PlanoConta Plano { get; private set; }
        public CondicaoPagamento Condicao { get; private set; }
        public CentroCusto Centro { get; private set; }

        /// <summary>A name no other test uses. Letters only: name searches also match digits against ids.</summary>
        public static string Unico(string prefixo) => prefixo + " " + string.Concat(Guid.NewGuid().ToByteArray().Take(10).Select(x => (char)('a' + x % 26)));

        /// <summary>
        /// Returns the shared scenario, creating its rows on first use over a connection that is
        /// disposed before returning. Log.EmpresaAtual and Log.UsuarioAtual are reassigned on every
        /// call, not just the first, so each test starts with the log context on the scenario
        /// company and user.
        /// </summary>
        public static CenarioEz Obter(DatabaseFixture db)
        {
            lock (_trava)
            {
                if (_atual == null)
                {
                    var c = new CenarioEz();
                    using (var cx = db.Abrir())
                        c.Criar(cx);
                    _atual = c;
                }
                Log.EmpresaAtual = _atual.Empresa;
                Log.UsuarioAtual = _atual.Usuario;
                return _atual;
            }
        }

        /// <summary>
        /// Saves rows in dependency order. The city comes before the company that points at it, and
        /// the company before the deposit that copies its Id. The unit, department, group and
        /// fiscal table come before NovoProduto, which reads those properties.
        /// </summary>
        void Criar(Conexao cx)
        {
            // The first rows are logged before a company and a user exist.
            Log.EmpresaAtual = new Empresa();
            Log.UsuarioAtual = new Usuario();
            Cidade = new Cidade { Nome = Unico("Cidade"), Uf = UnidadeFederativa.SP, Ibge = 3550308 };
            new CidadeDal(cx).Salvar(Cidade);
            Empresa = new Empresa { RazaoSocial = Unico("Empresa"), NomeFantasia = Unico("Loja"), Cnpj = "11222333000181", EnderecoCidade = Cidade };
            new EmpresaDal(cx).Salvar(Empresa);
            Usuario = new Usuario { Nome = Unico("Usuario") };
            new UsuarioDal(cx).Salvar(Usuario);
            // From here on the saved company and user are the log context for the remaining rows.
            Log.EmpresaAtual = Empresa;
            Log.UsuarioAtual = Usuario;
            Deposito = new Deposito { IdEmpresa = Empresa.Id, Nome = Unico("Deposito") };
            new DepositoDal(cx).Salvar(Deposito);
            Departamento = new Departamento { Nome = Unico("Departamento") };
            new DepartamentoDal(cx).Salvar(Departamento);
            Unidade = new UnidadeMedida { Sigla = "UN", Nome = Unico("Unidade") };
            new UnidadeMedidaDal(cx).Salvar(Unidade);
            Grupo = new GrupoProduto { Nome = Unico("Grupo") };
            new GrupoProdutoDal(cx).Salvar(Grupo);
            TabelaFiscal = new TabelaFiscal { Nome = Unico("Tabela") };
            new TabelaFiscalDal(cx).Salvar(TabelaFiscal);
            Produto = NovoProduto(cx, "Produto");
            Cliente = NovaPessoa(cx, "Cliente");
            Forma = new FormaCobranca { Nome = Unico("Forma"), Status = AtivoInativo.Ativo };
            new FormaCobrancaDal(cx).Salvar(Forma);
            Plano = new PlanoConta { Numero = "9.9", Nome = Unico("Plano"), IsMovimentacao = true };
            new PlanoContaDal(cx).Salvar(Plano);
            Condicao = new CondicaoPagamento { Nome = Unico("Condicao"), Parcelas = "0" };
            new CondicaoPagamentoDal(cx).Salvar(Condicao);
            Centro = new CentroCusto { Nome = Unico("Centro") };
            new CentroCustoDal(cx).Salvar(Centro);
        }

        /// <summary>
        /// Creates and saves a product tied to the scenario's unit, department, group and fiscal
        /// table, so it is only usable after Criar has set those. Barras is the first 13 of the 32
        /// hex characters of a new Guid, giving each call its own barcode text.
        /// </summary>
        public Produto NovoProduto(Conexao cx, string nome)
        {
            var p = new Produto
            {
                Nome = Unico(nome),
                UnidadeMedida = Unidade,
                Departamento = Departamento,
                GrupoProduto = Grupo,
                TabelaFiscal = TabelaFiscal,
                Barras = Guid.NewGuid().ToString("N").Substring(0, 13),
                VendaValor = 10m,
                CustoFinal = 6m,
            };
            new ProdutoDal(cx).Salvar(p);
            return p;
        }

        /// <summary>
        /// Flags the person as client, supplier and seller at once, so one row can fill any of
        /// those roles, such as Motorista in the transfer tests.
        /// </summary>
        public Pessoa NovaPessoa(Conexao cx, string nome)
        {
            var p = new Pessoa { RazaoSocial = Unico(nome), NomeFantasia = Unico(nome), IsCliente = true, IsFornecedor = true, IsVendedor = true };
            new PessoaDal(cx).Salvar(p);
            return p;
        }
    }

    /// <summary>
    /// Tests in the xUnit collection "Database" share the DatabaseFixture and are not run in
    /// parallel with one another.
    /// </summary>
    [Collection("Database")]
    public sealed class DalTests_Empresa
    {
        readonly DatabaseFixture _db;
        public DalTests_Empresa(DatabaseFixture db) { _db = db; }

        /// <summary>
        /// Round-trips a branch company with the shared person and deposit, a logo byte array and a
        /// nested e-mail configuration. Listar with CargaBusca.Grade must also fill the city name.
        /// </summary>
        [Fact]
        public void EmpresaDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new EmpresaDal(cx);
            var e = new Empresa
            {
                RazaoSocial = CenarioEz.Unico("Razao"), NomeFantasia = "Filial", Cnpj = "99888777000166", EnderecoCidade = b.Cidade,
                IsFilial = true, PessoaEmpresa = b.Cliente, DepositoPadrao = b.Deposito, LogotipoSistema = new byte[] { 1, 2, 3 },
                EmailConfiguracao = new EmailConfiguracao { Smtp = "smtp.local", Porta = 587 },
            };
            dal.Salvar(e);
            // Salvar is expected to assign the new Id to the object it was given.
            Assert.True(e.Id > 0);

            var lida = dal.Carregar(e.Id);
            Assert.Equal(e.RazaoSocial, lida.RazaoSocial);
            Assert.True(lida.IsFilial);
            Assert.Equal(b.Cliente.Id, lida.PessoaEmpresa.Id);
            Assert.Equal(b.Deposito.Id, lida.DepositoPadrao.Id);
            Assert.Equal(587, lida.EmailConfiguracao.Porta);
            Assert.Equal(new byte[] { 1, 2, 3 }, lida.LogotipoSistema);

            Assert.Contains(dal.Listar(AtivoInativo.Ativo, CargaBusca.Grade), x => x.Id == e.Id && x.EnderecoCidade.Nome == b.Cidade.Nome);

            dal.Excluir(e.Id);
            Assert.Null(dal.Carregar(e.Id));
        }

        /// <summary>
        /// Both saves use the same company, and Carregar by company is expected to return the
        /// second one's CscId.
        /// </summary>
        [Fact]
        public void EmpresaConfiguracaoDfeDal_SalvaECarrega()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new EmpresaConfiguracaoDfeDal(cx);
            dal.Salvar(new EmpresaConfiguracaoDfe { IdEmpresa = b.Empresa.Id, CscId = "000001", CscToken = "TOKEN", AplicarReformaTributaria = true });
            dal.Salvar(new EmpresaConfiguracaoDfe { IdEmpresa = b.Empresa.Id, CscId = "000002", CscToken = "TOKEN", AplicarReformaTributaria = true });

            var lida = dal.Carregar(b.Empresa);
            Assert.Equal("000002", lida.CscId);
            Assert.True(lida.AplicarReformaTributaria);
        }

        /// <summary>
        /// Only the file and password are set, so Serial is expected to come back null.
        /// </summary>
        [Fact]
        public void EmpresaDadosCertificadoDal_SalvaECarrega()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new EmpresaDadosCertificadoDal(cx);
            dal.Salvar(new EmpresaDadosCertificado { IdEmpresa = b.Empresa.Id, Arquivo = new byte[] { 9, 8 }, Senha = "segredo" });

            var lido = dal.Carregar(b.Empresa);
            Assert.Equal(new byte[] { 9, 8 }, lido.Arquivo);
            Assert.Equal("segredo", lido.Senha);
            Assert.Null(lido.Serial);
        }

        /// <summary>
        /// The accountant address is nested; after the reload only its city Id is checked.
        /// </summary>
        [Fact]
        public void EmpresaDadosSpedDal_SalvaECarrega()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new EmpresaDadosSpedDal(cx);
            dal.Salvar(new EmpresaDadosSped
            {
                IdEmpresa = b.Empresa.Id, ContadorNome = "Contador", ContadorCrc = "CRC1",
                ContadorEndereco = new Endereco { Logradouro = "Rua A", Cidade = b.Cidade },
            });

            var lido = dal.Carregar(b.Empresa);
            Assert.Equal("Contador", lido.ContadorNome);
            Assert.Equal(b.Cidade.Id, lido.ContadorEndereco.Cidade.Id);
        }
    }
}
