/*
 * A shared xUnit collection fixture: xUnit builds it once for every class marked
 * [Collection("Database")], and those classes reuse its rows. The module initializer sets the
 * Npgsql switches and the pt-BR culture before any test code runs. Names come from Unico, so runs
 * against a database that is not cleared do not collide. The helper methods add products, payment
 * conditions and stock entries on a connection the caller supplies. Log's current company and user
 * are switched to the saved ones once those rows exist.
 */
using System;
using System.Runtime.CompilerServices;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Newtonsoft.Json;
using Xunit;

namespace Lorlaren.Business.Tests
{
    /// <summary>
    /// Starts the way the program does: configuracao.json is read into ConfiguracaoLocal, its
    /// ConexaoConfiguracao becomes the current one and ConfiguracaoBll loads Configuracao.Current.
    /// Then it registers a company, a user with that company, a depot and the sale's basics, and
    /// logs the user in through Sessao as the login window does.
    /// </summary>
    public sealed class DatabaseFixture
    {
        /// <summary>
        /// Filled only by the constructor; the tests read these properties as the base data for the
        /// run.
        /// </summary>
        public Cidade Cidade { get; private set; }
        public Empresa Empresa { get; private set; }
        public Usuario Usuario { get; private set; }
        public Deposito Deposito { get; private set; }
        public UnidadeMedida Unidade { get; private set; }
        public Departamento Departamento { get; private set; }
        public GrupoProduto Grupo { get; private set; }
        public TabelaFiscal TabelaFiscal { get; private set; }
        public Pessoa Cliente { get; private set; }
        public FormaCobranca Forma { get; private set; }
        public PlanoConta Plano { get; private set; }
        public Acesso Acesso { get; private set; }

        /// <summary>The program writes its timestamps the Npgsql 5 way, as the Core tests set it.</summary>
        [ModuleInitializer]
        internal static void Switches()
        {
            // These are Npgsql's own AppContext switch names, set before the first connection is
            // opened.
            AppContext.SetSwitch("Npgsql.EnableStoredProcedureCompatMode", true);
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
            // pt-BR makes decimals use a comma, and the validation messages the tests compare
            // depend on that, for example "2,0000".
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("pt-BR");
        }

        public static string ConfiguracaoJson() => "{ \"ConexaoConfiguracao\": {" +
            "\"ModeloDatabase\": 0," +
            $"\"Servidor\": \"{Env("LORLAREN_DB_HOST", "127.0.0.1")}\"," +
            $"\"Porta\": {Env("LORLAREN_DB_PORT", "5432")}," +
            $"\"Usuario\": \"{Env("LORLAREN_DB_USER", "postgres")}\"," +
            $"\"Senha\": \"{Env("LORLAREN_DB_PASSWORD", "postgres")}\"," +
            $"\"Banco\": \"{Env("LORLAREN_DB_NAME", "lorlaren_test")}\"," +
            "\"PoolConexao\": true } }";

        public DatabaseFixture()
        {
            // The order matters: ConfiguracaoLocal first, then its connection becomes current,
            // then Carregar, which uses that connection.
            ConfiguracaoLocal.Current = JsonConvert.DeserializeObject<ConfiguracaoLocal>(ConfiguracaoJson());
            ConexaoConfiguracao.Current = ConfiguracaoLocal.Current.ConexaoConfiguracao;
            ConfiguracaoBll.Carregar(Configuracao.Current);

            using (var cx = new Conexao())
            {
                // Log gets an empty company and user until the real ones are saved below; the real
                // ones replace them right after.
                Log.EmpresaAtual = new Empresa();
                Log.UsuarioAtual = new Usuario();
                Cidade = new Cidade { Nome = Unico("Cidade"), Uf = UnidadeFederativa.SP, Ibge = 3550308 };
                new CidadeDal(cx).Salvar(Cidade);
                Empresa = new Empresa { RazaoSocial = Unico("Empresa"), NomeFantasia = Unico("Loja"), Cnpj = "11222333000181", EnderecoCidade = Cidade };
                new EmpresaDal(cx).Salvar(Empresa);
                Usuario = new Usuario { Nome = Unico("Usuario") };
                // The company id goes into the user's list before the user is saved.
                // UsuarioEmpresaDal then writes the link row.
                Usuario.Empresas.Add(Empresa.Id);
                new UsuarioDal(cx).Salvar(Usuario);
                new UsuarioEmpresaDal(cx).Salvar(Usuario, Empresa.Id);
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
                Cliente = new Pessoa { RazaoSocial = Unico("Cliente"), NomeFantasia = Unico("Cliente"), IsCliente = true, IsVendedor = true };
                new PessoaDal(cx).Salvar(Cliente);
                Forma = new FormaCobranca { Nome = Unico("Forma"), Status = AtivoInativo.Ativo };
                new FormaCobrancaDal(cx).Salvar(Forma);
                Plano = new PlanoConta { Numero = "9.9", Nome = Unico("Plano"), IsMovimentacao = true };
                new PlanoContaDal(cx).Salvar(Plano);

                // The user is read back from the database, not reused from memory. The access
                // record carries the app version from Configuracao.Current.
                Acesso = new Acesso { Usuario = new UsuarioDal(cx).Carregar(Usuario.Id), Empresa = Empresa, NomeMaquina = Environment.MachineName, Versao = Configuracao.Current.VersaoApp };
                new AcessoDal(cx).Salvar(Acesso);
            }
            // The login happens after the connection is disposed, using the saved Acesso.
            Sessao.Login(Acesso);
        }

        /// <summary>
        /// Each product gets a 13-character barcode cut from a new Guid, sale value 10 and final
        /// cost 6. possuiLote and multiplo let the validation tests ask for a lot or a sale
        /// multiple.
        /// </summary>
        public Produto NovoProduto(Conexao cx, bool possuiLote = false, decimal multiplo = 1)
        {
            var p = new Produto
            {
                Nome = Unico("Produto"),
                UnidadeMedida = Unidade,
                Departamento = Departamento,
                GrupoProduto = Grupo,
                TabelaFiscal = TabelaFiscal,
                Barras = Guid.NewGuid().ToString("N").Substring(0, 13),
                VendaValor = 10m,
                CustoFinal = 6m,
                PossuiLote = possuiLote,
                MultiploVenda = multiplo,
            };
            new ProdutoDal(cx).Salvar(p);
            return p;
        }

        /// <summary>
        /// parcelas is stored as given.
        /// </summary>
        public CondicaoPagamento NovaCondicao(Conexao cx, string parcelas, decimal juros = 0)
        {
            var c = new CondicaoPagamento { Nome = Unico("Condicao"), Parcelas = parcelas, Juros = juros };
            new CondicaoPagamentoDal(cx).Salvar(c);
            return c;
        }

        /// <summary>Puts stock in through the Bll, as an entry of goods does.</summary>
        public void Entrada(Conexao cx, Produto produto, decimal quantidade, Deposito deposito = null, string lote = null)
        {
            // Entrada starts and commits its own transaction on cx, so the caller must not already
            // have one open on it.
            cx.StartTransaction();
            EstoqueMovimentacaoBll.Salvar(new EstoqueMovimentacao
            {
                IdEmpresa = Empresa.Id, Usuario = Usuario, Deposito = deposito ?? Deposito, Produto = produto, Lote = lote,
                Origem = "Teste", Operacao = "Entrada", Id1 = 1, Estoque = quantidade, Descricao = "Entrada",
            }, cx);
            cx.Commit();
        }

        /// <summary>
        /// Gives the prefix, a space and 10 hex characters of a new Guid, for example "Grupo
        /// 3f9a0c1b2d".
        /// </summary>
        public static string Unico(string prefixo) => prefixo + " " + Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>
        /// The default is used only when the variable is unset; a variable that is set but empty is
        /// passed on as the empty string.
        /// </summary>
        static string Env(string nome, string padrao) => Environment.GetEnvironmentVariable(nome) ?? padrao;
    }

    /// <summary>
    /// Links the "Database" collection name to DatabaseFixture, so the classes that use it share
    /// one instance.
    /// </summary>
    [CollectionDefinition("Database")]
    public sealed class DatabaseCollection : ICollectionFixture<DatabaseFixture> { }
}
