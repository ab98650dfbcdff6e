using BancosIntegracao.API.Bradesco;
using BancosIntegracao.API.Bradesco.DTOs;
using BancosIntegracao.API.ClientPartial;
using BancosServer;
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace BancosIntegracao.API.Tests
{
    public class BradescoApiTests : ContraServidorBancos
    {
        /// <summary>
        /// Every query, listing and write-off in these tests uses this negotiation number together
        /// with Beneficiario.
        /// </summary>
        private const long Negociacao = 12340056789;
        /// <summary>
        /// These are the same CPF/CNPJ parts that Registrar sends (11222333, branch 1, control 81),
        /// so queries made for this beneficiary find the titles registered by the tests.
        /// </summary>
        private static readonly BradescoCpfCnpj Beneficiario = new BradescoCpfCnpj { CpfCnpjNumero = 11222333, Filial = 1, Controle = 81 };

        // The token cache is shared by every instance with the same client id: each test uses its own.
        private readonly string _clientId = Guid.NewGuid().ToString("N");

        /// <summary>
        /// Every instance built here shares the test's _clientId, so they all draw on the same
        /// cached token; the token test counts logins under that id.
        /// </summary>
        private BradescoAPI Api(string clientSecret = "segredo") => new BradescoAPI(Ambiente.Producao, new BradescoConfiguracoes
        {
            ClientId = _clientId, ClientSecret = clientSecret, CertificadoBytes = Certificado, SenhaCertificado = SenhaCertificado
        });

        private static async Task<string> Registrar(BradescoAPI api)
        {
            var registro = (JsonElement)await api.RegistrarBoletoAsync(new BradescoBoletoRequestDTO
            {
                NuCPFCNPJ = "11222333", FilialCPFCNPJ = 1, CtrlCPFCNPJ = 81, RegistraTitulo = 1, IdProduto = 9, EspecieDocumento = 2,
                NuNegociacao = 123400000000056789, NuCliente = "42", ValorNominal = 150.75m,
                DataEmissao = DateTime.Today.ToString("dd.MM.yyyy"), DataVencimento = DateTime.Today.AddDays(10).ToString("dd.MM.yyyy"),
                NomePagador = "JOSE PEREIRA", NuCpfcnpjPagador = 12345678909, CdIndCpfcnpjPagador = 1
            });
            // The number the bank generated for the title is the nosso número that the later
            // queries and write-offs name.
            return registro.GetProperty("nuTituloGerado").GetInt64().ToString();
        }

        /// <summary>
        /// The default product 9 matches the IdProduto of the registration; Recusas_do_banco passes
        /// 28 to query under a product the title was not registered with.
        /// </summary>
        private static async Task<JsonElement> Consultar(BradescoAPI api, string nossoNumero, int produto = 9) =>
            ((JsonElement)await api.ConsultarBoletoUnicoAsync(new BradescoBoletoConsultaUnicaDTO
            {
                CpfCnpj = Beneficiario, Produto = produto, Negociacao = Negociacao, NossoNumero = nossoNumero
            })).GetProperty("titulo");

        private static BradescoBoletoBaixaDTO Baixa(string nossoNumero) => new BradescoBoletoBaixaDTO
        {
            CpfCnpj = Beneficiario, Produto = 9, Negociacao = Negociacao, NossoNumero = nossoNumero, CodigoBaixa = 57
        };

        [Fact]
        public async Task Registra_consulta_baixa_e_lista_pendentes_e_liquidados()
        {
            var api = Api();
            var nossoNumero = await Registrar(api);
            var liquidar = await Registrar(api);

            var titulo = await Consultar(api, nossoNumero);
            Assert.Equal(1, titulo.GetProperty("codStatus").GetInt32());
            // The value comes back in cents: 150.75 registered gives 15075.
            Assert.Equal(15075, titulo.GetProperty("valMoeda").GetInt64());
            Assert.Equal(DateTime.Today.AddDays(10).ToString("dd.MM.yyyy"), titulo.GetProperty("dataVencto").GetString());

            var pendentes = ((JsonElement)await api.ConsultarBoletosPendentesLiquidacaoAsync(new BradescoBoletoPendentes
            {
                CpfCnpj = Beneficiario, CpfCnpjPagador = new BradescoCpfCnpj(), Produto = 9, Negociacao = Negociacao
            })).GetProperty("titulos").EnumerateArray().Select(t => t.GetProperty("nossoNumero").GetInt64().ToString());
            // The list is sorted before comparing because the bank's order is not relied on. The
            // expected array assumes the first registration's number sorts before the second's.
            Assert.Equal(new[] { nossoNumero, liquidar }, pendentes.OrderBy(n => n));

            await api.BaixarBoletoAsync(Baixa(nossoNumero));
            // After a write-off with code 57, the title's status is that code.
            Assert.Equal(57, (await Consultar(api, nossoNumero)).GetProperty("codStatus").GetInt32());

            // The local server settles the second title as if the payer had paid 150.75 today; the
            // API itself has no call for this.
            Servidor.Liquidar(ServidorBancos.Bradesco, liquidar, 150.75m, DateTime.Today);
            // The payment dates are sent as the number read from ddMMyyyy, so a day below 10 loses
            // its leading zero in the long.
            var hoje = long.Parse(DateTime.Today.ToString("ddMMyyyy"));
            var liquidados = ((JsonElement)await api.ConsultarBoletosLiquidadosAsync(new BradescoBoletoLiquidadoRequestDTO
            {
                CpfCnpj = Beneficiario, Produto = 9, Negociacao = Negociacao, DataPagamentoDe = hoje, DataPagamentoAte = hoje
            })).GetProperty("titulos");
            // The written-off title is not listed; only the title settled above was paid today.
            var pago = Assert.Single(liquidados.EnumerateArray());
            Assert.Equal(liquidar, pago.GetProperty("nossoNumero").GetInt64().ToString());
            Assert.Equal(15075, pago.GetProperty("valorPagamento").GetInt64());
        }

        /// <summary>
        /// Instances share the token; when the bank no longer accepts it, the single query logs in
        /// again and repeats the call once.
        /// </summary>
        [Fact]
        public async Task Token_compartilhado_e_renovado_quando_o_banco_o_recusa()
        {
            // Registering and querying through two separate instances needs only one login,
            // because the token is cached per client id.
            var nossoNumero = await Registrar(Api());
            await Consultar(Api(), nossoNumero);
            Assert.Equal(1, Servidor.Logins(_clientId));

            // From here on the server refuses the cached token. The query below still succeeds,
            // because the API logs in a second time and repeats the call.
            Servidor.ExpirarTokens();
            Assert.Equal(1, (await Consultar(Api(), nossoNumero)).GetProperty("codStatus").GetInt32());
            Assert.Equal(2, Servidor.Logins(_clientId));
        }

        [Fact]
        public async Task Recusas_do_banco()
        {
            var api = Api();
            var nossoNumero = await Registrar(api);

            // The error message of an unknown nosso número starts with the HTTP status 404.
            Assert.StartsWith("404", (await Assert.ThrowsAsync<Exception>(() => Consultar(api, "99999999"))).Message);
            Assert.Contains("CBTT0552", (await Assert.ThrowsAsync<Exception>(() => Consultar(api, nossoNumero, produto: 28))).Message);

            await api.BaixarBoletoAsync(Baixa(nossoNumero));
            // Writing off a title that is already written off is refused with 422.
            Assert.StartsWith("422", (await Assert.ThrowsAsync<Exception>(() => api.BaixarBoletoAsync(Baixa(nossoNumero)))).Message);

            // A client id with no secret or certificate has no cached token, so the first call has
            // to log in, and that login is refused with 401.
            var login = await Assert.ThrowsAsync<Exception>(() => new BradescoAPI(Ambiente.Producao, new BradescoConfiguracoes { ClientId = "outro" }).BaixarBoletoAsync(Baixa(nossoNumero)));
            Assert.StartsWith("Erro ao fazer login no Bradesco: 401", login.Message);
        }
    }
}
