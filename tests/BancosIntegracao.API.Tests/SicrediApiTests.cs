/*
 * Drives SicrediAPI against the ServidorBancos instance. One slip goes through registration,
 * query, PDF printing and settlement; afterwards the settlement list, the slip query and the
 * credit statement all report the paid amount. A theory counts logins on the server to check when
 * the client reuses its token. A last test checks that refusals reach the caller as exceptions
 * carrying the HTTP status.
 */
using BancosIntegracao.API.ClientPartial;
using BancosIntegracao.API.Sicredi;
using BancosIntegracao.API.Sicredi.DTOs;
using BancosServer;
using System;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace BancosIntegracao.API.Tests
{
    public class SicrediApiTests : ContraServidorBancos
    {
        /// <summary>
        /// Returns a new settings object on each call, so a test may clear a field such as Password
        /// without affecting other calls. The username is what Servidor.Logins counts by.
        /// </summary>
        private static SicrediConfiguracoes Config(string usuario) => new SicrediConfiguracoes
        {
            Username = usuario, Password = "senha", ApiKey = "chave", Cooperativa = "6789", Posto = "03", Beneficioario = "12345"
        };

        [Fact]
        public async Task Registra_consulta_imprime_e_lista_a_liquidacao()
        {
            var api = new SicrediAPI(Ambiente.Producao, Config("sicredi"));
            var vencimento = DateTime.Today.AddDays(10);

            var registro = await api.RegistrarBoletoAsync(new SicrediBoletoRequestDto
            {
                CodigoBeneficiario = "12345", SeuNumero = "000000042", Valor = 150.75m, DataVencimento = vencimento,
                EspecieDocumento = EspecieDocumentoEnum.DUPLICATA_MERCANTIL_INDICACAO, PostarBoleto = ConfirmarEnum.NAO, BeneficiarioFinal = null,
                Pagador = new SicrediPagadorDto { Documento = "12345678909", Nome = "JOAO DA SILVA", TipoPessoa = TipoPessoaEnum.PESSOA_FISICA },
                Multa = 2m, TipoJuros = TipoJurosEnum.PERCENTUAL, TipoJurosPercentual = TipoJurosPercentualEnum.MENSAL, Juros = 0.0667m
            });
            Assert.False(string.IsNullOrEmpty(registro.NossoNumero));
            // A digitable line has 47 digits. The cooperative returned by the client is the one
            // given in the settings.
            Assert.Equal(47, registro.LinhaDigitavel.Length);
            Assert.Equal("6789", registro.Cooperativa);

            var consulta = await api.ConsultarNossoNumero("12345", registro.NossoNumero);
            Assert.Equal("EM CARTEIRA", consulta.Situacao);
            Assert.Equal(150.75m, consulta.ValorNominal);
            Assert.Equal(vencimento.ToString("yyyy-MM-dd"), consulta.DataVencimento);
            Assert.Equal("JOAO DA SILVA", consulta.Pagador.Nome);
            Assert.Null(consulta.DadosLiquidacao);

            var pdf = await api.ImprimirBoletoAsync(registro.LinhaDigitavel);
            Assert.StartsWith("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));

            // Settled for 152.00 against a nominal 150.75, so the assertions below can tell the
            // paid value apart from the nominal one.
            Servidor.Liquidar(ServidorBancos.Sicredi, registro.NossoNumero, 152.00m, DateTime.Today);

            var liquidado = Assert.Single((await api.ConsultarLiquidadosAsync("12345", DateTime.Today)).Items);
            Assert.Equal(registro.NossoNumero, liquidado.NossoNumero);
            Assert.Equal(152.00m, liquidado.ValorLiquidado);
            Assert.Equal(152.00m, (await api.ConsultarNossoNumero("12345", registro.NossoNumero)).DadosLiquidacao.Valor);
            Assert.Equal(152.00m, Assert.Single((await api.ConsultarExtrato(TipoMovimentoEnum.CREDITO, DateTime.Today.ToString("yyyy-MM-dd"))).Resultado).ValorMovimento);
            // The settlement list is filtered by day: asking for yesterday returns nothing.
            Assert.Empty((await api.ConsultarLiquidadosAsync("12345", DateTime.Today.AddDays(-1))).Items);
        }

        /// <summary>
        /// The token is kept until five minutes before it expires; a token that lives 300 s or less
        /// is renewed on every call.
        /// </summary>
        [Theory]
        [InlineData(3600, 1)]
        [InlineData(300, 2)]
        public async Task Token_e_renovado_so_quando_vence(int validadeSegundos, int loginsEsperados)
        {
            // Tokens issued from here on live the given number of seconds. With 3600 the second
            // call reuses the token, giving one login; with 300 the token is already inside the
            // five-minute margin and is renewed, giving two.
            Servidor.ValidadeTokenSegundos = validadeSegundos;
            // Homologacao is used here, and the username "sicredi-token" is the one whose logins
            // are read at the end.
            var api = new SicrediAPI(Ambiente.Homologacao, Config("sicredi-token"));

            await api.ConsultarLiquidadosAsync("12345", DateTime.Today);
            await api.ConsultarLiquidadosAsync("12345", DateTime.Today);

            Assert.Equal(loginsEsperados, Servidor.Logins("sicredi-token"));
        }

        [Fact]
        public async Task Recusas_do_banco_chegam_como_excecao_com_o_status()
        {
            var desconhecido = await Assert.ThrowsAsync<Exception>(() => new SicrediAPI(Ambiente.Producao, Config("sicredi")).ConsultarNossoNumero("12345", "999999999"));
            Assert.StartsWith("404", desconhecido.Message);

            var semSenha = Config("sicredi");
            // With the password cleared the login is refused, and its 401 reaches the caller even
            // though the request made was a slip query.
            semSenha.Password = null;
            var login = await Assert.ThrowsAsync<Exception>(() => new SicrediAPI(Ambiente.Producao, semSenha).ConsultarNossoNumero("12345", "1"));
            Assert.StartsWith("401", login.Message);
        }
    }
}
