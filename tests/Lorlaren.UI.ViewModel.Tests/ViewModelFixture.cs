using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Input;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.UI.ViewModel;
using Newtonsoft.Json;
using Xunit;

namespace Lorlaren.UI.ViewModel.Tests
{
    /// <summary>
    /// Starts the way the program does: configuracao.json into ConfiguracaoLocal and its
    /// ConexaoConfiguracao, Configuracao loaded; with no company yet the company is registered
    /// through Empresa_ViewModel (the start window), and the user logs in through Login_ViewModel
    /// as the first login does, with the sysadmin rule. Then the test company gets a city, a
    /// depot and the product and person basics the screens need.
    /// </summary>
    public sealed class ViewModelFixture
    {
        public Empresa Empresa { get; private set; }
        public Cidade Cidade { get; private set; }
        public Deposito Deposito { get; private set; }
        public UnidadeMedida Unidade { get; private set; }
        public Departamento Departamento { get; private set; }
        public GrupoProduto Grupo { get; private set; }
        public TabelaFiscal TabelaFiscal { get; private set; }
        public FormaCobranca Forma { get; private set; }
        public CondicaoPagamento Condicao { get; private set; }
        public PlanoConta Plano { get; private set; }
        public Pessoa Consumidor { get; private set; }

        [ModuleInitializer]
        internal static void Switches()
        {
            AppContext.SetSwitch("Npgsql.EnableStoredProcedureCompatMode", true);
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        }

        public ViewModelFixture()
        {
            // The program runs in Brazilian Portuguese (App.xaml.cs).
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("pt-BR");
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("pt-BR");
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
                Cidade = new CidadeDal(cx).CarregarIbge(3550308);
            if (Cidade == null)
            {
                // Before anyone logs in there is no company for the log, so the start writes
                // without logs, as the start window does for the first company.
                Cidade = new Cidade { Nome = "São Paulo", Uf = UnidadeFederativa.SP, Ibge = 3550308 };
                using (var cx = new Conexao { DesativarLogs = true }) new CidadeDal(cx).Salvar(Cidade);
            }

            // With no company the start window registers one before anyone logs in.
            bool semEmpresa;
            using (var cx = new Conexao())
                semEmpresa = !new EmpresaDal(cx).Listar(AtivoInativo.Ativo, CargaBusca.Simples).Any();
            Empresa primeira = null;
            if (semEmpresa)
                primeira = SalvarEmpresa(NovaEmpresa());
            else
                using (var cx = new Conexao())
                    primeira = new EmpresaDal(cx).Listar(AtivoInativo.Ativo, CargaBusca.Simples).First(e => e.Cnpj?.Length == 14);
            Login(primeira);

            // The tests work in a company of their own, logged in there.
            Empresa = primeira.RazaoSocial.StartsWith("VM ") && semEmpresa ? primeira : SalvarEmpresa(NovaEmpresa());
            Login(Empresa);

            using (var cx = new Conexao())
            {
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
                Forma = new FormaCobranca { Nome = Unico("Forma"), Status = AtivoInativo.Ativo, IsAVista = true };
                new FormaCobrancaDal(cx).Salvar(Forma);
                Condicao = new CondicaoPagamento { Nome = Unico("Condicao"), Parcelas = "0" };
                new CondicaoPagamentoDal(cx).Salvar(Condicao);
                Plano = new PlanoConta { Numero = "9.8", Nome = Unico("Plano"), IsMovimentacao = true };
                new PlanoContaDal(cx).Salvar(Plano);
            }

            // Configurações Gerais: the sale defaults (consumer client, cash payment) and the
            // chart account of the sales receivables.
            Consumidor = NovoCliente();
            var configuracao = new Configuracao_ViewModel();
            Comando.Ok(configuracao, configuracao.InicializarCommand);
            configuracao.ConfiguracaoSelecionada.ConfiguracaoVenda.ClienteConsumidor = Consumidor;
            configuracao.ConfiguracaoSelecionada.ConfiguracaoVenda.FormaCobrancaVenda = Forma;
            configuracao.ConfiguracaoSelecionada.ConfiguracaoVenda.CondicaoPagamentoVenda = Condicao;
            configuracao.ConfiguracaoSelecionada.ConfiguracaoFinanceiro.PlanoContasVenda = Plano;
            Comando.Ok(configuracao, configuracao.SalvarCommand);
        }

        Empresa NovaEmpresa() => new Empresa
        {
            RazaoSocial = Unico("VM Empresa"), NomeFantasia = Unico("VM Loja"), Cnpj = "11222333000181",
            EnderecoCidade = Cidade, Status = AtivoInativo.Ativo,
        };

        static Empresa SalvarEmpresa(Empresa empresa)
        {
            var vm = new Empresa_ViewModel { EmpresaSelecionada = empresa };
            Comando.Executar(vm, vm.SalvarCommand);
            Assert.True(vm.Sucesso, vm.RespostaComando);
            return vm.EmpresaSelecionada;
        }

        /// <summary>
        /// The first login is the sysadmin one: its password is worked out from the company's CNPJ
        /// and the date and time, as Login_ViewModel checks it. A minute turning over between the
        /// two is retried once.
        /// </summary>
        public static Login_ViewModel Login(Empresa empresa)
        {
            for (int tentativa = 0; ; tentativa++)
            {
                var vm = new Login_ViewModel { EmpresaSelecionada = empresa, UsuarioSelecionado = new Usuario { Nome = "sysadmin" }, SenhaInformada = SenhaSysadmin(empresa.Cnpj) };
                Comando.Executar(vm, vm.LoginCommand);
                if (vm.Sucesso || tentativa > 0) return vm;
            }
        }

        public static string SenhaSysadmin(string cnpj)
        {
            var agora = DateTime.Now;
            int baseSenha = agora.Year % 100 + agora.Month + agora.Day + agora.Hour + agora.Minute;
            return (baseSenha * int.Parse(cnpj.Substring(0, 2)) + baseSenha * int.Parse(cnpj.Substring(12, 2))).ToString();
        }

        public Produto NovoProduto(decimal estoque = 0, bool fornecedor = false)
        {
            var p = new Produto
            {
                Nome = Unico("Produto"), UnidadeMedida = Unidade, Departamento = Departamento, GrupoProduto = Grupo, TabelaFiscal = TabelaFiscal,
                Barras = Guid.NewGuid().ToString("N").Substring(0, 13), VendaValor = 10m, CustoFinal = 6m, MultiploVenda = 1, Status = StatusProduto.Ativo, Ncm = "32081010",
            };
            if (fornecedor)
                p.Fornecedores = new System.Collections.Generic.List<ProdutoFornecedor> { new ProdutoFornecedor { Fornecedor = NovaPessoa(fornecedor: true), CodigoFornecedor = Unico("F"), UnidadeMedida = Unidade, MultiploCompra = 1, ConversaoUnidade = 1 } };
            using (var cx = new Conexao())
            {
                new ProdutoDal(cx).Salvar(p);
                foreach (var pf in p.Fornecedores ?? new System.Collections.Generic.List<ProdutoFornecedor>())
                {
                    pf.Produto = p;
                    new ProdutoFornecedorDal(cx).Salvar(pf);
                }
                if (estoque != 0)
                {
                    cx.StartTransaction();
                    EstoqueMovimentacaoBll.Salvar(new EstoqueMovimentacao
                    {
                        IdEmpresa = Empresa.Id, Usuario = Sessao.Current.Acesso.Usuario, Deposito = Deposito, Produto = p,
                        Origem = "Teste", Operacao = "Entrada", Id1 = 1, Estoque = estoque, Descricao = "Entrada",
                    }, cx);
                    cx.Commit();
                }
            }
            return p;
        }

        public Pessoa NovaPessoa(bool fornecedor = false)
        {
            var p = new Pessoa { RazaoSocial = Unico("Pessoa"), NomeFantasia = Unico("Pessoa"), IsCliente = true, IsVendedor = true, IsFornecedor = fornecedor, Status = StatusPessoa.Ativo };
            using (var cx = new Conexao()) new PessoaDal(cx).Salvar(p);
            return p;
        }

        /// <summary>Writes reference data that the program ships and no screen registers.</summary>
        public static void Sql(string sql, params object[] valores)
        {
            using (var cn = new Npgsql.NpgsqlConnection($"Host={Env("LORLAREN_DB_HOST", "127.0.0.1")};Port={Env("LORLAREN_DB_PORT", "5432")};Username={Env("LORLAREN_DB_USER", "postgres")};Password={Env("LORLAREN_DB_PASSWORD", "postgres")};Database={Env("LORLAREN_DB_NAME", "lorlaren_test")}"))
            {
                cn.Open();
                using (var cmd = new Npgsql.NpgsqlCommand(sql, cn))
                {
                    for (int i = 0; i < valores.Length; i++) cmd.Parameters.AddWithValue("p" + i, valores[i]);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>An active client, also a seller, with a delivery address.</summary>
        public Pessoa NovoCliente()
        {
            var p = NovaPessoa();
            using (var cx = new Conexao())
            {
                var endereco = new PessoaEndereco { IdPessoa = p.Id, Tipo = TipoEndereco.Entrega, IsValidado = true, Endereco = new Endereco { Logradouro = "Rua A", Numero = "1", Bairro = "Centro", Cep = "01001000", Cidade = Cidade } };
                new PessoaEnderecoDal(cx).Salvar(endereco);
                return new PessoaDal(cx).Carregar(p.Id);
            }
        }

        public static string Unico(string prefixo) => prefixo + " " + Guid.NewGuid().ToString("N").Substring(0, 10);

        static string Env(string nome, string padrao) => Environment.GetEnvironmentVariable(nome) ?? padrao;
    }

    /// <summary>
    /// Runs a command the way the windows do and waits for the view model's DepoisExecutarComando,
    /// which every command raises when its worker task ends.
    /// </summary>
    public static class Comando
    {
        public static void Executar(Base_ViewModel vm, ICommand comando, object parametro = null)
        {
            using (var fim = new ManualResetEventSlim())
            {
                EventHandler<EventArgs> depois = (s, e) => fim.Set();
                vm.DepoisExecutarComando += depois;
                try
                {
                    comando.Execute(parametro);
                    Assert.True(fim.Wait(TimeSpan.FromSeconds(60)), "O comando não terminou");
                }
                finally
                {
                    vm.DepoisExecutarComando -= depois;
                }
            }
        }

        /// <summary>Runs the command and checks that it succeeded.</summary>
        public static void Ok(Base_ViewModel vm, ICommand comando, object parametro = null)
        {
            Executar(vm, comando, parametro);
            Assert.True(vm.Sucesso, vm.RespostaComando);
        }

        /// <summary>
        /// Runs the command and checks that it was refused with a message containing the text.
        /// Permission checks run before the before-event that resets Sucesso, so only the
        /// message tells a refusal there.
        /// </summary>
        public static void Falha(Base_ViewModel vm, ICommand comando, string texto, object parametro = null)
        {
            Executar(vm, comando, parametro);
            Assert.Contains(texto, vm.RespostaComando ?? string.Empty);
        }
    }

    [CollectionDefinition("ViewModel")]
    public sealed class ViewModelCollection : ICollectionFixture<ViewModelFixture> { }
}
