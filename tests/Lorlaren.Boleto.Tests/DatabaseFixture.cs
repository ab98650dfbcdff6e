/*
 * Shared setup for the test classes in the "Database" collection, which all receive one
 * DatabaseFixture instance. It loads the connection settings from the LORLAREN_DB_* variables and
 * stores a company with a certificate generated in memory, a user linked to it, a customer with an
 * address, a charging form and an account plan, then logs in through Sessao. After that it starts
 * ServidorBancos and points the bank URL variables at it. NovaFatura and NovaConta create per-test
 * rows tied to that company and customer.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using BancosServer;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Newtonsoft.Json;
using Xunit;

// The bank URLs are process-wide settings (environment variables): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lorlaren.Boleto.Tests
{
    /// <summary>
    /// Starts the way the program does (configuracao.json into ConfiguracaoLocal, ConfiguracaoBll
    /// loading Configuracao.Current, the login through Sessao), stores a company with its digital
    /// certificate and a customer, and starts the banks' stand-in on 127.0.0.1, pointing the three
    /// banks' URL settings at it as the BancosIntegracao.API tests do.
    /// </summary>
    public sealed class DatabaseFixture : IAsyncLifetime
    {
        public Empresa Empresa { get; private set; }
        public Pessoa Cliente { get; private set; }
        public Cidade Cidade { get; private set; }
        public FormaCobranca Forma { get; private set; }
        public PlanoConta Plano { get; private set; }
        /// <summary>
        /// One server lives for the whole collection, so slips registered by earlier tests remain
        /// on it.
        /// </summary>
        public ServidorBancos Servidor { get; private set; }

        [ModuleInitializer]
        internal static void Switches()
        {
            AppContext.SetSwitch("Npgsql.EnableStoredProcedureCompatMode", true);
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
            // With pt-BR as the default culture, currency and date formatting use the same culture
            // in the tests' expected messages and in the program's replies.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("pt-BR");
        }

        public async Task InitializeAsync()
        {
            // The JSON has the same shape as configuracao.json. Its connection settings become the
            // current ones before ConfiguracaoBll.Carregar runs and before the parameterless
            // Conexao below is opened.
            ConfiguracaoLocal.Current = JsonConvert.DeserializeObject<ConfiguracaoLocal>("{ \"ConexaoConfiguracao\": {" +
                "\"ModeloDatabase\": 0," +
                $"\"Servidor\": \"{Env("LORLAREN_DB_HOST", "127.0.0.1")}\"," +
                $"\"Porta\": {Env("LORLAREN_DB_PORT", "5432")}," +
                $"\"Usuario\": \"{Env("LORLAREN_DB_USER", "postgres")}\"," +
                $"\"Senha\": \"{Env("LORLAREN_DB_PASSWORD", "postgres")}\"," +
                $"\"Banco\": \"{Env("LORLAREN_DB_NAME", "lorlaren_test")}\"," +
                "\"PoolConexao\": true } }");
            ConexaoConfiguracao.Current = ConfiguracaoLocal.Current.ConexaoConfiguracao;
            ConfiguracaoBll.Carregar(Configuracao.Current);

            using (var cx = new Conexao())
            {
                // Log holds an empty company and user while the first rows are saved; they are
                // replaced by the real ones once those rows exist.
                Log.EmpresaAtual = new Empresa();
                Log.UsuarioAtual = new Usuario();
                Cidade = new Cidade { Nome = "Curitiba", Uf = UnidadeFederativa.PR, Ibge = 4106902 };
                new CidadeDal(cx).Salvar(Cidade);
                var empresa = new Empresa { RazaoSocial = Unico("Tintas Boleto"), NomeFantasia = "Loja Boleto", Cnpj = "11222333000181", EnderecoCidade = Cidade, Status = AtivoInativo.Ativo };
                new EmpresaDal(cx).Salvar(empresa);
                // The certificate is a self-signed PKCS#12 made in memory, stored as A1ArrayBytes
                // with the same password saved beside it.
                new EmpresaDadosCertificadoDal(cx).Salvar(new EmpresaDadosCertificado { IdEmpresa = empresa.Id, Tipo = TipoCertificadoDigital.A1ArrayBytes, Arquivo = Certificado("senha"), Senha = "senha" });
                // Reloaded so that Empresa carries what the DAL fills in on load, not only the
                // fields set above.
                Empresa = new EmpresaDal(cx).Carregar(empresa.Id);
                var usuario = new Usuario { Nome = Unico("Usuario") };
                usuario.Empresas.Add(Empresa.Id);
                new UsuarioDal(cx).Salvar(usuario);
                new UsuarioEmpresaDal(cx).Salvar(usuario, Empresa.Id);
                Log.EmpresaAtual = Empresa;
                Log.UsuarioAtual = usuario;

                Cliente = new Pessoa { RazaoSocial = Unico("Construtora Pagadora"), NomeFantasia = "Pagadora", Cnpj = "22333444000181", TipoPessoa = TipoPessoa.Juridica, IsCliente = true };
                new PessoaDal(cx).Salvar(Cliente);
                new PessoaEnderecoDal(cx).Salvar(new PessoaEndereco { IdPessoa = Cliente.Id, Tipo = TipoEndereco.Padrao, Endereco = new Endereco { Logradouro = "Rua XV de Novembro", Numero = "700", Bairro = "Centro", Cep = "80020310", Cidade = Cidade } });
                Forma = new FormaCobranca { Nome = Unico("Boleto"), Status = AtivoInativo.Ativo };
                new FormaCobrancaDal(cx).Salvar(Forma);
                Plano = new PlanoConta { Numero = "1.1", Nome = Unico("Vendas"), IsMovimentacao = true };
                new PlanoContaDal(cx).Salvar(Plano);

                // The Acesso records this machine and the program's version. Sessao.Login makes it
                // the current session, which NovaConta reads to grant the account permission.
                var acesso = new Acesso { Usuario = new UsuarioDal(cx).Carregar(usuario.Id), Empresa = Empresa, NomeMaquina = Environment.MachineName, Versao = Configuracao.Current.VersaoApp };
                new AcessoDal(cx).Salvar(acesso);
                Sessao.Login(acesso);
            }

            // The bank server starts only after the database setup. All four URL variables,
            // including the separate auth URL, point at it.
            Servidor = await ServidorBancos.IniciarAsync();
            foreach (var variavel in new[] { "LORLAREN_SICREDI_URL", "LORLAREN_SICOOB_URL", "LORLAREN_SICOOB_AUTH_URL", "LORLAREN_BRADESCO_URL" })
                Environment.SetEnvironmentVariable(variavel, Servidor.Url);
        }

        /// <summary>
        /// Only the server is disposed. The rows created here stay in the database, which is why
        /// names carry a unique suffix.
        /// </summary>
        public async Task DisposeAsync() => await Servidor.DisposeAsync();

        /// <summary>A receivable of the customer, saved as the Fatura window saves it.</summary>
        public Fatura NovaFatura(decimal valor, int dias = 30)
        {
            var fatura = new Fatura
            {
                Tipo = FaturaTipo.ContasReceber, IdEmpresa = Empresa.Id, Pessoa = Cliente, Lancamento = DateTimeOffset.Now, Vencimento = DateTime.Today.AddDays(dias),
                FormaCobranca = Forma, PlanoConta = Plano, Documento = "", Parcela = 1, Valor = valor
            };
            using var cx = new Conexao();
            // Saved through FaturaBll inside a transaction and reloaded after the commit, so the
            // returned Fatura has its Id and whatever the DAL fills in on load.
            cx.StartTransaction();
            FaturaBll.Salvar(fatura, cx);
            cx.Commit();
            return new FaturaDal(cx).Carregar(fatura.Id);
        }

        /// <summary>A bank account of the company, with the holder data a slip prints.</summary>
        public Conta NovaConta(int banco, Action<Conta> ajustar)
        {
            var conta = new Conta
            {
                IdEmpresa = Empresa.Id, Nome = Unico("Conta " + banco), Tipo = TipoConta.ContaBancaria, Status = AtivoInativo.Ativo, BancoNumero = banco, BancoNome = "Banco " + banco,
                TitularCnpj = Empresa.Cnpj, TitularNome = Empresa.RazaoSocial, TitularLogradouro = "Rua das Flores", TitularNumero = "10", TitularBairro = "Centro",
                TitularCep = "80010000", TitularCidade = Cidade, MostrarInstrucoesImpressao = true
            };
            // ajustar runs before the save, so the bank-specific fields the caller sets are stored
            // with the account.
            ajustar(conta);
            using var cx = new Conexao();
            new ContaDal(cx).Salvar(conta);
            // The settlements reconcile the bank movement, which the user must be allowed to do.
            new ContaPermissaoDal(cx).Salvar(new ContaPermissao { Conta = conta, Usuario = Sessao.Current.Acesso.Usuario, Listar = true, Cadastrar = true, Alterar = true, Conciliar = true });
            // Loaded with CargaBusca.Completa, so the caller gets the account together with its
            // related data.
            return new ContaDal(cx).Carregar(conta.Id, CargaBusca.Completa);
        }

        static byte[] Certificado(string senha)
        {
            using var rsa = RSA.Create(2048);
            var pedido = new CertificateRequest("CN=Lorlaren Teste", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var certificado = pedido.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            return certificado.Export(X509ContentType.Pfx, senha);
        }

        /// <summary>
        /// For example, Unico("Boleto") gives "Boleto " followed by the first eight hex digits of a
        /// new Guid, which keeps names apart across runs against the same database.
        /// </summary>
        public static string Unico(string prefixo) => prefixo + " " + Guid.NewGuid().ToString("N").Substring(0, 8);

        static string Env(string nome, string padrao) => Environment.GetEnvironmentVariable(nome) ?? padrao;
    }

    /// <summary>
    /// Binds DatabaseFixture to the "Database" collection, so every class marked
    /// [Collection("Database")] shares one instance of it.
    /// </summary>
    [CollectionDefinition("Database")]
    public sealed class DatabaseCollection : ICollectionFixture<DatabaseFixture> { }
}
