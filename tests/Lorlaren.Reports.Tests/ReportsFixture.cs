/*
 * Builds the shared state that report tests run against. It loads a connection configuration from
 * environment variables with local defaults and makes sure a São Paulo city and an active company
 * exist. It logs in as sysadmin through Login_ViewModel, registers a fresh company and logs into
 * it, then saves the deposit, unit, department, group, tax table, payment form, payment condition
 * and account plan that sales need. Tests call NovoProduto, NovaPessoa and NovaVenda to add rows
 * under that company, Executar to run view-model commands to completion, and Visualizar to render
 * a report preview and read the file back. xUnit builds one instance per collection, so the setup
 * runs once and every test in the Reports collection shares the same company and session.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Input;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.UI.ViewModel;
using Newtonsoft.Json;
using Xunit;

namespace Lorlaren.Reports.Tests
{
    /// <summary>
    /// Starts as the program does: configuracao.json into ConfiguracaoLocal, the company registered
    /// through the start screen's view model when there is none, and the sysadmin login of
    /// Login_ViewModel. The tests work in a company of their own, with the basics a sale needs.
    /// </summary>
    public sealed class ReportsFixture
    {
        public Empresa Empresa { get; }
        public Cidade Cidade { get; }
        public Deposito Deposito { get; }
        public UnidadeMedida Unidade { get; }
        public Departamento Departamento { get; }
        public GrupoProduto Grupo { get; }
        public TabelaFiscal TabelaFiscal { get; }
        public FormaCobranca Forma { get; }
        public CondicaoPagamento Condicao { get; }
        public PlanoConta Plano { get; }

        /// <summary>
        /// Runs once when the test assembly loads, so both Npgsql switches are set before the
        /// constructor creates its first Conexao.
        /// </summary>
        [ModuleInitializer]
        internal static void Switches()
        {
            AppContext.SetSwitch("Npgsql.EnableStoredProcedureCompatMode", true);
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        }

        public ReportsFixture()
        {
            // Porta is written as a bare JSON number while the other values are quoted, so
            // LORLAREN_DB_PORT must hold digits for deserialization to succeed; unset variables
            // fall back to the defaults passed to Env.
            ConfiguracaoLocal.Current = JsonConvert.DeserializeObject<ConfiguracaoLocal>("{ \"ConexaoConfiguracao\": {" +
                "\"ModeloDatabase\": 0," +
                $"\"Servidor\": \"{Env("LORLAREN_DB_HOST", "127.0.0.1")}\"," +
                $"\"Porta\": {Env("LORLAREN_DB_PORT", "5432")}," +
                $"\"Usuario\": \"{Env("LORLAREN_DB_USER", "postgres")}\"," +
                $"\"Senha\": \"{Env("LORLAREN_DB_PASSWORD", "postgres")}\"," +
                $"\"Banco\": \"{Env("LORLAREN_DB_NAME", "lorlaren_test")}\"," +
                "\"PoolConexao\": true } }");
            // Assigned before any Conexao is created below.
            ConexaoConfiguracao.Current = ConfiguracaoLocal.Current.ConexaoConfiguracao;
            ConfiguracaoBll.Carregar(Configuracao.Current);
            // Previews are prepared into the session's temp folder.
            Directory.CreateDirectory(Sessao.Current.Temp);

            // The city is looked up by its IBGE code first, so repeated runs against the same
            // database reuse one row and only a database without it gets the one created below.
            using (var cx = new Conexao())
                Cidade = new CidadeDal(cx).CarregarIbge(3550308);
            if (Cidade == null)
            {
                Cidade = new Cidade { Nome = "São Paulo", Uf = UnidadeFederativa.SP, Ibge = 3550308 };
                using (var cx = new Conexao { DesativarLogs = true }) new CidadeDal(cx).Salvar(Cidade);
            }

            // Only companies with a 14-character CNPJ qualify, because Login reads CNPJ characters
            // 0-1 and 12-13 to build the password; when none is found, one is registered through
            // the view model.
            Empresa primeira;
            using (var cx = new Conexao())
                primeira = new EmpresaDal(cx).Listar(AtivoInativo.Ativo, CargaBusca.Simples).FirstOrDefault(e => e.Cnpj?.Length == 14);
            if (primeira == null)
                primeira = SalvarEmpresa(NovaEmpresa());
            // The test company is registered while logged into an existing one, and then the
            // session switches to the new company.
            Login(primeira);
            Empresa = SalvarEmpresa(NovaEmpresa());
            Login(Empresa);

            // Every name goes through Unico, so each run adds distinct rows; Plano keeps the fixed
            // number 9.7 on every run.
            using (var cx = new Conexao())
            {
                Deposito = new Deposito { IdEmpresa = Empresa.Id, Nome = Unico("Deposito") };
                new DepositoDal(cx).Salvar(Deposito);
                Unidade = new UnidadeMedida { Sigla = "UN", Nome = Unico("Unidade") };
                new UnidadeMedidaDal(cx).Salvar(Unidade);
                Departamento = new Departamento { Nome = Unico("Departamento") };
                new DepartamentoDal(cx).Salvar(Departamento);
                Grupo = new GrupoProduto { Nome = Unico("Grupo") };
                new GrupoProdutoDal(cx).Salvar(Grupo);
                TabelaFiscal = new TabelaFiscal { Nome = Unico("Tabela") };
                new TabelaFiscalDal(cx).Salvar(TabelaFiscal);
                Forma = new FormaCobranca { Nome = Unico("Forma"), Status = AtivoInativo.Ativo };
                new FormaCobrancaDal(cx).Salvar(Forma);
                Condicao = new CondicaoPagamento { Nome = Unico("Condicao"), Parcelas = "0" };
                new CondicaoPagamentoDal(cx).Salvar(Condicao);
                Plano = new PlanoConta { Numero = "9.7", Nome = Unico("Plano"), IsMovimentacao = true };
                new PlanoContaDal(cx).Salvar(Plano);
            }
        }

        /// <summary>
        /// Every company built here gets the same CNPJ, so Login's password always uses its digit
        /// pairs 11 (positions 0-1) and 81 (positions 12-13).
        /// </summary>
        Empresa NovaEmpresa() => new Empresa
        {
            RazaoSocial = Unico("Rel Empresa"), NomeFantasia = Unico("Rel Loja"), Cnpj = "11222333000181",
            EnderecoCidade = Cidade, EnderecoLogradouro = "Rua A", EnderecoNumero = "1", Status = AtivoInativo.Ativo,
        };

        /// <summary>
        /// Saves through Empresa_ViewModel's SalvarCommand as the registration screen does and
        /// fails with the view model's message when Sucesso is false; the company is read back from
        /// EmpresaSelecionada after the command.
        /// </summary>
        static Empresa SalvarEmpresa(Empresa empresa)
        {
            var vm = new Empresa_ViewModel { EmpresaSelecionada = empresa };
            Executar(vm, vm.SalvarCommand);
            Assert.True(vm.Sucesso, vm.RespostaComando);
            return vm.EmpresaSelecionada;
        }

        /// <summary>
        /// The sysadmin password is worked out from the company's CNPJ and the date and time, as
        /// Login_ViewModel checks it; a minute turning over between the two is retried once.
        /// </summary>
        static void Login(Empresa empresa)
        {
            // Worked example: with two-digit year 24, month 3, day 5 and time 9:30 the base is 24
            // + 3 + 5 + 9 + 30 = 71, and with CNPJ 11222333000181 the password is 71 × 11 + 71 ×
            // 81 = 6532. The time is read again on each attempt, and the second attempt's result
            // is asserted whatever it is.
            for (int tentativa = 0; ; tentativa++)
            {
                var agora = DateTime.Now;
                int baseSenha = agora.Year % 100 + agora.Month + agora.Day + agora.Hour + agora.Minute;
                string senha = (baseSenha * int.Parse(empresa.Cnpj.Substring(0, 2)) + baseSenha * int.Parse(empresa.Cnpj.Substring(12, 2))).ToString();
                var vm = new Login_ViewModel { EmpresaSelecionada = empresa, UsuarioSelecionado = new Usuario { Nome = "sysadmin" }, SenhaInformada = senha };
                Executar(vm, vm.LoginCommand);
                if (vm.Sucesso || tentativa > 0)
                {
                    Assert.True(vm.Sucesso, vm.RespostaComando);
                    return;
                }
            }
        }

        /// <summary>Runs a command as the windows do and waits for DepoisExecutarComando.</summary>
        public static void Executar(Base_ViewModel vm, ICommand comando, object parametro = null)
        {
            using (var fim = new ManualResetEventSlim())
            {
                // The handler is attached before Execute, so a command that finishes synchronously
                // still sets the event; Wait fails the test if DepoisExecutarComando has not fired
                // within 60 seconds.
                EventHandler<EventArgs> depois = (s, e) => fim.Set();
                vm.DepoisExecutarComando += depois;
                try
                {
                    comando.Execute(parametro);
                    Assert.True(fim.Wait(TimeSpan.FromSeconds(60)), "O comando não terminou");
                }
                finally
                {
                    // Detached in finally, so a failed or timed-out command leaves no handler
                    // pointing at the disposed event.
                    vm.DepoisExecutarComando -= depois;
                }
            }
        }

        /// <summary>
        /// Each product gets a unique name and a barcode of 13 hex characters from a new GUID; it
        /// sells at 10 with a final cost of 6, matching the unit price and cost NovaVenda uses.
        /// </summary>
        public Produto NovoProduto(decimal estoqueMinimo = 0)
        {
            var p = new Produto
            {
                Nome = Unico("Produto"), UnidadeMedida = Unidade, Departamento = Departamento, GrupoProduto = Grupo, TabelaFiscal = TabelaFiscal, Barras = Guid.NewGuid().ToString("N").Substring(0, 13),
                VendaValor = 10m, CustoFinal = 6m, MultiploVenda = 1, Status = StatusProduto.Ativo, TipoProduto = TipoProduto.Produto, EstoqueMinimo = estoqueMinimo,
            };
            using (var cx = new Conexao()) new ProdutoDal(cx).Salvar(p);
            return p;
        }

        public Pessoa NovaPessoa()
        {
            // Flagged as client, seller and supplier at once so one person can fill any of those
            // roles; only the names vary between calls.
            var p = new Pessoa { RazaoSocial = Unico("Pessoa"), NomeFantasia = Unico("Pessoa"), Cnpj = "52998224725", IsCliente = true, IsVendedor = true, IsFornecedor = true, Status = StatusPessoa.Ativo };
            using (var cx = new Conexao()) new PessoaDal(cx).Salvar(p);
            return p;
        }

        /// <summary>A sale of the test company, today, with one item per quantity given.</summary>
        public Venda NovaVenda(Pessoa cliente, Produto produto, params decimal[] quantidades)
        {
            using (var cx = new Conexao())
            {
                var v = new Venda
                {
                    IdEmpresa = Empresa.Id, Tipo = TipoVenda.Venda, DataHora = DateTimeOffset.Now, Cliente = cliente,
                    FormaCobranca = Forma, CondicaoPagamento = Condicao, PrevisaoEntrega = DateTime.Today.AddDays(2),
                };
                // The sale is saved before its items so each VendaItem references a stored Venda;
                // NovaVenda(c, p, 2, 3) yields two items of 2 and 3 units at 10 each, and no
                // quantities yield a sale without items.
                new VendaDal(cx).Salvar(v);
                foreach (var q in quantidades)
                    new VendaItemDal(cx).Salvar(new VendaItem { Venda = v, Produto = produto, UnidadeMedida = Unidade, Deposito = Deposito, Quantidade = q, ValorUnitario = 10, CustoCadastro = 6 });
                return v;
            }
        }

        /// <summary>Runs a report as a preview and returns the prepared file's lines.</summary>
        public static string[] Visualizar<T>(T rpt, Action<T> imprimir) where T : ReportBase
        {
            // Acao is set before imprimir runs and PathPrepared is read only afterwards, so the
            // lambda must produce the prepared file; T keeps the report's own type so the lambda
            // can call its specific print method.
            rpt.Acao = AcaoRelatorio.Visualizar;
            imprimir(rpt);
            return File.ReadAllLines(rpt.PathPrepared);
        }

        /// <summary>
        /// Appends a space and 10 hex characters of a new GUID; for example, Unico("Grupo") gives
        /// "Grupo " followed by ten characters from 0-9a-f.
        /// </summary>
        public static string Unico(string prefixo) => prefixo + " " + Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>
        /// Returns padrao only when the variable is not defined.
        /// </summary>
        static string Env(string nome, string padrao) => Environment.GetEnvironmentVariable(nome) ?? padrao;
    }

    /// <summary>
    /// xUnit builds one ReportsFixture for all test classes marked [Collection("Reports")], so the
    /// database setup and login run once and tests in that collection run one after another.
    /// </summary>
    [CollectionDefinition("Reports")]
    public sealed class ReportsCollection : ICollectionFixture<ReportsFixture> { }
}
