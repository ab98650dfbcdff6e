/*
 * Stores one month of fiscal movement for the SPED tests in a real database. After loading the
 * connection configuration, it saves two cities, the company with its SPED settings and a user
 * linked to it. It then saves sale and purchase natures placed in the shared Configuracao, a tax
 * table, two products, three contributor people, and SPED account and conversion tables, and logs
 * in through Sessao. With the session open, NovaDfe and Item assemble a sale NF-e, an NFC-e and a
 * purchase NF-e that DfeBll totals and saves, and the CT-e and service expense are stored
 * directly. Everything goes through one Conexao and falls inside Inicio..Fim, the period the tests
 * request.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Newtonsoft.Json;
using Xunit;

namespace Lorlaren.Sped.Tests
{
    /// <summary>
    /// Starts the way the program does (configuracao.json into ConfiguracaoLocal, ConfiguracaoBll
    /// loading Configuracao.Current, the login through Sessao) and stores one month of a company's
    /// fiscal movement, January 2020: an NF-e of sale, an NFC-e, an NF-e of purchase received into
    /// stock, a CT-e for its freight and a service invoice.
    /// </summary>
    public sealed class DatabaseFixture
    {
        /// <summary>
        /// Fim ends at 23:59:59 so documents issued at any hour on the 31st fall within the period.
        /// </summary>
        public static readonly DateTime Inicio = new DateTime(2020, 1, 1);
        public static readonly DateTime Fim = new DateTime(2020, 1, 31, 23, 59, 59);

        public Empresa Empresa { get; private set; }
        public Pessoa Cliente { get; private set; }
        public Pessoa Fornecedor { get; private set; }
        public Pessoa Transportadora { get; private set; }
        public Produto Produto { get; private set; }
        public Produto ProdutoSt { get; private set; }
        public Dfe Venda { get; private set; }
        public Dfe Cupom { get; private set; }
        public Dfe Compra { get; private set; }
        public ConhecimentoTransporte Conhecimento { get; private set; }
        public Despesa Servico { get; private set; }

        /// <summary>
        /// Runs once when the assembly loads, before the constructor creates its first Conexao.
        /// </summary>
        [ModuleInitializer]
        internal static void Switches()
        {
            AppContext.SetSwitch("Npgsql.EnableStoredProcedureCompatMode", true);
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        }

        public DatabaseFixture()
        {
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

            // One connection, disposed when the constructor returns, carries every save below,
            // including the per-document transactions.
            using var cx = new Conexao();
            // Placeholder company and user stand as the current ones in Log until the real ones
            // are stored; they are replaced once the user has been saved.
            Log.EmpresaAtual = new Empresa();
            Log.UsuarioAtual = new Usuario();
            // The names are unique per run while the IBGE codes are fixed; 3550308 is the code the
            // tests expect in the company's and the client's registers.
            var saoPaulo = new Cidade { Nome = Unico("Sao Paulo"), Uf = UnidadeFederativa.SP, Ibge = 3550308 };
            new CidadeDal(cx).Salvar(saoPaulo);
            var beloHorizonte = new Cidade { Nome = Unico("Belo Horizonte"), Uf = UnidadeFederativa.MG, Ibge = 3106200 };
            new CidadeDal(cx).Salvar(beloHorizonte);

            // The dotted InscricaoEstadual is expected without dots in SPED Fiscal's 0000 and
            // unchanged in SPED Contribuições' 0140.
            var empresa = new Empresa
            {
                RazaoSocial = Unico("Tintas Sped"), NomeFantasia = "Loja Sped", Cnpj = "45997418000153", InscricaoEstadual = "110.042.490.114",
                EnderecoLogradouro = "Rua das Tintas", EnderecoNumero = "100", EnderecoBairro = "Centro", EnderecoCep = "01001-000",
                EnderecoCidade = saoPaulo, Email = "loja@sped.test", RegimeTributario = RegimeTributario.LucroPresumido, Status = AtivoInativo.Ativo
            };
            new EmpresaDal(cx).Salvar(empresa);
            // Perfil A is the profile letter the SPED Fiscal test expects near the end of its 0000
            // line.
            new EmpresaDadosSpedDal(cx).Salvar(new EmpresaDadosSped
            {
                IdEmpresa = empresa.Id, Perfil = SpedPerfil.A, Atividade = SpedAtividade.Outros, IncidenciaTributaria = SpedIncidencia.Cumulativo,
                ApropriacaoCredito = SpedApropriacaoCredito.ApropriacaoDireta, TipoContribuicao = SpedTipoContribuicao.AliquotaBasica,
                RegimeTributario = SpedRegime.RegimeCompetenciaDetalhado, ContadorNome = "Contador Sped", ContadorCpf = "12345678909", ContadorCrc = "SP123456",
                ContadorEndereco = new Endereco { Logradouro = "Rua do Contador", Numero = "5", Bairro = "Se", Cep = "01002000", Cidade = saoPaulo },
                ContadorEmail = "contador@sped.test"
            });
            // The company id goes both into the user's Empresas list and into the link row saved
            // by UsuarioEmpresaDal.
            var usuario = new Usuario { Nome = Unico("Usuario") };
            usuario.Empresas.Add(empresa.Id);
            new UsuarioDal(cx).Salvar(usuario);
            new UsuarioEmpresaDal(cx).Salvar(usuario, empresa.Id);
            // The login window passes the company as listed, with its SPED data.
            Empresa = new EmpresaDal(cx).Carregar(empresa.Id);
            Log.EmpresaAtual = Empresa;
            Log.UsuarioAtual = usuario;

            var venda = new NaturezaOperacao { Nome = Unico("Venda"), EntradaSaida = EntradaSaida.Saida };
            new NaturezaOperacaoDal(cx).Salvar(venda);
            var compra = new NaturezaOperacao { Nome = Unico("Compra"), EntradaSaida = EntradaSaida.Entrada };
            new NaturezaOperacaoDal(cx).Salvar(compra);
            // Configuracao.Current is process-wide, so these natures stay set for everything else
            // running in the same process.
            Configuracao.Current.ConfiguracaoDfe.NaturezaOperacaoVenda = venda;
            Configuracao.Current.ConfiguracaoDfe.NaturezaOperacaoCompra = compra;

            // The unit's name carries an accent; the SPED Fiscal test expects 0190 to read Galao.
            var unidade = new UnidadeMedida { Sigla = "GL", Nome = "Galão" };
            new UnidadeMedidaDal(cx).Salvar(unidade);
            var departamento = new Departamento { Nome = Unico("Departamento") };
            new DepartamentoDal(cx).Salvar(departamento);
            var grupo = new GrupoProduto { Nome = Unico("Grupo") };
            new GrupoProdutoDal(cx).Salvar(grupo);
            var tabela = new TabelaFiscal { Nome = Unico("Tabela") };
            new TabelaFiscalDal(cx).Salvar(tabela);
            // The tax table's only item: sale nature, SP, CFOP 5102, ICMS 18%. The SPED Fiscal
            // test expects 18,00 as the product's rate in 0200.
            new TabelaFiscalItemDal(cx).Salvar(new TabelaFiscalItem { Tabela = tabela, Natureza = venda, Uf = UnidadeFederativa.SP, Cfop = 5102, IcmsCst = "00", IcmsAliquota = 18, PisCst = "01", CofinsCst = "01", IpiCst = "99" });
            Produto = new Produto { Nome = Unico("Tinta Acrilica"), UnidadeMedida = unidade, Departamento = departamento, GrupoProduto = grupo, TabelaFiscal = tabela, Barras = "7891000315507", Ncm = "32091010", Cest = "2400400", TipoProduto = TipoProduto.Produto, VendaValor = 50 };
            new ProdutoDal(cx).Salvar(Produto);
            // Unlike Produto, ProdutoSt has an empty barcode and an empty CEST.
            ProdutoSt = new Produto { Nome = Unico("Solvente"), UnidadeMedida = unidade, Departamento = departamento, GrupoProduto = grupo, TabelaFiscal = tabela, Barras = "", Ncm = "38140000", Cest = "", TipoProduto = TipoProduto.Produto, VendaValor = 30 };
            new ProdutoDal(cx).Salvar(ProdutoSt);

            // The client is in São Paulo, and the supplier and carrier are in Belo Horizonte; the
            // SPED Fiscal test expects E200 registers for both MG and SP.
            Cliente = NovaPessoa(cx, "Construtora Cliente", "22333444000181", "111222333444", saoPaulo);
            Fornecedor = NovaPessoa(cx, "Fabrica Fornecedora", "33444555000191", "0623079040081", beloHorizonte);
            Transportadora = NovaPessoa(cx, "Transportadora", "44555666000103", "0623079040162", beloHorizonte);

            // Accounts and conversions the tax office asks for: the supplier's 5102 is a 1102 here.
            new TabelaSpedContaAnaliticaDal(cx).Salvar(new TabelaSpedContaAnalitica { Codigo = "3.1.1", Nome = "Receita de vendas", Data = Inicio, Natureza = SpedContaAnaliticaNatureza.ContasResultado, Indicador = SpedContaAnaliticaIndicador.Analitica, Nivel = 3, Cfops = new List<int> { 5102, 5405 } });
            new TabelaSpedConversaoDal(cx).Salvar(new TabelaSpedConversao { Tipo = SpedConversaoTipo.Cfop, Original = 5102, Resultado = 1102 });
            // With this conversion, the purchase's C170 shows PIS CST 50 where its item carries
            // 01, while its COFINS CST stays 01.
            new TabelaSpedConversaoDal(cx).Salvar(new TabelaSpedConversao { Tipo = SpedConversaoTipo.CstPis, Original = 1, Resultado = 50 });

            // The user is reloaded so the Acesso carries the stored row; Sessao.Login runs before
            // the documents below are saved through DfeBll.
            var acesso = new Acesso { Usuario = new UsuarioDal(cx).Carregar(usuario.Id), Empresa = Empresa, NomeMaquina = Environment.MachineName, Versao = Configuracao.Current.VersaoApp };
            new AcessoDal(cx).Salvar(acesso);
            Sessao.Login(acesso);

            // The sale: 2 x 50,00 taxed at 18% and 1 x 40,00 under ST.
            Venda = NovaDfe(DfeModelo.NFe, true, Cliente, venda, 101, new DateTime(2020, 1, 10, 12, 0, 0));
            // Traced: 2 × 50 = 100 with ICMS 18,00, PIS 0,65 and COFINS 3,00. With the ST item's
            // 40 (PIS 0,26, COFINS 1,20), the note totals 140,00 with PIS 0,91 and COFINS 4,20, as
            // the expected C100 reads.
            Item(Venda, Produto, 5102, 2, 50, "00", 18, "01", 1);
            Item(Venda, ProdutoSt, 5405, 1, 40, "60", 0, "01", 2);
            // The counter sale: 1 x 40,00 at 18%.
            Cupom = NovaDfe(DfeModelo.NFCe, true, null, venda, 7, new DateTime(2020, 1, 15, 12, 0, 0));
            Item(Cupom, Produto, 5102, 1, 40, "00", 18, "01", 1);
            // The purchase: 10 x 20,00 from MG at 12%, with 5% IPI.
            Compra = NovaDfe(DfeModelo.NFe, false, Fornecedor, compra, 5501, new DateTime(2020, 1, 5, 12, 0, 0));
            // 10 × 20 = 200, giving ICMS 24,00, PIS 1,30 and COFINS 6,00.
            var itemCompra = Item(Compra, Produto, 5102, 10, 20, "00", 12, "01", 1);
            // Replaces Item's default IPI before CalcularTotais runs below; the tests expect the
            // purchase total 210,00, the 200,00 of goods plus this 10,00.
            itemCompra.Ipi = new DfeItemIpi { Cst = "50", BaseCalculo = 200, Aliquota = 5, Valor = 10 };
            foreach (var dfe in new[] { Venda, Cupom, Compra })
            {
                // Totals are computed before the transaction opens; each document is saved and
                // committed on its own, and a purchase's stock-entry row is committed in the same
                // transaction as its document.
                DfeBll.CalcularTotais(dfe);
                cx.StartTransaction();
                DfeBll.Salvar(dfe, cx);
                if (!dfe.EmissaoPropria)
                    new DfeEntradaEstoqueDal(cx).Salvar(new DfeEntradaEstoque { Dfe = dfe, Observacao = "conferido" });
                cx.Commit();
            }

            // ICMS at 12% of 40 is 4,80, the freight credit counted in the SPED Fiscal E110.
            Conhecimento = new ConhecimentoTransporte
            {
                IdEmpresa = Empresa.Id, Emitente = Transportadora, Serie = "1", Numero = "880", ChaveAcesso = "31200144555666000103570010000008801000008807",
                DataDocumento = new DateTime(2020, 1, 6), DataServico = new DateTime(2020, 1, 6), TipoFrete = ConhecimentoTipo.ContaDestinatario, Cfop = 2353,
                ValorServico = 40, ValorDocumento = 40, IcmsCst = "00", IcmsBaseCalculo = 40, IcmsAliquota = 12, IcmsValor = 4.8m,
                CidadeOrigem = beloHorizonte, CidadeDestino = saoPaulo
            };
            new ConhecimentoTransporteDal(cx).Salvar(Conhecimento);

            // PIS at 1,65% of 200 is 3,30 and COFINS at 7,6% is 15,20, plus ISS 10,00; the SPED
            // Contribuições test expects these values in A100 and A170.
            var grupoServico = new GrupoDespesa { Nome = Unico("Servicos"), Tipo = TipoGrupoDespesa.NotaServico, TabelaSped = TabelaDespesaSped.AquisicaoInsumo };
            new GrupoDespesaDal(cx).Salvar(grupoServico);
            Servico = new Despesa
            {
                IdEmpresa = Empresa.Id, Grupo = grupoServico, Pessoa = Fornecedor, Numero = 3030, Serie = "A", DataDocumento = new DateTime(2020, 1, 20),
                DataVencimento = new DateTime(2020, 2, 20), Valor = 200, Cfop = 1933, PisCst = "50", PisBase = 200, PisAliquota = 1.65m, PisValor = 3.3m,
                CofinsCst = "50", CofinsBase = 200, CofinsAliquota = 7.6m, CofinsValor = 15.2m, IssValor = 10
            };
            new DespesaDal(cx).Salvar(Servico);
        }

        /// <summary>
        /// Only RazaoSocial is made unique; NomeFantasia keeps the plain name. Each person gets one
        /// default address in the given city, which appears in 0150 of the SPED Fiscal test.
        /// </summary>
        Pessoa NovaPessoa(Conexao cx, string nome, string cnpj, string ie, Cidade cidade)
        {
            var pessoa = new Pessoa { RazaoSocial = Unico(nome), NomeFantasia = nome, Cnpj = cnpj, InscricaoEstadual = ie, ContribuinteIcms = ContribuinteIcms.Contribuinte, IsCliente = true, IsFornecedor = true, IsTransportadora = true };
            new PessoaDal(cx).Salvar(pessoa);
            new PessoaEnderecoDal(cx).Salvar(new PessoaEndereco { IdPessoa = pessoa.Id, Tipo = TipoEndereco.Padrao, Endereco = new Endereco { Logradouro = "Avenida Um", Numero = "1", Bairro = "Industrial", Cep = "30000000", Cidade = cidade } });
            return pessoa;
        }

        /// <summary>
        /// Static, so it keeps counting across every NovaDfe call in the process and gives each
        /// access key a different counter even when document numbers repeat.
        /// </summary>
        static int _chave;

        /// <summary>
        /// For own documents the key uses "35" and the company's CNPJ, and pessoa may be null, as
        /// the NFC-e passes. For third-party documents pessoa is the issuer and must not be null,
        /// since its CNPJ is read. The number is padded to nine digits and the counter to eight;
        /// for example, 101 becomes 000000101.
        /// </summary>
        Dfe NovaDfe(DfeModelo modelo, bool propria, Pessoa pessoa, NaturezaOperacao natureza, long numero, DateTime data)
        {
            var uf = propria ? "35" : "31";
            var cnpj = propria ? Empresa.Cnpj : pessoa.Cnpj;
            return new Dfe
            {
                IdEmpresa = Empresa.Id, EmissaoPropria = propria, Modelo = modelo, Status = DfeStatus.Emitido, Ambiente = DfeAmbiente.Producao,
                Versao = "4.00", VersaoAplicativo = "1", Serie = 1, Numero = numero, NaturezaOperacao = natureza,
                Emitente = propria ? null : pessoa, Destinatario = propria ? pessoa : null, Tipo = DfeTipo.Saida, Finalidade = DfeFinalidade.Normal,
                ChaveAcesso = uf + "2001" + cnpj + ((int)modelo).ToString() + "001" + numero.ToString("000000000") + "1" + (++_chave).ToString("00000000") + "0",
                DataHoraEmissao = new DateTimeOffset(data), DataHoraOperacao = new DateTimeOffset(data)
            };
        }

        /// <summary>
        /// PIS is 0,65% and COFINS 3% of the line total, and COFINS reuses the PIS CST. The ICMS
        /// base is the total only when the rate is above zero, so the 5405 line at rate 0 gets base
        /// and value 0. Third-party documents also get purchase data that converts one to one into
        /// the product's unit.
        /// </summary>
        static DfeItem Item(Dfe dfe, Produto produto, int cfop, decimal quantidade, decimal unitario, string cst, decimal aliquota, string pisCst, int numero)
        {
            var total = quantidade * unitario;
            var item = new DfeItem
            {
                Dfe = dfe, Produto = produto, NumeroItem = numero, ProdutoCodigo = produto.Id.ToString(), ProdutoDescricao = produto.Nome, ProdutoAdicionais = "",
                CEan = "SEM GTIN", Ncm = produto.Ncm, Cest = produto.Cest, UnidadeMedida = "GL", Cfop = cfop, Quantidade = quantidade, ValorUnitario = unitario,
                Icms = new DfeItemIcms { IcmsCstCsonsn = cst, IcmsAliquota = aliquota, IcmsBaseCalculo = aliquota > 0 ? total : 0, IcmsValor = total * aliquota / 100 },
                Ipi = new DfeItemIpi { Cst = "99" },
                Pis = new DfeItemPis { Cst = pisCst, BaseCalculo = total, Aliquota = 0.65m, Valor = total * 0.0065m },
                Cofins = new DfeItemCofins { Cst = pisCst, BaseCalculo = total, Aliquota = 3, Valor = total * 0.03m }
            };
            if (!dfe.EmissaoPropria)
                item.DadosCompra = new DfeItemCompra { DfeItem = item, UnidadeMedida = produto.UnidadeMedida, Conversao = 1 };
            dfe.Itens.Add(item);
            return item;
        }

        /// <summary>
        /// Appends a space and 8 hex characters of a new GUID.
        /// </summary>
        public static string Unico(string prefixo) => prefixo + " " + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Returns padrao only when the variable is not defined.
        /// </summary>
        static string Env(string nome, string padrao) => Environment.GetEnvironmentVariable(nome) ?? padrao;
    }

    /// <summary>
    /// One DatabaseFixture serves all classes in the Database collection, so the month is stored
    /// once and those tests share it and run one after another.
    /// </summary>
    [CollectionDefinition("Database")]
    public sealed class DatabaseCollection : ICollectionFixture<DatabaseFixture> { }
}
