/*
 * Prepares one environment shared by every test in the "Dfe" collection, in a fixed order. First
 * come the connection settings from JSON and the configuration loaded from the database. Then the
 * SefazServer.Servidor is started and its URL published. Last, the companies, user session,
 * customer, fiscal rules and product are saved through the DALs. The saved objects are kept in
 * properties that NovaVenda combines into an invoiced sale, and Dispose stops the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Newtonsoft.Json;
using Xunit;

namespace Lorlaren.DFe.Tests
{
    /// <summary>
    /// Starts the way the program does (configuracao.json into ConfiguracaoLocal, Configuracao from the
    /// database, a user logged in through Sessao) in homologation, with the SEFAZ stand-in server running
    /// and LORLAREN_SEFAZ_URL pointing at it. Registers the issuing company (Id 1, the company the sale's
    /// NF-e is made for) with a test certificate, a customer that is also a company of the database (to read
    /// its documents by NSU), and a product with its fiscal rules.
    /// </summary>
    public sealed class DfeFixture : IDisposable
    {
        public SefazServer.Servidor Sefaz { get; }
        public Empresa Emitente { get; private set; }
        public Empresa EmpresaCliente { get; private set; }
        public Pessoa Cliente { get; private set; }
        public Produto Produto { get; private set; }
        public Deposito Deposito { get; private set; }
        public FormaCobranca Forma { get; private set; }
        public CondicaoPagamento Condicao { get; private set; }

        /// <summary>
        /// Runs when the test module is loaded, ahead of any fixture or test, so Npgsql sees these
        /// switches before its first connection.
        /// </summary>
        [ModuleInitializer]
        internal static void Switches()
        {
            AppContext.SetSwitch("Npgsql.EnableStoredProcedureCompatMode", true);
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        }

        public DfeFixture()
        {
            // Production is off in ConfiguracaoDfe; the nested ConexaoConfiguracao carries the
            // same environment-driven values as the core tests' DatabaseFixture.
            ConfiguracaoLocal.Current = JsonConvert.DeserializeObject<ConfiguracaoLocal>("{ \"ConexaoConfiguracao\": {" +
                "\"ModeloDatabase\": 0," +
                $"\"Servidor\": \"{Env("LORLAREN_DB_HOST", "127.0.0.1")}\"," +
                $"\"Porta\": {Env("LORLAREN_DB_PORT", "5432")}," +
                $"\"Usuario\": \"{Env("LORLAREN_DB_USER", "postgres")}\"," +
                $"\"Senha\": \"{Env("LORLAREN_DB_PASSWORD", "postgres")}\"," +
                $"\"Banco\": \"{Env("LORLAREN_DB_NAME", "lorlaren_test")}\"," +
                "\"PoolConexao\": true }, \"ConfiguracaoDfe\": { \"AmbienteProducao\": false } }");
            // The connection settings become current before ConfiguracaoBll loads the
            // configuration and before the parameterless Conexao below is opened.
            ConexaoConfiguracao.Current = ConfiguracaoLocal.Current.ConexaoConfiguracao;
            ConfiguracaoBll.Carregar(Configuracao.Current);
            // The developer CNPJ is the same one that a newly created emitter receives below.
            Configuracao.Current.ConfiguracaoDesenvolvedor.Cnpj = "11222333000181";

            Sefaz = new SefazServer.Servidor();
            // Set for the whole process right after the server starts, so every later call sees
            // its Url; it stays set after Dispose.
            Environment.SetEnvironmentVariable("LORLAREN_SEFAZ_URL", Sefaz.Url);

            using (var cx = new Conexao())
            {
                // An empty company and user are set before the first DAL save.
                Log.EmpresaAtual = new Empresa();
                Log.UsuarioAtual = new Usuario();
                var cidade = new Cidade { Nome = "SAO PAULO", Uf = UnidadeFederativa.SP, Ibge = 3550308 };
                new CidadeDal(cx).Salvar(cidade);

                // Company 1 is reused when present; when it is created, the assert checks that it
                // really received Id 1.
                Emitente = new EmpresaDal(cx).Carregar(1, CargaBusca.Simples);
                if (Emitente == null)
                {
                    Emitente = NovaEmpresa(cx, cidade, "11222333000181");
                    Assert.Equal(1, Emitente.Id);
                }
                // Both companies get a new certificate and DFe settings on every fixture start,
                // including a reused emitter.
                Certificar(cx, Emitente);
                // The customer company is created anew each time, with a fixed CNPJ that Cliente
                // below copies.
                EmpresaCliente = NovaEmpresa(cx, cidade, "11444777000161");
                Certificar(cx, EmpresaCliente);

                var usuario = new Usuario { Nome = Unico("Usuario") };
                // The user is tied to the emitter before saving, then logged in through a saved
                // Acesso that names this machine and the app version.
                usuario.Empresas.Add(Emitente.Id);
                new UsuarioDal(cx).Salvar(usuario);
                var acesso = new Acesso { Usuario = usuario, Empresa = Emitente, NomeMaquina = Environment.MachineName, Versao = Configuracao.Current.VersaoApp };
                new AcessoDal(cx).Salvar(acesso);
                Sessao.Login(acesso);

                Cliente = new Pessoa
                {
                    RazaoSocial = Unico("Cliente"), NomeFantasia = Unico("Cliente"), Cnpj = EmpresaCliente.Cnpj, TipoPessoa = TipoPessoa.Juridica,
                    ContribuinteIcms = ContribuinteIcms.NaoContribuinte, IsCliente = true, Email = "cliente@example.com",
                    Enderecos = new List<PessoaEndereco>
                    {
                        new PessoaEndereco { Tipo = TipoEndereco.Padrao, Endereco = new Endereco { Logradouro = "Rua do Cliente", Numero = "10", Bairro = "Centro", Cep = "01001000", Cidade = cidade } }
                    }
                };
                // The person is saved first so that its generated Id can be put on the address,
                // which is then saved on its own through PessoaEnderecoDal.
                new PessoaDal(cx).Salvar(Cliente);
                Cliente.Enderecos[0].IdPessoa = Cliente.Id;
                new PessoaEnderecoDal(cx).Salvar(Cliente.Enderecos[0]);
                Configuracao.Current.ConfiguracaoVenda.ClienteConsumidor = Cliente;

                var natureza = new NaturezaOperacao { Nome = "Venda de mercadoria" };
                new NaturezaOperacaoDal(cx).Salvar(natureza);
                Configuracao.Current.ConfiguracaoDfe.NaturezaOperacaoVenda = natureza;

                var tabela = new TabelaFiscal { Nome = Unico("Tabela") };
                new TabelaFiscalDal(cx).Salvar(tabela);
                new TabelaFiscalItemDal(cx).Salvar(new TabelaFiscalItem
                {
                    Tabela = tabela, Natureza = natureza, Uf = UnidadeFederativa.SP, Cfop = 5102,
                    IcmsCst = Emitente.RegimeTributario == RegimeTributario.SimplesNacional ? "102" : "40",
                    PisCst = "07", CofinsCst = "07"
                });
                // The NCM row uses the same code and state as the product below.
                new TabelaNcmDal(cx).Salvar(new TabelaNcm { Uf = UnidadeFederativa.SP, Numero = "61091000", Descricao = "Camisetas", Nacional = 13.45m, Estadual = 18m });

                // Unit, department and group are saved first so that the product can refer to
                // their Ids.
                var unidade = new UnidadeMedida { Sigla = "UN", Nome = Unico("Unidade") };
                new UnidadeMedidaDal(cx).Salvar(unidade);
                var departamento = new Departamento { Nome = Unico("Departamento") };
                new DepartamentoDal(cx).Salvar(departamento);
                var grupo = new GrupoProduto { Nome = Unico("Grupo") };
                new GrupoProdutoDal(cx).Salvar(grupo);
                Produto = new Produto
                {
                    Nome = Unico("Camiseta"), UnidadeMedida = unidade, Departamento = departamento, GrupoProduto = grupo, TabelaFiscal = tabela,
                    Ncm = "61091000", Barras = "7891234567895", VendaValor = 25m
                };
                new ProdutoDal(cx).Salvar(Produto);
                // The warehouse belongs to the emitter.
                Deposito = new Deposito { IdEmpresa = Emitente.Id, Nome = Unico("Deposito") };
                new DepositoDal(cx).Salvar(Deposito);
                Forma = new FormaCobranca { Nome = Unico("Dinheiro"), Status = AtivoInativo.Ativo, FormaFiscal = DfeFormaPagamento.Dinheiro };
                new FormaCobrancaDal(cx).Salvar(Forma);
                Condicao = new CondicaoPagamento { Nome = Unico("A vista"), Parcelas = "0" };
                new CondicaoPagamentoDal(cx).Salvar(Condicao);
            }
        }

        /// <summary>A sale of two T-shirts to the customer, faturada and delivered, as stored by the sale screens.</summary>
        public Venda NovaVenda(Conexao cx)
        {
            var venda = new Venda
            {
                IdEmpresa = Emitente.Id, Tipo = TipoVenda.Venda, DataHora = DateTimeOffset.Now, Cliente = Cliente,
                FormaCobranca = Forma, CondicaoPagamento = Condicao, Comprador = "Comprador"
            };
            new VendaDal(cx).Salvar(venda);
            // 2 units at 25 give a 50 total.
            var item = new VendaItem { Venda = venda, Produto = Produto, UnidadeMedida = Produto.UnidadeMedida, Deposito = Deposito, Quantidade = 2, ValorUnitario = 25 };
            new VendaItemDal(cx).Salvar(item);
            // Delivery is recorded for both units before the status change.
            item.QuantidadeEntregue = 2;
            new VendaItemDal(cx).AlterarQuantidadeEntregue(item);
            // AlterarStatus takes only Ids, so the status is also copied onto the returned object.
            new VendaDal(cx).AlterarStatus(Emitente.Id, venda.Id, StatusVenda.Faturado);
            venda.Status = StatusVenda.Faturado;
            return venda;
        }

        public void Dispose()
        {
            Sefaz.Dispose();
        }

        private static Empresa NovaEmpresa(Conexao cx, Cidade cidade, string cnpj)
        {
            var empresa = new Empresa
            {
                RazaoSocial = Unico("Empresa"), NomeFantasia = Unico("Loja"), Cnpj = cnpj, InscricaoEstadual = "111222333444",
                EnderecoLogradouro = "Rua da Loja", EnderecoNumero = "100", EnderecoBairro = "Centro", EnderecoCep = "01002000", EnderecoCidade = cidade,
                Telefone1 = "1133334444"
            };
            new EmpresaDal(cx).Salvar(empresa);
            return empresa;
        }

        /// <summary>Gives the company an A1 certificate (e-CNPJ form, "NAME:CNPJ") and its NFC-e and SAT codes.</summary>
        private static void Certificar(Conexao cx, Empresa empresa)
        {
            // A new 2048-bit RSA key signs its own certificate with SHA-256 and PKCS#1 padding;
            // the key and certificate are disposed once the PFX bytes are exported.
            using (var rsa = RSA.Create(2048))
            {
                var pedido = new CertificateRequest($"CN=EMPRESA DE TESTE:{empresa.Cnpj}", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                // The certificate is valid from a day back to a year ahead, so it is already in
                // force when it is created.
                using (var certificado = pedido.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)))
                {
                    // The PFX is protected by the same password that is stored in Senha.
                    new EmpresaDadosCertificadoDal(cx).Salvar(new EmpresaDadosCertificado
                    {
                        IdEmpresa = empresa.Id, Tipo = TipoCertificadoDigital.A1ArrayBytes, Senha = "1234",
                        Arquivo = certificado.Export(X509ContentType.Pfx, "1234")
                    });
                }
            }
            new EmpresaConfiguracaoDfeDal(cx).Salvar(new EmpresaConfiguracaoDfe
            {
                IdEmpresa = empresa.Id, CscId = "000001", CscToken = "0123456789ABCDEF", SatCodigoAtivacao = "12345678", SatChaveAssinatura = "SGR-SAT"
            });
        }

        /// <summary>
        /// An "N" Guid is 32 hex digits without dashes, and the first 10 follow the prefix; for
        /// example, "Cliente 3f2a9c1b7d".
        /// </summary>
        public static string Unico(string prefixo) => prefixo + " " + Guid.NewGuid().ToString("N").Substring(0, 10);

        private static string Env(string nome, string padrao) => Environment.GetEnvironmentVariable(nome) ?? padrao;
    }

    [CollectionDefinition("Dfe")]
    public sealed class DfeCollection : ICollectionFixture<DfeFixture> { }
}
