// Stand-in for Sicredi's boleto API (part of the BancosServer stand-in for the banks' servers):
// password/refresh_token login, registration, query by nosso número, PDF, settlements of the day
// and the movement statement, all from the slips it stored.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BancosServer
{
    public sealed partial class ServidorBancos
    {
        private void MapearSicredi(WebApplication app)
        {
            app.MapPost("/auth/openapi/token", async (HttpRequest req) =>
            {
                var form = await req.ReadFormAsync();
                // Any non-empty x-api-key passes here and at every later call, unlike Sicredi's
                // server, which checks the key itself.
                if (string.IsNullOrEmpty(req.Headers["x-api-key"]))
                    return Results.Json(new { error = "invalid_client", error_description = "x-api-key ausente" }, statusCode: 401);
                string cliente;
                // Any non-empty username and password are accepted, and the username becomes the
                // client the token is issued to, unlike Sicredi's server, which checks the
                // credentials.
                if (form["grant_type"] == "password" && !string.IsNullOrEmpty(form["username"]) && !string.IsNullOrEmpty(form["password"]))
                    cliente = form["username"];
                else if (form["grant_type"] == "refresh_token" && _refreshTokens.TryRemove(form["refresh_token"].ToString(), out var sessao) && sessao.Expira > DateTime.UtcNow)
                    cliente = sessao.Cliente;
                else
                    return Results.Json(new { error = "invalid_grant", error_description = "Credenciais inválidas" }, statusCode: 401);
                var (acesso, refresh) = EmitirToken(cliente);
                return Results.Json(new { access_token = acesso, refresh_token = refresh, expires_in = ValidadeTokenSegundos, refresh_expires_in = ValidadeTokenSegundos * 2, token_type = "Bearer", scope = "cobranca" });
            });

            app.MapPost("/cobranca/boleto/v1/boletos", async (HttpRequest req) =>
            {
                if (!SicrediAutorizado(req)) return NaoAutorizado();
                var b = await Corpo(req);
                var pagador = Objeto(b, "pagador");
                var titulo = new Titulo
                {
                    Banco = Sicredi, Conta = Texto(b, "codigoBeneficiario"), NossoNumero = Texto(b, "nossoNumero"), SeuNumero = Texto(b, "seuNumero"),
                    Valor = Numero(b, "valor"), Vencimento = Data(Texto(b, "dataVencimento")?.Substring(0, 10), "yyyy-MM-dd") ?? default,
                    PagadorNome = Texto(pagador, "nome"), PagadorDocumento = Texto(pagador, "documento"),
                    Multa = Numero(b, "multa"), Juros = Numero(b, "juros"),
                    DiasProtesto = (int)Numero(b, "diasProtestoAuto"), DiasNegativacao = (int)Numero(b, "diasNegativacaoAuto")
                };
                var recusa = Registrar(titulo);
                if (recusa != null) return Recusa(422, recusa);
                return Results.Json(new
                {
                    txid = titulo.TxId, qrCode = QrCode(titulo), linhaDigitavel = titulo.LinhaDigitavel, codigoBarras = titulo.CodigoBarras,
                    cooperativa = req.Headers["cooperativa"].ToString(), posto = req.Headers["posto"].ToString(), nossoNumero = titulo.NossoNumero
                });
            });

            app.MapGet("/cobranca/boleto/v1/boletos", (HttpRequest req) =>
            {
                if (!SicrediAutorizado(req)) return NaoAutorizado();
                var t = Buscar(Sicredi, req.Query["codigoBeneficiario"], req.Query["nossoNumero"]);
                if (t == null) return NaoEncontrado();
                return Results.Json(new
                {
                    linhaDigitavel = t.LinhaDigitavel, codigoBarras = t.CodigoBarras, carteira = "SIMPLES", seuNumero = t.SeuNumero, nossoNumero = t.NossoNumero,
                    pagador = new { codigo = "", documento = t.PagadorDocumento, nome = t.PagadorNome },
                    dataEmissao = t.Emissao.ToString("yyyy-MM-dd"), dataVencimento = t.Vencimento.ToString("yyyy-MM-dd"), valorNominal = t.Valor,
                    situacao = t.Situacao switch { Situacao.Liquidado => "LIQUIDADO", Situacao.Baixado => "BAIXADO", _ => "EM CARTEIRA" },
                    txId = t.TxId, codigoQrCode = QrCode(t), multa = t.Multa, juros = t.Juros, diasProtesto = t.DiasProtesto, diasNegativacao = t.DiasNegativacao,
                    dadosLiquidacao = t.Situacao == Situacao.Liquidado
                        ? new { data = t.DataSituacao.Value.ToString("yyyy-MM-dd"), valor = t.ValorPago, multa = 0m, abatimento = 0m, juros = Math.Max(0, t.ValorPago - t.Valor), desconto = Math.Max(0, t.Valor - t.ValorPago) }
                        : null,
                    descontos = new object[0],
                    dataMovimento = (t.DataSituacao ?? t.Emissao).ToString("yyyy-MM-dd")
                });
            });

            app.MapGet("/cobranca/boleto/v1/boletos/pdf", (HttpRequest req) =>
            {
                if (!SicrediAutorizado(req)) return NaoAutorizado();
                var t = _titulos.Values.FirstOrDefault(x => x.Banco == Sicredi && x.LinhaDigitavel == req.Query["linhaDigitavel"].ToString());
                if (t == null) return NaoEncontrado();
                // The PDF is a plain text page with four lines and no barcode, unlike Sicredi's
                // server, which returns the printed slip.
                return Results.Bytes(Pdf($"Boleto Sicredi - nosso numero {t.NossoNumero}", $"Pagador: {t.PagadorNome}", $"Vencimento: {t.Vencimento:dd/MM/yyyy}  Valor: {t.Valor:0.00}", t.LinhaDigitavel), "application/pdf");
            });

            app.MapGet("/cobranca/boleto/v1/boletos/liquidados/dia", (HttpRequest req) =>
            {
                if (!SicrediAutorizado(req)) return NaoAutorizado();
                var dia = Data(req.Query["dia"], "dd/MM/yyyy");
                if (dia == null) return Recusa(400, "Parâmetro dia inválido");
                var cooperativa = req.Headers["cooperativa"].ToString();
                var items = Titulos(Sicredi, req.Query["codigoBeneficiario"]).Where(t => t.Situacao == Situacao.Liquidado && t.DataSituacao == dia).Select(t => new
                {
                    cooperativa, codigoBeneficiario = t.Conta, cooperativaPostoBeneficiario = cooperativa + req.Headers["posto"], nossoNumero = t.NossoNumero, seuNumero = t.SeuNumero,
                    tipoCarteira = "SIMPLES", dataPagamento = t.DataSituacao.Value.ToString("yyyy-MM-dd"), valor = t.Valor, valorLiquidado = t.ValorPago,
                    jurosLiquido = Math.Max(0, t.ValorPago - t.Valor), descontoLiquido = Math.Max(0, t.Valor - t.ValorPago), multaLiquida = 0m, abatimentoLiquido = 0m,
                    tipoLiquidacao = "COMPE", hasNext = false
                }).ToList();
                return Results.Json(new { items });
            });

            // Credits are the settlements launched that day; this stand-in has no debits.
            app.MapGet("/cobranca/v1/cobranca-financeiro/movimentacoes", (HttpRequest req) =>
            {
                if (!SicrediAutorizado(req)) return NaoAutorizado();
                var data = Data(req.Query["dataLancamento"], "yyyy-MM-dd", "dd/MM/yyyy");
                if (data == null) return Recusa(400, "Parâmetro dataLancamento inválido");
                var resultado = req.Query["tipoMovimento"] == "DEBITO" ? new List<object>() : Titulos(Sicredi, req.Query["codigoBeneficiario"])
                    .Where(t => t.Situacao == Situacao.Liquidado && t.DataSituacao == data).Select(t => (object)new
                    {
                        agencia = req.Query["cooperativa"].ToString(), posto = req.Query["posto"].ToString(), beneficiario = t.Conta, nossoNumero = t.NossoNumero, seuNumero = t.SeuNumero,
                        nomePagador = t.PagadorNome, identPagador = t.PagadorDocumento, dataMovimento = t.DataSituacao.Value.ToString("yyyy-MM-dd"), dataLancamento = data.Value.ToString("yyyy-MM-dd"),
                        valorNominal = t.Valor, valorMovimento = t.ValorPago, tipoMovimento = "CREDITO", descMovimento = "LIQUIDACAO"
                    }).ToList();
                return Results.Json(new { resultado, total = resultado.Count, pagina = int.TryParse(req.Query["pagina"], out var p) ? p : 0, totalPaginas = 1, quantidadePorPagina = resultado.Count });
            });
        }

        private bool SicrediAutorizado(HttpRequest req) => Autorizado(req) != null && !string.IsNullOrEmpty(req.Headers["x-api-key"]);

        private static string QrCode(Titulo t) => $"PIX|{t.TxId}|{t.Valor:0.00}";

        /// <summary>A one-page PDF with the lines given.</summary>
        private static byte[] Pdf(params string[] linhas)
        {
            var texto = string.Join("\n", linhas.Select((l, i) => $"BT /F1 11 Tf 40 {800 - i * 16} Td ({l.Replace("(", "").Replace(")", "")}) Tj ET"));
            var objetos = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                $"<< /Length {texto.Length} >>\nstream\n{texto}\nendstream"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var posicoes = new List<int>();
            for (int i = 0; i < objetos.Length; i++)
            {
                posicoes.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objetos[i]}\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append($"xref\n0 {objetos.Length + 1}\n0000000000 65535 f \n");
            foreach (var posicao in posicoes)
                pdf.Append($"{posicao:0000000000} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objetos.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }
    }
}
