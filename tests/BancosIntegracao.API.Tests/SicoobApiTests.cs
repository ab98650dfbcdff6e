/*
 * Exercises the SicoobApi client end to end against the ServidorBancos instance that the base
 * class starts for each test. Slips are registered, queried, given a new due date and settled, and
 * the tests check what the client's queries and errors then report. Helpers build a fresh client
 * and unwrap the "resultado" property of the JSON the client returns. Settlement is done directly
 * on the server through Servidor.Liquidar, so the client learns of it only by querying again.
 */
using BancosIntegracao.API.ClientPartial;
using BancosIntegracao.API.Sicoob;
using BancosIntegracao.API.Sicoob.DTO;
using BancosServer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace BancosIntegracao.API.Tests
{
    public class SicoobApiTests : ContraServidorBancos
    {
        /// <summary>
        /// Builds a new client on each call, sharing the base class's in-memory certificate and its
        /// password. The address it reaches comes from the URL variables that InitializeAsync set.
        /// </summary>
        private SicoobApi Api() => new SicoobApi(Ambiente.Producao, new SicoobConfiguracoes
        {
            ClientId = "sicoob", CertificadoBytes = Certificado, SenhaCertificado = SenhaCertificado
        });

        /// <summary>
        /// The client returns an untyped object. Casting it to JsonElement and reading "resultado"
        /// assumes the response is wrapped in that property; GetProperty throws
        /// KeyNotFoundException if the property is absent.
        /// </summary>
        private static async Task<JsonElement> Consultar(SicoobApi api, int nossoNumero) =>
            ((JsonElement)await api.ConsultarBoletosAsync("25546454", "1", nossoNumero: nossoNumero)).GetProperty("resultado");

        private static async Task<int> Registrar(SicoobApi api, DateTime vencimento)
        {
            // Registers one slip of 99.90 with the given due date, written as yyyy-MM-dd. It
            // returns the nossoNumero the server assigned, so each test works on its own slip.
            var registro = (JsonElement)await api.RegistrarBoletoAsync(new SicoobBoletoRequestDTO
            {
                NumeroCliente = 25546454, CodigoModalidade = 1, NumeroContaCorrente = 12345, CodigoEspecieDocumento = "DM",
                DataEmissao = DateTime.Today.ToString("yyyy-MM-dd"), SeuNumero = "77", Valor = 99.90m, DataVencimento = vencimento.ToString("yyyy-MM-dd"),
                IdentificacaoEmissaoBoleto = 1, IdentificacaoDistribuicaoBoleto = 2, NumeroParcela = 1, CodigoCadastrarPIX = 2, CodigoNegativacao = 3, CodigoProtesto = 3,
                Pagador = new PagadorSicoobDto { NumeroCpfCnpj = "98765432100", Nome = "MARIA SOUZA", Endereco = "RUA A, 1", Cidade = "CURITIBA", Uf = "PR", Cep = "80000000" },
                BeneficiarioFinal = new BeneficiarioFinalSicoobDto { NumeroCpfCnpj = "11222333000181", Nome = "LOJA" },
                MensagensInstrucao = new List<string>()
            });
            return registro.GetProperty("resultado").GetProperty("nossoNumero").GetInt32();
        }

        [Fact]
        public async Task Registra_consulta_prorroga_o_vencimento_e_lista_a_liquidacao_do_pagador()
        {
            var api = Api();
            // The due date is ten days out, so the later extension to forty days is a visible
            // change.
            var nossoNumero = await Registrar(api, DateTime.Today.AddDays(10));

            var consulta = await Consultar(api, nossoNumero);
            Assert.Equal("Em Aberto", consulta.GetProperty("situacaoBoleto").GetString());
            Assert.Equal(DateTime.Today.AddDays(10), consulta.GetProperty("dataVencimento").GetDateTime());
            Assert.Equal(99.90m, consulta.GetProperty("valor").GetDecimal());

            await api.AlterarBoletoAsync(nossoNumero.ToString(), new SicoobBoletoAlteracaoDTO
            {
                NumeroCliente = 25546454, CodigoModalidade = 1,
                ProrrogacaoVencimento = new SicoobProrrogacaoVencimento { DataVencimento = DateTime.Today.AddDays(40).ToString("yyyy-MM-dd") }
            });
            var alterado = await Consultar(api, nossoNumero);
            Assert.Equal(DateTime.Today.AddDays(40), alterado.GetProperty("dataVencimento").GetDateTime());
            // The digitable line is expected to change together with the due date, so the first
            // query's line is compared with the second.
            Assert.NotEqual(consulta.GetProperty("linhaDigitavel").GetString(), alterado.GetProperty("linhaDigitavel").GetString());

            // Settles the slip on the server side for the full 99.90 today, without going through
            // the client.
            Servidor.Liquidar(ServidorBancos.Sicoob, nossoNumero.ToString(), 99.90m, DateTime.Today);
            var hoje = DateTime.Today.ToString("yyyy-MM-dd");
            // With code 3 and today as both ends of the range, the settled slip must be the only
            // one listed. With code 1 and no dates, the same payer has nothing left, because the
            // slip is settled.
            var liquidados = ((JsonElement)await api.ConsultarBoletoPorPagadorAsync("98765432100", "25546454", 3, hoje, hoje)).GetProperty("resultado");
            Assert.Equal(nossoNumero, Assert.Single(liquidados.EnumerateArray()).GetProperty("nossoNumero").GetInt32());
            var abertos = ((JsonElement)await api.ConsultarBoletoPorPagadorAsync("98765432100", "25546454", 1)).GetProperty("resultado");
            Assert.Empty(abertos.EnumerateArray());
        }

        [Fact]
        public async Task Recusa_alteracao_de_boleto_desconhecido_ou_liquidado()
        {
            var api = Api();
            var alteracao = new SicoobBoletoAlteracaoDTO
            {
                NumeroCliente = 25546454, CodigoModalidade = 1,
                ProrrogacaoVencimento = new SicoobProrrogacaoVencimento { DataVencimento = DateTime.Today.AddDays(40).ToString("yyyy-MM-dd") }
            };

            // An unknown nossoNumero surfaces as a plain Exception whose message begins with the
            // HTTP status, 404 here.
            var desconhecido = await Assert.ThrowsAsync<Exception>(() => api.AlterarBoletoAsync("999999", alteracao));
            Assert.StartsWith("404", desconhecido.Message);

            var nossoNumero = await Registrar(api, DateTime.Today.AddDays(10));
            Servidor.Liquidar(ServidorBancos.Sicoob, nossoNumero.ToString(), 99.90m, DateTime.Today);
            // Altering a settled slip is refused with 422. The next assertion checks that the due
            // date is still ten days out.
            var liquidado = await Assert.ThrowsAsync<Exception>(() => api.AlterarBoletoAsync(nossoNumero.ToString(), alteracao));
            Assert.StartsWith("422", liquidado.Message);
            Assert.Equal(DateTime.Today.AddDays(10), (await Consultar(api, nossoNumero)).GetProperty("dataVencimento").GetDateTime());

            // A blank payer document fails with ArgumentException rather than with the
            // status-bearing Exception.
            await Assert.ThrowsAsync<ArgumentException>(() => api.ConsultarBoletoPorPagadorAsync(" ", "25546454"));
        }
    }
}
