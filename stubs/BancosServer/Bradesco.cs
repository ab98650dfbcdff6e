// Stand-in for Bradesco's boleto API (part of the BancosServer stand-in for the banks' servers):
// client_credentials login, registration, single query, write-off and the lists of settled and of
// pending slips, from the slips it stored. Amounts in the query answers are in cents.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System;
using System.Linq;

namespace BancosServer
{
    public sealed partial class ServidorBancos
    {
        private void MapearBradesco(WebApplication app)
        {
            app.MapPost("/auth/server-mtls/v2/token", async (HttpRequest req) =>
            {
                var form = await req.ReadFormAsync();
                // Any non-empty client_id and client_secret get a token in this stub, whereas
                // Bradesco's server checks them against the registered application.
                if (form["grant_type"] != "client_credentials" || string.IsNullOrEmpty(form["client_id"]) || string.IsNullOrEmpty(form["client_secret"]))
                    return Results.Json(new { error = "invalid_client", error_description = "Credenciais inválidas" }, statusCode: 401);
                var (acesso, _) = EmitirToken(form["client_id"]);
                return Results.Json(new { access_token = acesso, token_type = "Bearer", expires_in = ValidadeTokenSegundos.ToString(), scope = "cobranca" });
            });

            app.MapPost("/boleto/cobranca-registro/v1/cobranca", async (HttpRequest req) =>
            {
                if (Autorizado(req) == null) return NaoAutorizado();
                var b = await Corpo(req);
                var titulo = new Titulo
                {
                    Banco = Bradesco, Conta = Negociacao(Texto(b, "nuNegociacao")), NossoNumero = NumeroBradesco(Texto(b, "nuTitulo")), SeuNumero = Texto(b, "nuCliente"),
                    Produto = (int)Numero(b, "idProduto"), Valor = Numero(b, "vlNominalTitulo"),
                    Emissao = Data(Texto(b, "dtEmissaoTitulo"), "dd.MM.yyyy") ?? default, Vencimento = Data(Texto(b, "dtVencimentoTitulo"), "dd.MM.yyyy") ?? default,
                    PagadorNome = Texto(b, "nomePagador"), PagadorDocumento = Texto(b, "nuCpfcnpjPagador"),
                    Multa = Numero(b, "percentualMulta"), Juros = Numero(b, "percentualJuros"), DiasProtesto = (int)Numero(b, "prazoProtestoAutomaticoNegativacao")
                };
                var recusa = Registrar(titulo);
                if (recusa != null) return Recusa(422, recusa);
                return Results.Json(new
                {
                    idProduto = titulo.Produto, negociacao = long.Parse(titulo.Conta), nuTituloGerado = long.Parse(titulo.NossoNumero),
                    agencCred10 = int.Parse(titulo.Conta.Substring(0, 4)), ctaCred10 = int.Parse(titulo.Conta.Substring(4)),
                    codStatus10 = 1, status10 = "A VENCER", nomePagador = titulo.PagadorNome, cpfcnpjPagador = long.TryParse(titulo.PagadorDocumento, out var doc) ? doc : 0,
                    seuNumeroTitulo = titulo.SeuNumero, dtRegistro = DateTime.Today.ToString("ddMMyyyy"), vlTitulo = titulo.Valor,
                    dtVencimento = titulo.Vencimento.ToString("dd.MM.yyyy"), linhaDigitavel = titulo.LinhaDigitavel, cdBarras = titulo.CodigoBarras
                });
            });

            // A slip of another product (carteira) than the one asked is refused with CBTT0552.
            app.MapPost("/boleto/cobranca-consulta/v1/consultar", async (HttpRequest req) =>
            {
                if (Autorizado(req) == null) return NaoAutorizado();
                var b = await Corpo(req);
                var t = Buscar(Bradesco, Negociacao(Texto(b, "negociacao")), NumeroBradesco(Texto(b, "nossoNumero")));
                if (t == null) return NaoEncontrado();
                if (t.Produto != (int)Numero(b, "produto")) return Results.Json(new { codigo = "CBTT0552", mensagem = "CBTT0552 - Produto não confere com o do título" }, statusCode: 422);
                return Results.Json(new { status = 200, transacao = "CONSULTA", mensagem = "", causa = "", quantidadeMensagens = 0, titulo = BradescoTitulo(t) });
            });

            app.MapPost("/boleto/cobranca-baixa/v1/baixar", async (HttpRequest req) =>
            {
                if (Autorizado(req) == null) return NaoAutorizado();
                var b = await Corpo(req);
                var t = Buscar(Bradesco, Negociacao(Texto(b, "negociacao")), NumeroBradesco(Texto(b, "nossoNumero")));
                if (t == null) return NaoEncontrado();
                if (t.Situacao != Situacao.Aberto) return NaoEmAberto();
                t.Situacao = Situacao.Baixado;
                t.DataSituacao = DateTime.Today;
                t.CodigoBaixa = (int)Numero(b, "codigoBaixa");
                t.Historico.Add((DateTime.Now, "BAIXA"));
                return Results.Json(new { status = 200, mensagem = "Baixa efetuada", nossoNumero = long.Parse(t.NossoNumero), codigoBaixa = t.CodigoBaixa });
            });

            app.MapPost("/boleto/cobranca-lista/v1/listar", async (HttpRequest req) =>
            {
                if (Autorizado(req) == null) return NaoAutorizado();
                var b = await Corpo(req);
                var de = DataNumerica(Texto(b, "dataPagamentoDe")) ?? DateTime.MinValue;
                var ate = DataNumerica(Texto(b, "dataPagamentoAte")) ?? DateTime.MaxValue;
                var titulos = Titulos(Bradesco, Negociacao(Texto(b, "negociacao")))
                    .Where(t => t.Situacao == Situacao.Liquidado && t.DataSituacao >= de && t.DataSituacao <= ate)
                    .Select(t => new
                    {
                        nossoNumero = long.Parse(t.NossoNumero), seuNumero = t.SeuNumero, agenciaRecebedora = int.Parse(t.Conta.Substring(0, 4)),
                        dataPagamento = t.DataSituacao.Value.ToString("ddMMyyyy"), valorTitulo = (long)(t.Valor * 100), valorPagamento = (long)(t.ValorPago * 100),
                        descricaoFormaCredito = "COMPENSACAO"
                    }).ToList();
                return Results.Json(new { titulos });
            });

            app.MapPost("/boleto/cobranca-pendente/v1/listar", async (HttpRequest req) =>
            {
                if (Autorizado(req) == null) return NaoAutorizado();
                var b = await Corpo(req);
                var nossoNumero = NumeroBradesco(Texto(b, "nossoNumero"));
                var titulos = Titulos(Bradesco, Negociacao(Texto(b, "negociacao")))
                    .Where(t => t.Situacao == Situacao.Aberto && (nossoNumero == null || t.NossoNumero == nossoNumero))
                    .Select(t => new
                    {
                        nossoNumero = long.Parse(t.NossoNumero), seuNumero = t.SeuNumero, nomePagador = t.PagadorNome,
                        dataVencimento = t.Vencimento.ToString("ddMMyyyy"), valorTitulo = (long)(t.Valor * 100)
                    }).ToList();
                return Results.Json(new { titulos });
            });
        }

        /// <summary>
        /// Registration sends the 18-digit negotiation (agency, seven zeros, account) and the queries
        /// the 11-digit one (agency, account): both name the same account here. Sent as a number,
        /// an agency starting with 0 arrives shorter, so a number longer than 11 digits is
        /// left-padded to 18 first.
        /// </summary>
        private static string Negociacao(string negociacao)
        {
            var n = Digitos(negociacao);
            if (n.Length > 11) n = n.PadLeft(18, '0');
            return n.Length == 18 ? n.Substring(0, 4) + n.Substring(11) : n.PadLeft(11, '0');
        }

        /// <summary>Nosso número without its leading zeros; null when none (0).</summary>
        private static string NumeroBradesco(string nossoNumero) => long.TryParse(nossoNumero, out var n) && n > 0 ? n.ToString() : null;

        /// <summary>Status codes: 1 open, 61 settled, 57 written off.</summary>
        private static object BradescoTitulo(Titulo t) => new
        {
            codStatus = t.Situacao switch { Situacao.Liquidado => 61, Situacao.Baixado => 57, _ => 1 },
            status = t.Situacao switch { Situacao.Liquidado => "LIQUIDADO", Situacao.Baixado => "BAIXADO", _ => "A VENCER" },
            sacado = new { cnpj = long.TryParse(t.PagadorDocumento, out var doc) ? doc : 0, nome = t.PagadorNome },
            snumero = t.SeuNumero, dataReg = t.Emissao.ToString("ddMMyyyy"), dataEmis = t.Emissao.ToString("dd.MM.yyyy"), dataVencto = t.Vencimento.ToString("dd.MM.yyyy"),
            valMoeda = (long)(t.Valor * 100), valorMoedaBol = (long)(t.Valor * 100), valorIof = 0m, valMulta = t.Multa * 100, valPerm = (int)(t.Juros * 100),
            diasProt = t.DiasProtesto, diasNegativacao = t.DiasNegativacao, codBarras = t.CodigoBarras, linhaDig = t.LinhaDigitavel,
            dtPagto = t.Situacao == Situacao.Liquidado ? int.Parse(t.DataSituacao.Value.ToString("ddMMyyyy")) : (int?)null,
            vlrPagto = t.ValorPago,
            baixa = t.DataSituacao == null ? null : new
            {
                codigo = t.Situacao == Situacao.Liquidado ? 61 : t.CodigoBaixa,
                descricao = t.Situacao == Situacao.Liquidado ? "LIQUIDACAO" : "BAIXA SOLICITADA",
                data = int.Parse(t.DataSituacao.Value.ToString("ddMMyyyy"))
            }
        };
    }
}
