/*
 * Round-trip tests for Dal classes. Most tests save an object, check it got an id, load it back,
 * find it through a list filter, delete it and check that loading then returns null.
 * BaseAD.Preparar is called from the test class constructor, but it inserts rows only the first
 * time; later calls return at once. Marca makes names unique, so filtered lists find only the
 * current test's rows even though the database is shared and not cleared. Preparar also sets Log's
 * current company and user, which the saves need.
 */
using System;
using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Npgsql;
using Xunit;

namespace Lorlaren.Core.Tests
{
    /// <summary>
    /// Rows of other tables that the A-D tables point at, written once per run straight into the
    /// test database with parameterised SQL, so each Dal test only goes through its own Dal.
    /// </summary>
    internal static class BaseAD
    {
        /// <summary>
        /// The lock and the flag are both read and written inside the lock, so constructors running
        /// at the same time insert the base rows only once.
        /// </summary>
        static readonly object Trava = new object();
        static bool _Pronta;

        public static Cidade Cidade { get; private set; }
        public static Empresa Empresa { get; private set; }
        public static Empresa Empresa2 { get; private set; }
        public static Usuario Usuario { get; private set; }
        public static Pessoa Pessoa { get; private set; }
        public static UnidadeMedida Unidade { get; private set; }
        public static Produto Produto { get; private set; }
        public static PlanoConta Plano { get; private set; }
        public static FormaCobranca Forma { get; private set; }
        public static GrupoDespesa GrupoDespesa { get; private set; }
        public static NaturezaOperacao Natureza { get; private set; }
        public static CentroCusto Centro { get; private set; }
        public static Conta Conta { get; private set; }
        public static Deposito Deposito { get; private set; }
        public static Fatura Fatura { get; private set; }
        public static Venda Venda { get; private set; }
        public static VendaItem VendaItem { get; private set; }

        /// <summary>Unique text per call, so lists filtered by it find only this test's rows.</summary>
        public static string Marca(string prefixo) => prefixo + " " + Guid.NewGuid().ToString("N").Substring(0, 10);

        public static void Preparar(DatabaseFixture db)
        {
            lock (Trava)
            {
                if (_Pronta)
                    return;
                using var cn = Abrir(db);
                // Id returns a long, so most ids are cast to int. Pessoa, Produto, Fatura, Venda
                // and VendaItem take the long as returned.
                Cidade = new Cidade { Id = (int)Id(cn, "insert into cidade (cidade_nome, cidade_uf, cidade_ibge) values ($1, $2, $3) returning cidade_id", "Cidade Base AD", "SP", 3550308L), Nome = "Cidade Base AD", Uf = UnidadeFederativa.SP, Ibge = 3550308 };
                Empresa = new Empresa { Id = (int)Id(cn, "insert into empresa (cidade_id, empresa_razaosocial, empresa_nomefantasia, empresa_cnpj) values ($1, $2, $3, $4) returning empresa_id", Cidade.Id, "Empresa Base AD", "Base AD", "11222333000181"), NomeFantasia = "Base AD" };
                Empresa2 = new Empresa { Id = (int)Id(cn, "insert into empresa (cidade_id, empresa_razaosocial, empresa_nomefantasia, empresa_cnpj) values ($1, $2, $3, $4) returning empresa_id", Cidade.Id, "Filial Base AD", "Filial AD", "11222333000262"), NomeFantasia = "Filial AD" };
                Usuario = new Usuario { Id = (int)Id(cn, "insert into usuario (usuario_nome) values ($1) returning usuario_id", Marca("usuario")), Nome = "usuario base" };
                Pessoa = new Pessoa { Id = Id(cn, "insert into pessoa (pessoa_razaosocial, pessoa_nomefantasia, pessoa_cnpj) values ($1, $2, $3) returning pessoa_id", "Pessoa Base AD", "Pessoa AD", "22333444000181") };
                Unidade = new UnidadeMedida { Id = (int)Id(cn, "insert into unidademedida (unidademedida_sigla, unidademedida_nome) values ($1, $2) returning unidademedida_id", "UN", "Unidade") };
                // These three are kept only as ids to fill the product's foreign keys.
                int departamento = (int)Id(cn, "insert into departamento (departamento_nome) values ($1) returning departamento_id", "Departamento Base AD");
                int grupo = (int)Id(cn, "insert into grupoproduto (grupoproduto_nome) values ($1) returning grupoproduto_id", "Grupo Base AD");
                int tabela = (int)Id(cn, "insert into tabelafiscal (tabelafiscal_nome) values ($1) returning tabelafiscal_id", "Tabela Base AD");
                Produto = new Produto { Id = Id(cn, "insert into produto (produto_nome, unidademedida_id, departamento_id, grupoproduto_id, tabelafiscal_id) values ($1, $2, $3, $4, $5) returning produto_id", "Produto Base AD", Unidade.Id, departamento, grupo, tabela) };
                Plano = new PlanoConta { Id = (int)Id(cn, "insert into planoconta (planoconta_nome) values ($1) returning planoconta_id", "Plano Base AD") };
                Forma = new FormaCobranca { Id = (int)Id(cn, "insert into formacobranca (formacobranca_nome) values ($1) returning formacobranca_id", "Forma Base AD") };
                GrupoDespesa = new GrupoDespesa { Id = (int)Id(cn, "insert into grupodespesa (grupodespesa_nome) values ($1) returning grupodespesa_id", "Grupo Despesa AD") };
                Natureza = new NaturezaOperacao { Id = (int)Id(cn, "insert into naturezaoperacao (naturezaoperacao_nome) values ($1) returning naturezaoperacao_id", "Natureza Base AD") };
                Centro = new CentroCusto { Id = (int)Id(cn, "insert into centrocusto (centrocusto_nome) values ($1) returning centrocusto_id", "Centro Base AD") };
                // Passing short values makes Npgsql send these parameters as smallint.
                Conta = new Conta { Id = (int)Id(cn, "insert into conta (empresa_id, conta_nome, conta_tipo, conta_status) values ($1, $2, $3, $4) returning conta_id", Empresa.Id, "Caixa Base AD", (short)1, (short)1) };
                Deposito = new Deposito { Id = (int)Id(cn, "insert into deposito (empresa_id, deposito_nome, deposito_iscentrodistribuicao) values ($1, $2, $3) returning deposito_id", Empresa.Id, "Deposito Base AD", (short)0) };
                Fatura = new Fatura { Id = Id(cn, "insert into fatura (empresa_id, pessoa_id, fatura_vencimento, formacobranca_id, planoconta_id) values ($1, $2, $3, $4, $5) returning fatura_id", Empresa.Id, Pessoa.Id, DateTime.Today, Forma.Id, Plano.Id) };
                int condicao = (int)Id(cn, "insert into condicaopagamento (condicaopagamento_nome) values ($1) returning condicaopagamento_id", "Condicao Base AD");
                // One timestamp is used for both the column and the object, so the sale's DataHora
                // matches what was stored.
                var agora = DateTimeOffset.UtcNow;
                Venda = new Venda { IdEmpresa = Empresa.Id, DataHora = agora, Id = Id(cn, "insert into venda (empresa_id, venda_tipo, venda_status, venda_datahora, pessoa_cliente, formacobranca_id, condicaopagamento_id) values ($1, 1, 1, $2, $3, $4, $5) returning venda_id", Empresa.Id, agora, Pessoa.Id, Forma.Id, condicao) };
                // One item with quantity 2, unit price 10 and total 20; the dashboard test below
                // expects at least 20 from this sale.
                VendaItem = new VendaItem { Id = Id(cn, "insert into vendaitem (empresa_id, venda_id, produto_id, unidademedida_id, vendaitem_quantidade, vendaitem_totalunitario, vendaitem_total) values ($1, $2, $3, $4, 2, 10, 20) returning vendaitem_id", Empresa.Id, Venda.Id, Produto.Id, Unidade.Id) };
                VendaItem.Venda = Venda;
                // Every Dal writes a log row for the company and user of the session.
                Log.EmpresaAtual = Empresa;
                Log.UsuarioAtual = Usuario;
                // The flag is set only after every insert succeeds; if one throws, the next
                // constructor runs the whole seed again.
                _Pronta = true;
            }
        }

        /// <summary>
        /// One shared Random gives NF-e numbers from 1 up to int.MaxValue − 1, so repeated saves
        /// rarely share a number.
        /// </summary>
        static readonly Random Sorteio = new Random();

        /// <summary>An NF-e header saved through DfeDal: own issue to the base person, or a received one from it.</summary>
        public static Dfe NovaDfe(Conexao cn, bool propria = true, string chave = null)
        {
            // propria picks the direction. An own issue is Pendente, Saida, with the base person
            // as recipient; a received one is Emitido, Entrada, with the base person as issuer.
            var dfe = new Dfe
            {
                IdEmpresa = Empresa.Id, EmissaoPropria = propria, Modelo = DfeModelo.NFe, Status = propria ? DfeStatus.Pendente : DfeStatus.Emitido,
                Versao = "4.00", VersaoAplicativo = "185", Serie = 1, Numero = Sorteio.Next(1, int.MaxValue), NaturezaOperacao = Natureza,
                Emitente = propria ? null : Pessoa, Destinatario = propria ? Pessoa : null, Tipo = propria ? DfeTipo.Saida : DfeTipo.Entrada,
                ChaveAcesso = chave, DataHoraEmissao = DateTimeOffset.Now, DataHoraOperacao = DateTimeOffset.Now
            };
            new DfeDal(cn).Salvar(dfe);
            return dfe;
        }

        /// <summary>
        /// numero lets one header get several items with distinct item numbers.
        /// </summary>
        public static DfeItem NovoItem(Conexao cn, Dfe dfe, int numero = 1)
        {
            var item = new DfeItem
            {
                Dfe = dfe, Produto = Produto, NumeroItem = numero, ProdutoCodigo = "P1", ProdutoDescricao = "Produto Base AD", ProdutoAdicionais = "",
                CEan = "SEM GTIN", Ncm = "32091010", Cest = "", UnidadeMedida = "UN", Cfop = 5102, Quantidade = 10, ValorUnitario = 3.5M
            };
            new DfeItemDal(cn).Salvar(item);
            return item;
        }

        /// <summary>
        /// A plain Npgsql connection built from the fixture's settings, apart from Conexao. The
        /// caller disposes it.
        /// </summary>
        static NpgsqlConnection Abrir(DatabaseFixture db)
        {
            var cs = new NpgsqlConnectionStringBuilder
            {
                Host = db.Configuracao.Servidor,
                Port = db.Configuracao.Porta,
                Username = db.Configuracao.Usuario,
                Password = db.Configuracao.Senha,
                Database = db.Configuracao.Banco
            };
            var cn = new NpgsqlConnection(cs.ToString());
            cn.Open();
            return cn;
        }

        /// <summary>
        /// Parameters have no names, so they fill $1, $2 and so on in the order of valores.
        /// ExecuteScalar reads the id from "returning".
        /// </summary>
        static long Id(NpgsqlConnection cn, string sql, params object[] valores)
        {
            using var cmd = new NpgsqlCommand(sql, cn);
            foreach (var v in valores)
                cmd.Parameters.Add(new NpgsqlParameter { Value = v });
            return Convert.ToInt64(cmd.ExecuteScalar());
        }
    }

    /// <summary>Acesso, Cidade, CentroCusto, CondicaoPagamento, Configuracao, Crm, Departamento, Deposito, Despesa.</summary>
    [Collection("Database")]
    public sealed class DalTests_Cadastros
    {
        readonly DatabaseFixture _db;
        /// <summary>
        /// Preparar runs in every constructor, but only the first call inserts rows.
        /// </summary>
        public DalTests_Cadastros(DatabaseFixture db) { _db = db; BaseAD.Preparar(db); }

        [Fact]
        public void Acesso_SalvaECarrega()
        {
            using var cn = _db.Abrir();
            var acesso = new Acesso { DataHora = DateTimeOffset.Now, Usuario = BaseAD.Usuario, Empresa = BaseAD.Empresa, NomeMaquina = "maquina", SistemaOperacional = "linux", IpLocal = "127.0.0.1", Versao = 185 };
            new AcessoDal(cn).Salvar(acesso);
            Assert.True(acesso.Id > 0);

            var lido = new AcessoDal(cn).Carregar(acesso.Id);
            Assert.Equal("maquina", lido.NomeMaquina);
            Assert.Equal(185, lido.Versao);
            Assert.Equal(BaseAD.Empresa.Id, lido.Empresa.Id);
            Assert.Equal(BaseAD.Usuario.Id, lido.Usuario.Id);
            // The times are compared in whole Unix seconds, so sub-second precision and offset
            // differences do not matter.
            Assert.Equal(acesso.DataHora.ToUnixTimeSeconds(), lido.DataHora.ToUnixTimeSeconds());
        }

        [Fact]
        public void Cidade_SalvaCarregaListaEExclui()
        {
            using var cn = _db.Abrir();
            var dal = new CidadeDal(cn);
            string nome = BaseAD.Marca("São José");
            var cidade = new Cidade { Nome = nome, Uf = UnidadeFederativa.SC, Ibge = 4216602 };
            dal.Salvar(cidade);
            Assert.True(cidade.Id > 0);

            Assert.Equal(nome, dal.Carregar(cidade.Id).Nome);
            // Lower-case "sc" and the name without the accent still find the city, so this lookup
            // ignores case and accents.
            Assert.Equal(cidade.Id, dal.Carregar("sc", nome.Replace("ã", "a")).Id);
            Assert.Equal(cidade.Id, Assert.Single(dal.Listar(nome.Replace("São", "sao"))).Id);

            dal.Excluir(cidade.Id);
            Assert.Null(dal.Carregar(cidade.Id));
        }
        [Fact]
        public void CentroCusto_SalvaCarregaListaEExclui()
        {
            using var cn = _db.Abrir();
            var dal = new CentroCustoDal(cn);
            var centro = new CentroCusto { Nome = BaseAD.Marca("Centro") };
            dal.Salvar(centro);
            Assert.True(centro.Id > 0);
            Assert.Equal(centro.Nome, dal.Carregar(centro.Id).Nome);
            // Listar takes no filter here, so the test looks for the row among all rows instead of
            // expecting a single one.
            Assert.Contains(dal.Listar(), c => c.Id == centro.Id && c.Nome == centro.Nome);
            dal.Excluir(centro.Id);
            Assert.Null(dal.Carregar(centro.Id));
        }

        [Fact]
        public void CondicaoPagamento_SalvaCarregaListaEExclui()
        {
            using var cn = _db.Abrir();
            var dal = new CondicaoPagamentoDal(cn);
            var condicao = new CondicaoPagamento { Nome = BaseAD.Marca("Condição"), Status = AtivoInativo.Ativo, Parcelas = "30/60", Juros = 1.5M, ExibeNaVenda = true, PermitePromocao = false };
            dal.Salvar(condicao);
            Assert.True(condicao.Id > 0);
            var lida = dal.Carregar(condicao.Id);
            Assert.Equal("30/60", lida.Parcelas);
            Assert.Equal(1.5M, lida.Juros);
            Assert.True(lida.ExibeNaVenda);
            Assert.False(lida.PermitePromocao);
            // The name without accents plus the Ativo status filter must return this condition
            // alone.
            Assert.Equal(condicao.Id, Assert.Single(dal.Listar(condicao.Nome.Replace("ç", "c").Replace("ã", "a"), AtivoInativo.Ativo)).Id);
            dal.Excluir(condicao.Id);
            Assert.Null(dal.Carregar(condicao.Id));
        }

        [Fact]
        public void Configuracao_GravaChaveNovaEDepoisTrocaOValorDaMesmaChave()
        {
            using var cn = _db.Abrir();
            var dal = new ConfiguracaoDal(cn);
            string chave = BaseAD.Marca("chave");
            dal.Salvar(new System.Collections.Generic.List<ConfiguracaoChaveValor> { new ConfiguracaoChaveValor { Chave = chave, Valor = "1" } });
            dal.Salvar(new System.Collections.Generic.List<ConfiguracaoChaveValor> { new ConfiguracaoChaveValor { Chave = chave, Valor = "2" } });
            // Single shows that the second Salvar changed the existing key instead of adding a
            // second row.
            Assert.Equal("2", Assert.Single(dal.Listar(), c => c.Chave == chave).Valor);
        }

        [Fact]
        public void ConfiguracaoInicial_TrazAVersaoQueOProgramaEspera()
        {
            using var cn = _db.Abrir();
            var versao = new ConfiguracaoDal(cn).Listar().Single(c => c.Chave == "versaosistema");
            // The "versaosistema" row must hold the text of VersaoApp from a fresh Configuracao.
            Assert.Equal(new Configuracao().VersaoApp.ToString(), versao.Valor);
        }

        [Fact]
        public void CrmTipo_SalvaCarregaListaEExclui()
        {
            using var cn = _db.Abrir();
            var dal = new CrmTipoDal(cn);
            var tipo = new CrmTipo { Nome = BaseAD.Marca("Visita"), IsAtivo = true, ExigeCliente = true };
            dal.Salvar(tipo);
            Assert.True(tipo.Id > 0);
            Assert.True(dal.Carregar(tipo.Id).ExigeCliente);
            Assert.Equal(tipo.Id, Assert.Single(dal.Listar(tipo.Nome, true)).Id);
            dal.Excluir(tipo.Id);
            Assert.Null(dal.Carregar(tipo.Id));
        }

        [Fact]
        public void Crm_SalvaCarregaListaEExclui()
        {
            using var cn = _db.Abrir();
            var tipo = new CrmTipo { Nome = BaseAD.Marca("Ligação"), IsAtivo = true };
            new CrmTipoDal(cn).Salvar(tipo);
            var dal = new CrmDal(cn);
            var crm = new Crm { IdEmpresa = BaseAD.Empresa.Id, Tipo = tipo, Data = DateTime.Today, Previsao = DateTime.Today.AddDays(3), Cliente = BaseAD.Pessoa, Descricao = "retornar orçamento", Status = CrmStatus.EmAndamento, Sucesso = true };
            dal.Salvar(crm);
            Assert.True(crm.Id > 0);
            var lido = dal.Carregar(crm.Id, CargaBusca.Simples);
            // Only the date part of Previsao is compared.
            Assert.Equal(DateTime.Today.AddDays(3), lido.Previsao.Date);
            Assert.Equal(BaseAD.Pessoa.Id, lido.Cliente.Id);
            // A Responsavel that was never set comes back null.
            Assert.Null(lido.Responsavel);
            Assert.True(lido.Sucesso);
            // Filtering by company and by this test's own type should find only this record.
            Assert.Equal(crm.Id, Assert.Single(dal.Listar(BaseAD.Empresa, null, new[] { tipo })).Id);
            dal.Excluir(crm.Id);
            Assert.Null(dal.Carregar(crm.Id, CargaBusca.Simples));
        }

        [Fact]
        public void Departamento_SalvaCarregaListaEExclui()
        {
            using var cn = _db.Abrir();
            var dal = new DepartamentoDal(cn);
            var departamento = new Departamento { Nome = BaseAD.Marca("Tintas") };
            dal.Salvar(departamento);
            Assert.True(departamento.Id > 0);
            Assert.Equal(departamento.Nome, dal.Carregar(departamento.Id).Nome);
            Assert.Equal(departamento.Id, Assert.Single(dal.Listar(departamento.Nome)).Id);
            dal.Excluir(departamento.Id);
            Assert.Null(dal.Carregar(departamento.Id));
        }

        [Fact]
        public void Deposito_SalvaCarregaListaEExclui()
        {
            using var cn = _db.Abrir();
            var dal = new DepositoDal(cn);
            var deposito = new Deposito { IdEmpresa = BaseAD.Empresa.Id, Nome = BaseAD.Marca("Depósito"), IsCentroDistribuicao = true };
            dal.Salvar(deposito);
            Assert.True(deposito.Id > 0);
            Assert.True(dal.Carregar(deposito.Id).IsCentroDistribuicao);
            // Listar filters by company and by name.
            Assert.Equal(deposito.Id, Assert.Single(dal.Listar(BaseAD.Empresa, deposito.Nome)).Id);
            dal.Excluir(deposito.Id);
            Assert.Null(dal.Carregar(deposito.Id));
        }

        [Fact]
        public void Despesa_SalvaCarregaListaEExclui()
        {
            using var cn = _db.Abrir();
            var dal = new DespesaDal(cn);
            var despesa = new Despesa
            {
                IdEmpresa = BaseAD.Empresa.Id, Grupo = BaseAD.GrupoDespesa, Pessoa = BaseAD.Pessoa, Numero = 4512, Serie = "1",
                DataDocumento = new DateTime(2024, 3, 5), DataVencimento = new DateTime(2024, 4, 5), Valor = 250.75M, Cfop = 1556,
                ChaveAcesso = "", IcmsCst = "00", IcmsBaseCalculo = 250.75M, IcmsAliquota = 18, IcmsValor = 45.14M, PisCst = "50", CofinsCst = "50"
            };
            dal.Salvar(despesa);
            Assert.True(despesa.Id > 0);
            var lida = dal.Carregar(despesa.Id, CargaBusca.Simples);
            Assert.Equal(250.75M, lida.Valor);
            Assert.Equal(new DateTime(2024, 4, 5), lida.DataVencimento);
            Assert.Equal(45.14M, lida.IcmsValor);
            // A range from 5 March to 5 March still includes this expense, which has document date
            // 5 March and due date 5 April.
            Assert.Contains(dal.Listar(BaseAD.Empresa, BaseAD.GrupoDespesa, new DateTime(2024, 3, 5), new DateTime(2024, 3, 5)), d => d.Id == despesa.Id);
            dal.Excluir(despesa.Id);
            Assert.Null(dal.Carregar(despesa.Id, CargaBusca.Simples));
        }

        [Fact]
        public void Dashboard_SomaAVendaDaBasePorDiaDaSemanaDiaEHora()
        {
            using var cn = _db.Abrir();
            var dal = new DashboardDal(cn);
            // The window from yesterday to tomorrow covers the base sale stamped at seed time, as
            // long as the seed ran within the last day.
            DateTimeOffset i = DateTimeOffset.Now.AddDays(-1), f = DateTimeOffset.Now.AddDays(1);
            var semana = dal.VendaBrutoDiaSemana(BaseAD.Empresa, i, f);
            // f_diasemana keys are "1-Domingo" .. "7-Sábado", so "order by 1" lists them in weekday order.
            Assert.Contains(semana, k => System.Text.RegularExpressions.Regex.IsMatch(k.Key, "^[1-7]-(Domingo|Segunda|Terça|Quarta|Quinta|Sexta|Sábado)$") && k.Value >= 20M);
            Assert.Contains(dal.VendaLiquidoDiaSemana(BaseAD.Empresa, i, f), k => k.Value >= 20M);
            // For the cost and devolução series, only a non-null result is checked.
            Assert.NotNull(dal.VendaLiquidoCustoDiaSemana(BaseAD.Empresa, i, f));
            Assert.Contains(dal.VendaLiquidoDiaMes(BaseAD.Empresa, i, f), k => k.Value >= 20M);
            Assert.NotNull(dal.VendaLiquidoCustoDiaMes(BaseAD.Empresa, i, f));
            Assert.Contains(dal.VendaLiquidoHora(BaseAD.Empresa, i, f), k => k.Value >= 20M);
            Assert.NotNull(dal.VendaLiquidoCustoHora(BaseAD.Empresa, i, f));
            Assert.Contains(dal.VendaBrutoDiaMes(BaseAD.Empresa, i, f), k => k.Value >= 20M);
            Assert.Contains(dal.VendaBrutoHora(BaseAD.Empresa, i, f), k => k.Value >= 20M);
            Assert.NotNull(dal.DevolucaoBrutoDiaSemana(BaseAD.Empresa, i, f));
            Assert.NotNull(dal.DevolucaoBrutoMes(BaseAD.Empresa, i, f));
            Assert.NotNull(dal.DevolucaoBrutoHora(BaseAD.Empresa, i, f));
        }
    }
}
