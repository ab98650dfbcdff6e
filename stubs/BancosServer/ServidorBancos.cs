// Stand-in for the boleto APIs of Bradesco, Sicoob and Sicredi (replaces the banks' servers that
// BancosIntegracao.API calls). One local HTTP service on 127.0.0.1 and a free port: it issues and
// refreshes tokens that expire, stores the boletos it is sent and answers queries, due-date changes,
// write-offs and settlement lists from what it stored. Each bank keeps its own routes, as the client
// code calls them; an unknown nosso número gets 404, as a bank would answer.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace BancosServer
{
    public sealed partial class ServidorBancos : IAsyncDisposable
    {
        public const int Bradesco = 237, Sicoob = 756, Sicredi = 748;

        private WebApplication _app;
        private readonly ConcurrentDictionary<string, Sessao> _tokens = new();
        private readonly ConcurrentDictionary<string, Sessao> _refreshTokens = new();
        private readonly ConcurrentDictionary<string, int> _logins = new();
        private readonly ConcurrentDictionary<(int, string), Titulo> _titulos = new();
        private long _sequencia = 100000;

        /// <summary>Base address, ending in "/".</summary>
        public string Url { get; private set; }

        /// <summary>Lifetime, in seconds, of the access tokens issued from now on.</summary>
        public int ValidadeTokenSegundos { get; set; } = 3600;

        public static async Task<ServidorBancos> IniciarAsync()
        {
            var servidor = new ServidorBancos();
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            servidor._app = builder.Build();
            servidor.MapearSicredi(servidor._app);
            servidor.MapearSicoob(servidor._app);
            servidor.MapearBradesco(servidor._app);
            await servidor._app.StartAsync();
            servidor.Url = servidor._app.Urls.First().TrimEnd('/') + "/";
            return servidor;
        }

        /// <summary>How many tokens were issued (login or refresh) to this client.</summary>
        public int Logins(string cliente) => _logins.TryGetValue(cliente ?? "", out var n) ? n : 0;

        /// <summary>Every access token issued so far stops being accepted, as when the bank revokes it.</summary>
        public void ExpirarTokens()
        {
            foreach (var token in _tokens.Keys)
                _tokens[token] = _tokens[token] with { Expira = DateTime.MinValue };
        }

        /// <summary>The payer pays the slip: it becomes settled on that day with that amount.</summary>
        public void Liquidar(int banco, string nossoNumero, decimal valorPago, DateTime data)
        {
            if (!_titulos.TryGetValue((banco, nossoNumero), out var titulo) || titulo.Situacao != Situacao.Aberto)
                throw new InvalidOperationException($"Título {nossoNumero} não está em aberto no banco {banco}");
            titulo.Situacao = Situacao.Liquidado;
            titulo.ValorPago = valorPago;
            titulo.DataSituacao = data.Date;
            titulo.Historico.Add((DateTime.Now, "LIQUIDACAO"));
        }

        public async ValueTask DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }

        private sealed record Sessao(string Cliente, DateTime Expira);

        private enum Situacao { Aberto, Liquidado, Baixado }

        private sealed class Titulo
        {
            public int Banco;
            public string Conta;          // beneficiário (Sicredi), número do cliente (Sicoob), negociação (Bradesco)
            public string NossoNumero;
            public string SeuNumero;
            public int Produto;
            public decimal Valor;
            public DateTime Emissao;
            public DateTime Vencimento;
            public string PagadorNome;
            public string PagadorDocumento;
            public decimal Multa;
            public decimal Juros;
            public int DiasProtesto;
            public int DiasNegativacao;
            public Situacao Situacao;
            public DateTime? DataSituacao;
            public decimal ValorPago;
            public string CodigoBarras;
            public string LinhaDigitavel;
            public string TxId;
            public string DataMulta;
            public string DataJuros;
            public int CodigoBaixa;
            public List<(DateTime Data, string Descricao)> Historico = new();
        }

        /// <summary>
        /// Issues an access token (and a refresh token) to the client, valid for ValidadeTokenSegundos.
        /// </summary>
        private (string acesso, string refresh) EmitirToken(string cliente)
        {
            var acesso = Guid.NewGuid().ToString("N");
            var refresh = Guid.NewGuid().ToString("N");
            _tokens[acesso] = new Sessao(cliente, DateTime.UtcNow.AddSeconds(ValidadeTokenSegundos));
            _refreshTokens[refresh] = new Sessao(cliente, DateTime.UtcNow.AddSeconds(ValidadeTokenSegundos * 2));
            _logins.AddOrUpdate(cliente, 1, (_, n) => n + 1);
            return (acesso, refresh);
        }

        /// <summary>
        /// The client the request's Authorization header (with or without "Bearer ") was issued to;
        /// null when the token is unknown or expired.
        /// </summary>
        private string Autorizado(HttpRequest request)
        {
            var token = request.Headers.Authorization.ToString();
            if (token.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                token = token.Substring(7);
            return _tokens.TryGetValue(token.Trim(), out var sessao) && sessao.Expira > DateTime.UtcNow ? sessao.Cliente : null;
        }

        private static IResult NaoAutorizado() => Results.Json(new { error = "invalid_token", error_description = "Token ausente, inválido ou expirado" }, statusCode: 401);

        /// <summary>
        /// Stores a new slip, numbering it when no nosso número came. Returns the refusal, or null.
        /// </summary>
        private string Registrar(Titulo titulo)
        {
            if (titulo.Vencimento == default || titulo.Valor <= 0)
                return "Data de vencimento e valor são obrigatórios";
            if (string.IsNullOrEmpty(titulo.NossoNumero) || titulo.NossoNumero == "0")
                titulo.NossoNumero = Interlocked.Increment(ref _sequencia).ToString();
            titulo.Emissao = titulo.Emissao == default ? DateTime.Today : titulo.Emissao;
            titulo.TxId = Guid.NewGuid().ToString("N");
            Recalcular(titulo, "ENTRADA");
            return _titulos.TryAdd((titulo.Banco, titulo.NossoNumero), titulo) ? null : $"Nosso número {titulo.NossoNumero} já cadastrado";
        }

        /// <summary>Barcode and typeable line follow the due date and value; the event goes into the history.</summary>
        private static void Recalcular(Titulo titulo, string evento)
        {
            titulo.CodigoBarras = CodigoBarras(titulo);
            titulo.LinhaDigitavel = LinhaDigitavel(titulo.CodigoBarras);
            titulo.Historico.Add((DateTime.Now, evento));
        }

        private static IResult Recusa(int status, string mensagem) => Results.Json(new { codigo = status.ToString(), mensagem }, statusCode: status);

        private static IResult NaoEncontrado() => Recusa(404, "Título não encontrado");

        private static IResult NaoEmAberto() => Recusa(422, "Título não está em aberto");

        private Titulo Buscar(int banco, string conta, string nossoNumero)
        {
            return _titulos.TryGetValue((banco, nossoNumero ?? ""), out var titulo) && titulo.Conta == conta ? titulo : null;
        }

        private IEnumerable<Titulo> Titulos(int banco, string conta) => _titulos.Values.Where(t => t.Banco == banco && t.Conta == conta).OrderBy(t => t.NossoNumero);

        /// <summary>
        /// 44 digits: bank, currency 9, check digit, due factor, value in cents, and a 25-digit free
        /// field made of the nosso número and the account (Bradesco's: agency 4, carteira 2, nosso
        /// número 11, account 7 and "0"). The due factor counts days from 07/10/1997, restarting at
        /// 1000 on 22/02/2025.
        /// </summary>
        private static string CodigoBarras(Titulo titulo)
        {
            var corte = new DateTime(2025, 2, 22);
            var fator = titulo.Vencimento >= corte ? (titulo.Vencimento - corte).Days + 1000 : (titulo.Vencimento - new DateTime(1997, 10, 7)).Days;
            var campoLivre = titulo.Banco == Bradesco
                ? titulo.Conta.Substring(0, 4) + titulo.Produto.ToString("00") + Digitos(titulo.NossoNumero).PadLeft(11, '0') + titulo.Conta.Substring(4) + "0"
                : (Digitos(titulo.NossoNumero).PadLeft(11, '0') + Digitos(titulo.Conta).PadLeft(14, '0'));
            campoLivre = campoLivre.Substring(campoLivre.Length - 25);
            var semDv = titulo.Banco.ToString("000") + "9" + (fator % 10000).ToString("0000") + ((long)Math.Round(titulo.Valor * 100)).ToString("0000000000") + campoLivre;
            int soma = 0, peso = 2;
            for (int i = semDv.Length - 1; i >= 0; i--, peso = peso == 9 ? 2 : peso + 1)
                soma += (semDv[i] - '0') * peso;
            var dv = 11 - soma % 11;
            return semDv.Substring(0, 4) + (dv is 0 or 10 or 11 ? 1 : dv) + semDv.Substring(4);
        }

        /// <summary>The 47-digit typeable line of a barcode, each of the first three fields with its modulo-10 digit.</summary>
        private static string LinhaDigitavel(string cb)
        {
            static string Campo(string c)
            {
                int soma = 0, peso = 2;
                for (int i = c.Length - 1; i >= 0; i--, peso = 3 - peso)
                {
                    var p = (c[i] - '0') * peso;
                    soma += p / 10 + p % 10;
                }
                return c + (10 - soma % 10) % 10;
            }
            return Campo(cb.Substring(0, 4) + cb.Substring(19, 5)) + Campo(cb.Substring(24, 10)) + Campo(cb.Substring(34, 10)) + cb[4] + cb.Substring(5, 14);
        }

        private static string Digitos(string texto) => new string((texto ?? "").Where(char.IsDigit).ToArray());

        private static async Task<JsonElement> Corpo(HttpRequest request) => (await JsonDocument.ParseAsync(request.Body)).RootElement;

        private static string Texto(JsonElement e, string nome) =>
            e.ValueKind == JsonValueKind.Object && e.TryGetProperty(nome, out var v) && v.ValueKind != JsonValueKind.Null
                ? (v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText()) : null;

        private static decimal Numero(JsonElement e, string nome) =>
            decimal.TryParse(Texto(e, nome), NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d : 0;

        private static JsonElement Objeto(JsonElement e, string nome) =>
            e.ValueKind == JsonValueKind.Object && e.TryGetProperty(nome, out var v) ? v : default;

        /// <summary>A ddMMyyyy date sent as a number (a one-digit day loses its zero); 0 means none.</summary>
        private static DateTime? DataNumerica(string texto) => Data((texto ?? "").PadLeft(8, '0'), "ddMMyyyy");

        private static DateTime? Data(string texto, params string[] formatos) =>
            DateTime.TryParseExact(texto, formatos, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d.Date : null;
    }
}
