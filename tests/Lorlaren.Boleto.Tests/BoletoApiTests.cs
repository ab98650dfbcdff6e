using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BancosServer;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Boleto.Tests
{
    /// <summary>
    /// Boletos through the banks' APIs, as Fatura_ViewModel and Conta_ViewModel drive them:
    /// BoletoApiBll registers, queries and, once the bank reports the payment, writes the invoice
    /// off, against the banks' stand-in.
    /// </summary>
    [Collection("Database")]
    public sealed class BoletoApiTests
    {
        readonly DatabaseFixture _db;
        public BoletoApiTests(DatabaseFixture db) { _db = db; }

        Conta ContaApi(int banco, string carteira = "09") => _db.NovaConta(banco, c =>
        {
            c.FormaEmissaoBoleto = FormaEmissaoBoleto.Api;
            c.ApiAmbiente = AmbienteAPI.Producao;
            c.Carteira = carteira;
            switch (banco)
            {
                case ServidorBancos.Sicredi:
                    c.ApiUsername = "sicredi"; c.ApiPassword = "senha"; c.ApiKey = "chave"; c.AgenciaNumero = "6789"; c.CodigoOperacao = "03"; c.ContaNumero = "12345";
                    break;
                case ServidorBancos.Sicoob:
                    c.ApiClientId = "sicoob"; c.Convenio = "25546454"; c.AgenciaNumero = "3069"; c.ContaNumero = "1234"; c.ContaDigito = "5";
                    break;
                case ServidorBancos.Bradesco:
                    c.ApiClientId = Guid.NewGuid().ToString("N"); c.ApiClientSecret = "segredo"; c.AgenciaNumero = "0512"; c.ContaNumero = "56789"; c.ContaDigito = "0";
                    break;
            }
        });

        [Theory]
        [InlineData(ServidorBancos.Sicredi)]
        [InlineData(ServidorBancos.Sicoob)]
        [InlineData(ServidorBancos.Bradesco)]
        public async Task RegistraConsultaEBaixaAFaturaQuandoOBancoLiquida(int banco)
        {
            var conta = ContaApi(banco);
            var fatura = _db.NovaFatura(150.75m);

            var boleto = Assert.Single(await conta.GerarBoletoApiAsync(new List<Fatura> { fatura }));

            Assert.False(string.IsNullOrEmpty(boleto.Documento));
            Assert.Equal(47, boleto.LinhaDigitavel.Length);
            using var cx = new Conexao();
            var registrada = new FaturaDal(cx).Carregar(fatura.Id, CargaBusca.Completa);
            Assert.Equal(BoletoStatus.Registrado, registrada.BoletoStatus);
            Assert.True(registrada.BoletoEmitido);
            var salvo = new FaturaBoletoDal(cx).Carregar(fatura);
            Assert.Equal(boleto.Documento, salvo.Documento);
            Assert.Equal(conta.Id, salvo.ContaApi.Id);
            // The barcode rebuilt from the digitable line is the stored one (the Bradesco agency starts
            // with 0, so its negotiation number goes out one digit shorter; the queries still find the slip).
            var l = salvo.LinhaDigitavel;
            Assert.Equal(salvo.CodigoBarras, l[..4] + l[32..] + l[4..9] + l[10..20] + l[21..31]);

            Assert.Contains("O titulo encontra-se em aberto.", await conta.ConsultarNossoNumeroAsync(salvo));

            _db.Servidor.Liquidar(banco, boleto.Documento, 150.75m, DateTime.Today);
            var resposta = await conta.ConsultarNossoNumeroAsync(salvo);

            Assert.Equal($"O boleto no valor de {150.75m:C2} foi pago em {DateTime.Today:dd/MM/yyyy} e a baixa da fatura foi realizada.", resposta);
            var baixada = new FaturaDal(cx).Carregar(fatura.Id, CargaBusca.Completa);
            Assert.True(baixada.Baixado);
            Assert.Equal(BoletoStatus.Liquidado, baixada.BoletoStatus);
            Assert.Equal(150.75m, Assert.Single(new ContaMovimentacaoDal(cx).Listar(conta: conta)).Valor);
        }

        /// <summary>A Bradesco carteira typed with a trailing space cannot go into the barcode: the issue fails and no slip is stored.</summary>
        [Fact]
        public async Task Bradesco_CarteiraComEspaco_NaoGravaBoletoSemCodigoDeBarras()
        {
            var conta = ContaApi(ServidorBancos.Bradesco, "09 ");
            var fatura = _db.NovaFatura(150.75m);

            await Assert.ThrowsAsync<Exception>(() => conta.GerarBoletoApiAsync(new List<Fatura> { fatura }));

            using var cx = new Conexao();
            Assert.Null(new FaturaBoletoDal(cx).Carregar(fatura));
            Assert.Equal(BoletoStatus.SemBoleto, new FaturaDal(cx).Carregar(fatura.Id).BoletoStatus);
        }

        /// <summary>A late payment: the amount the bank reports as paid is posted, its excess booked as interest.</summary>
        [Fact]
        public async Task PagoComJuros_LancaOValorPagoEOExcessoComoJuros()
        {
            var conta = ContaApi(ServidorBancos.Sicredi);
            var fatura = _db.NovaFatura(100m);
            var boleto = Assert.Single(await conta.GerarBoletoApiAsync(new List<Fatura> { fatura }));
            using var cx = new Conexao();

            _db.Servidor.Liquidar(ServidorBancos.Sicredi, boleto.Documento, 102.50m, DateTime.Today);
            await conta.ConsultarNossoNumeroAsync(new FaturaBoletoDal(cx).Carregar(fatura));

            var baixada = new FaturaDal(cx).Carregar(fatura.Id, CargaBusca.Completa);
            Assert.True(baixada.Baixado);
            Assert.Equal(2.50m, baixada.Juros);
            Assert.Equal(102.50m, Assert.Single(new ContaMovimentacaoDal(cx).Listar(conta: conta)).Valor);
        }

        /// <summary>Sicoob settlements are asked per payer of the account's slips; the paid invoice is written off.</summary>
        [Fact]
        public async Task Sicoob_ConsultarLiquidados_BaixaAFaturaPaga()
        {
            var conta = ContaApi(ServidorBancos.Sicoob);
            var fatura = _db.NovaFatura(80m);
            var boleto = Assert.Single(await conta.GerarBoletoApiAsync(new List<Fatura> { fatura }));
            _db.Servidor.Liquidar(ServidorBancos.Sicoob, boleto.Documento, 80m, DateTime.Today);

            Assert.Single(await conta.ConsultarLiquidadosAsync(DateTime.Today, DateTime.Today));
            using var cx = new Conexao();
            Assert.True(new FaturaDal(cx).Carregar(fatura.Id).Baixado);
        }
    }
}
