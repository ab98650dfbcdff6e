// Stand-in for Sicoob's boleto API (part of the BancosServer stand-in for the banks' servers):
// client_credentials login, registration, query, query by payer and changes of a slip (due date,
// value, seu número), from the slips it stored.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System;
using System.Linq;

namespace BancosServer
{
    public sealed partial class ServidorBancos
    {
        private void MapearSicoob(WebApplication app)
        {
            app.MapPost("/auth/realms/cooperado/protocol/openid-connect/token", async (HttpRequest req) =>
            {
                var form = await req.ReadFormAsync();
                if (form["grant_type"] != "client_credentials" || string.IsNullOrEmpty(form["client_id"]))
                    return Results.Json(new { error = "invalid_client", error_description = "client_id inválido" }, statusCode: 401);
                // Any non-empty client_id with the client_credentials grant gets a token here,
                // with no check of the client itself, unlike Sicoob's server, which authenticates
                // the client before issuing a token.
                var (acesso, _) = EmitirToken(form["client_id"]);
                return Results.Json(new { access_token = acesso, expires_in = ValidadeTokenSegundos, token_type = "Bearer", scope = form["scope"].ToString() });
            });

            app.MapPost("/cobranca-bancaria/v3/boletos", async (HttpRequest req) =>
            {
                if (!SicoobAutorizado(req)) return NaoAutorizado();
                var b = await Corpo(req);
                var pagador = Objeto(b, "pagador");
                var titulo = new Titulo
                {
                    Banco = Sicoob, Conta = Texto(b, "numeroCliente"), NossoNumero = Texto(b, "nossoNumero"), SeuNumero = Texto(b, "seuNumero"),
                    Produto = (int)Numero(b, "codigoModalidade"), Valor = Numero(b, "valor"),
                    Emissao = Data(Texto(b, "dataEmissao"), "yyyy-MM-dd") ?? default, Vencimento = Data(Texto(b, "dataVencimento"), "yyyy-MM-dd") ?? default,
                    PagadorNome = Texto(pagador, "nome"), PagadorDocumento = Texto(pagador, "numeroCpfCnpj"),
                    Multa = Numero(b, "valorMulta"), DataMulta = Texto(b, "dataMulta"), Juros = Numero(b, "valorJurosMora"), DataJuros = Texto(b, "dataJurosMora"),
                    DiasProtesto = (int)Numero(b, "numeroDiasProtesto"), DiasNegativacao = (int)Numero(b, "numeroDiasNegativacao")
                };
                var recusa = Registrar(titulo);
                return recusa != null ? Recusa(422, recusa) : Results.Json(new { resultado = SicoobTitulo(titulo) });
            });

            app.MapGet("/cobranca-bancaria/v3/boletos", (HttpRequest req) =>
            {
                if (!SicoobAutorizado(req)) return NaoAutorizado();
                var q = req.Query;
                var t = Titulos(Sicoob, q["numeroCliente"]).FirstOrDefault(x => x.Produto.ToString() == q["codigoModalidade"].ToString()
                    && (x.NossoNumero == q["nossoNumero"].ToString() || x.LinhaDigitavel == q["linhaDigitavel"].ToString() || x.CodigoBarras == q["codigoBarras"].ToString()));
                return t == null ? NaoEncontrado() : Results.Json(new { resultado = SicoobTitulo(t) });
            });

            // codigoSituacao: 1 open, 2 written off, 3 settled. The period applies to the settlement or
            // write-off date, and to the due date of open slips.
            app.MapGet("/cobranca-bancaria/v3/pagadores/{documento}/boletos", (string documento, HttpRequest req) =>
            {
                if (!SicoobAutorizado(req)) return NaoAutorizado();
                var q = req.Query;
                Situacao? situacao = q["codigoSituacao"].ToString() switch { "1" => Situacao.Aberto, "2" => Situacao.Baixado, "3" => Situacao.Liquidado, _ => null };
                var inicio = Data(q["dataInicio"], "yyyy-MM-dd") ?? DateTime.MinValue;
                var fim = Data(q["dataFim"], "yyyy-MM-dd") ?? DateTime.MaxValue;
                var resultado = Titulos(Sicoob, q["numeroCliente"])
                    .Where(t => t.PagadorDocumento == documento && (situacao == null || t.Situacao == situacao) && (t.DataSituacao ?? t.Vencimento) >= inicio && (t.DataSituacao ?? t.Vencimento) <= fim)
                    .Select(SicoobTitulo).ToList();
                return Results.Json(new { resultado });
            });

            app.MapPatch("/cobranca-bancaria/v3/boletos/{nossoNumero}", async (string nossoNumero, HttpRequest req) =>
            {
                if (!SicoobAutorizado(req)) return NaoAutorizado();
                var b = await Corpo(req);
                var t = Buscar(Sicoob, Texto(b, "numeroCliente"), nossoNumero);
                if (t == null) return NaoEncontrado();
                if (t.Situacao != Situacao.Aberto) return NaoEmAberto();
                var vencimento = Texto(Objeto(b, "prorrogacaoVencimento"), "dataVencimento");
                if (vencimento != null)
                {
                    if (Data(vencimento, "yyyy-MM-dd") is not DateTime nova || nova < DateTime.Today) return Recusa(422, "Nova data de vencimento inválida");
                    t.Vencimento = nova;
                }
                if (Texto(Objeto(b, "valorNominal"), "valor") != null) t.Valor = Numero(Objeto(b, "valorNominal"), "valor");
                if (Texto(Objeto(b, "seuNumero"), "seuNumero") is string seuNumero) t.SeuNumero = seuNumero;
                Recalcular(t, "ALTERACAO");
                return Results.NoContent();
            });
        }

        /// <summary>The token must have been issued to the client_id the request names.</summary>
        private bool SicoobAutorizado(HttpRequest req) => Autorizado(req) is string cliente && cliente == req.Headers["client_id"].ToString();

        private static object SicoobTitulo(Titulo t) => new
        {
            numeroCliente = long.TryParse(t.Conta, out var cliente) ? cliente : 0, codigoModalidade = t.Produto, nossoNumero = long.Parse(t.NossoNumero), seuNumero = t.SeuNumero,
            codigoBarras = t.CodigoBarras, linhaDigitavel = t.LinhaDigitavel, qrCode = QrCode(t),
            dataEmissao = t.Emissao, dataVencimento = t.Vencimento, valor = t.Valor,
            valorMulta = t.Multa, dataMulta = t.DataMulta, valorJurosMora = t.Juros, dataJurosMora = t.DataJuros,
            numeroDiasProtesto = t.DiasProtesto, numeroDiasNegativacao = t.DiasNegativacao,
            pagador = new { numeroCpfCnpj = t.PagadorDocumento, nome = t.PagadorNome },
            situacaoBoleto = t.Situacao switch { Situacao.Liquidado => "Liquidado", Situacao.Baixado => "Baixado", _ => "Em Aberto" },
            listaHistorico = t.Historico.Select(h => new { dataHistorico = h.Data, descricaoHistorico = h.Descricao }).ToList()
        };
    }
}
