/*
 * Wraps the Sicoob cobrança bancária v3 boleto endpoints on top of the shared Client base class.
 * The constructor loads an optional client certificate from SicoobConfiguracoes and hands it to
 * the base. Every public call then gets its headers from GetAuthorizedHeadersAsync, which goes
 * through GetAccessTokenAsync and, when a new token is due, Logar. Logar posts a
 * client-credentials form to the auth host and stores the response and its UTC receipt time in two
 * fields, which GetAccessTokenAsync reads to decide whether to log in again. In Homologacao both
 * token methods return a fixed placeholder without any network call.
 */
using BancosIntegracao.API.ClientPartial;
using BancosIntegracao.API.Sicoob.DTO;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace BancosIntegracao.API.Sicoob
{
    /// <summary>
    /// Settings for SicoobApi. ClientId goes into the token request and into every API request
    /// header. CertificadoBytes is optional, but when it is non-empty SenhaCertificado must be set.
    /// </summary>
    public class SicoobConfiguracoes
    {
        public string ClientId { get; set; }

        public byte[] CertificadoBytes { get; set; }

        public string SenhaCertificado { get; set; }
    }
    public class SicoobApi : Client
    {
        private readonly Ambiente _ambiente;
        /// <summary>
        /// Last token response from Logar. It stays null until a production login returns a
        /// response, and while it is null GetAccessTokenAsync logs in.
        /// </summary>
        private Sicoob.DTO.SicoobTokenResponse _tokenResponse;
        /// <summary>
        /// UTC time at which _tokenResponse was received. Together with ExpiresIn it gives the
        /// token's lifetime.
        /// </summary>
        private DateTime _tokenObtainedAt;
        private readonly SicoobConfiguracoes _config;

        /// <summary>
        /// GetCertificate runs inside the base constructor call, before this body. When no
        /// certificate bytes are given, a null certificate is passed to the base.
        /// </summary>
        public SicoobApi(Ambiente ambiente, SicoobConfiguracoes config, int timeoutInSeconds = 30) : base(ambiente,timeoutInSeconds,GetCertificate(config))
        {
           _config = config ?? throw new ArgumentNullException(nameof(config));
            _ambiente = ambiente;
        }

        /// <summary>
        /// Returns null when CertificadoBytes is null or empty, so no client certificate is used.
        /// Non-empty bytes with a null or empty password throw ArgumentException.
        /// </summary>
        private static X509Certificate2 GetCertificate(SicoobConfiguracoes config)
        {
            if (config.CertificadoBytes != null && config.CertificadoBytes.Length > 0)
            {
                if (string.IsNullOrEmpty(config.SenhaCertificado))
                    throw new ArgumentException("CertificatePassword é obrigatória quando usar CertificateBytes");

                // The flags ask for the private key to be exportable, persisted and kept in the
                // current user's key store rather than the machine store.
                return CertificateHelper.LoadCertificateFromBytes(
                    config.CertificadoBytes,
                    config.SenhaCertificado,
                    X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.UserKeySet);
            }


            return null;
        }
       
        protected override string BaseUrl
        {
            get
            {
                // The environment variable, when set, overrides the URL in every environment.
                // Otherwise Producao gets the production host and any other value gets the sandbox
                // path.
                return Environment.GetEnvironmentVariable("LORLAREN_SICOOB_URL") ?? (_ambiente == Ambiente.Producao
                    ? "https://api.sicoob.com.br/"
                    : "https://sandbox.sicoob.com.br/sicoob/sandbox/");
            }
        }

        protected override async Task<Tokens> Logar()
        {
            // Homologacao skips authentication and returns a fixed placeholder token with a large
            // expiration, the same placeholder that GetAccessTokenAsync returns.
            if (_ambiente == Ambiente.Homologacao)
            {
                return new Tokens
                {
                    AccessToken = "SANDBOX_ACCESS_TOKEN",
                    RefreshToken = null,
                    Expiration = 999999,
                    RefreshExpiration = 0
                };
            }
            var headers = new Dictionary<string, string>
            {
                { "Content-Type", "application/x-www-form-urlencoded" }
            };

            // Client-credentials grant. The form identifies the caller by client_id and requests
            // scopes for querying, creating and changing boletos.
            var body = new Dictionary<string, string>
            {
                { "client_id", _config.ClientId },
                { "grant_type", "client_credentials" },
                { "scope", "boletos_consulta boletos_inclusao boletos_alteracao " }
            };

            try
            {
                // The auth host is separate from BaseUrl and has its own environment variable
                // override. The response is assigned to the field before the null check, so a null
                // result also clears any earlier token.
                _tokenResponse = await PostFormUrlEncoded<Sicoob.DTO.SicoobTokenResponse>(
                    "auth/realms/cooperado/protocol/openid-connect/token",
                    body,
                    headers,
                    Environment.GetEnvironmentVariable("LORLAREN_SICOOB_AUTH_URL") ?? "https://auth.sicoob.com.br/");

                if (_tokenResponse != null)
                {
                    // The timestamp is taken on receipt, so GetAccessTokenAsync counts the token's
                    // lifetime from here. A missing ExpiresIn becomes 0 in the returned Tokens.
                    _tokenObtainedAt = DateTime.UtcNow;
                    return new Tokens
                    {
                        AccessToken = _tokenResponse.AccessToken,
                        RefreshToken = null,
                        Expiration = _tokenResponse.ExpiresIn ?? 0,
                        RefreshExpiration = 0
                    };
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown inside the try is rethrown with a Portuguese prefix on its
                // message, with the original kept as the inner exception.
                throw new Exception("Erro ao fazer login no Sicoob: " + ex.Message, ex);
            }

            // Reached only when the token response is null, and callers then get null instead of
            // tokens.
            return null;
        }


        /// <summary>
        /// Logar always sets RefreshToken to null, so a refresh is a full new login and the passed
        /// tokens are ignored.
        /// </summary>
        protected override async Task<Tokens> RefreshToken(Tokens tokens)
        {
                return await this.Logar();
        }

        protected override async Task<string> GetAccessTokenAsync()
        {
            if (_ambiente == Ambiente.Homologacao)
            {
                return "SANDBOX_ACCESS_TOKEN";
            }
            var now = DateTime.UtcNow;
            // The token counts as expired five minutes before its real end. With ExpiresIn 3600 it
            // is reused for 55 minutes. With ExpiresIn 300 or less, or null (taken as 0),
            // expiresAt falls at or before the receipt time, so every call logs in again.
            var expiresAt = _tokenResponse != null
                ? _tokenObtainedAt.AddSeconds(_tokenResponse.ExpiresIn ?? 0).AddMinutes(-5)
                : DateTime.MinValue;

            // A new login updates _tokenResponse and _tokenObtainedAt through Logar. If Logar
            // returns null, this method returns null too.
            if (_tokenResponse == null || now >= expiresAt)
            {
                var tokens = await this.Logar();
                return tokens?.AccessToken;
            }

            return _tokenResponse.AccessToken;
        }

        /// <summary>
        /// Each public API method calls this first, so the token check and any new login happen per
        /// request. If the token is null, the Authorization value becomes "Bearer " with nothing
        /// after it.
        /// </summary>
        protected override async Task<Dictionary<string, string>> GetAuthorizedHeadersAsync()
        {
            var token = await GetAccessTokenAsync();

            // client_id is sent as a header next to the bearer token on every API call.
            var headers = new Dictionary<string, string>
            {
                { "Content-Type", "application/json" },
                { "Authorization", $"Bearer {token}" },
                { "Accept", "application/json" },
                {
                    "client_id",_config.ClientId }
            };

            return headers;
        }

        /// <summary>
        /// Writes the base URL to the console, then posts the boleto as the request body to the
        /// boletos endpoint.
        /// </summary>
        public async Task<object> RegistrarBoletoAsync(SicoobBoletoRequestDTO boleto)
        {
            Console.WriteLine("ROTA: " + BaseUrl);
            var headers = await GetAuthorizedHeadersAsync();
            return await this.PostAsync<object>(
                "cobranca-bancaria/v3/boletos",
                boleto,
                headers);
        }

        /// <summary>
        /// Builds the query string by hand. numeroCliente and codigoModalidade are always included,
        /// even when null or empty. Optional strings are added only when they are not null or
        /// whitespace, and optional numbers only when they have a value.
        /// </summary>
        public async Task<object> ConsultarBoletosAsync(string numeroCliente, string codigoModalidade, string linhaDigitavel = null, string codigoBarras = null,
            int? nossoNumero = null, int? numeroContratoCobranca = null, string codigoBeneficiario = null, string cooperativa = null, DateTime? dataLancamento = null, int? pagina = null, string tipoMovimento = null, string posto = null)

        {
            var headers = await GetAuthorizedHeadersAsync();

            var queryParams = new List<string>
    {
        $"numeroCliente={numeroCliente}",
        $"codigoModalidade={codigoModalidade}"
    };

            if (!string.IsNullOrWhiteSpace(linhaDigitavel))
                queryParams.Add($"linhaDigitavel={linhaDigitavel}");

            if (!string.IsNullOrWhiteSpace(codigoBarras))
                queryParams.Add($"codigoBarras={codigoBarras}");

            if (nossoNumero.HasValue)
                queryParams.Add($"nossoNumero={nossoNumero.Value}");

            if (numeroContratoCobranca.HasValue)
                queryParams.Add($"numeroContratoCobranca={numeroContratoCobranca.Value}");

            if (!string.IsNullOrWhiteSpace(codigoBeneficiario))
                queryParams.Add($"codigoBeneficiario={codigoBeneficiario}");

            if (!string.IsNullOrWhiteSpace(cooperativa))
                queryParams.Add($"cooperativa={cooperativa}");

            // Only the date part is sent, as a four-digit year, month and day joined by hyphens.
            // The time of day is dropped.
            if (dataLancamento.HasValue)
                queryParams.Add($"dataLancamento={dataLancamento.Value:yyyy-MM-dd}");

            if (pagina.HasValue)
                queryParams.Add($"pagina={pagina.Value}");

            if (!string.IsNullOrWhiteSpace(tipoMovimento))
                queryParams.Add($"tipoMovimento={tipoMovimento}");

            if (!string.IsNullOrWhiteSpace(posto))
                queryParams.Add($"posto={posto}");

            // Values go in as given, joined by &. For example, numeroCliente 123, codigoModalidade
            // 1 and pagina 2 give numeroCliente=123&codigoModalidade=1&pagina=2.
            var query = string.Join("&", queryParams);

            return await this.GetAsync<object>(
                $"cobranca-bancaria/v3/boletos?{query}",
                 headers);
        }
        /// <summary>
        /// Both required identifiers are checked before any token work, so missing input fails
        /// without a network call.
        /// </summary>
        public async Task<object> ConsultarBoletoPorPagadorAsync(
          string numeroCpfCnpj,
          string numeroCliente,
          short? codigoSituacao = null,
          string dataInicio = null,
          string dataFim = null)
        {
            if (string.IsNullOrWhiteSpace(numeroCpfCnpj))
                throw new ArgumentException("O parâmetro numeroCpfCnpj é obrigatório.");

            if (string.IsNullOrWhiteSpace(numeroCliente))
                throw new ArgumentException("O parâmetro numeroCliente é obrigatório.");

            var headers = await GetAuthorizedHeadersAsync();
            // The CPF/CNPJ goes into the path, not the query. numeroCliente is the only query
            // value that is always present.
            var queryParams = new List<string> { $"numeroCliente={numeroCliente}" };


            if (codigoSituacao.HasValue)
                queryParams.Add($"codigoSituacao={codigoSituacao.Value}");
            // Dates are strings passed through unchanged. They are skipped only when null or
            // empty, so a whitespace-only value is still sent, unlike in the whitespace checks
            // used elsewhere.
            if (!string.IsNullOrEmpty(dataInicio))
                queryParams.Add($"dataInicio={dataInicio}");

            if (!string.IsNullOrEmpty(dataFim))
                queryParams.Add($"dataFim={dataFim}");

            var query = string.Join("&", queryParams);
            // For example, CPF/CNPJ 123, client 456 and codigoSituacao 1 give
            // cobranca-bancaria/v3/pagadores/123/boletos?numeroCliente=456&codigoSituacao=1.
            var path = $"cobranca-bancaria/v3/pagadores/{numeroCpfCnpj}/boletos?{query}";

            return await this.GetAsync<object>(path,headers);
        }

        /// <summary>
        /// Posts the SicoobBoletoBaixaDTO body to the movimentacoes path. The next two methods use
        /// the same path, one querying by codigoSolicitacao and the other downloading by
        /// codigoSolicitacao plus idArquivo.
        /// </summary>
        public async Task<object> BoletoMovimentacaoPostAsync(SicoobBoletoBaixaDTO consulta)
        {
            var headers = await GetAuthorizedHeadersAsync();
            return await this.PostAsync<object>(
                "cobranca-bancaria/v3/boletos/movimentacoes",
                consulta,
                headers);
        }

        /// <summary>
        /// Both ids go in the query string. The client number is an int here, while
        /// SicoobBoletoBaixaDTO holds it as a long.
        /// </summary>
        public async Task<object> ConsultarSituacaoDaMovimentacaoAsync(int numeroCliente,int codigoSolicitacao)
        {
            var headers = await GetAuthorizedHeadersAsync();
            return await this.GetAsync<object>($"cobranca-bancaria/v3/boletos/movimentacoes?numeroCliente={numeroCliente}&codigoSolicitacao={codigoSolicitacao}", headers);
        }


        public async Task<object> BaixarMovimentacoesArquivo(int numeroCliente, int codigoSolicitacao, int idArquivo)
        {
            var headers = await GetAuthorizedHeadersAsync();
            return await this.GetAsync<object>($"cobranca-bancaria/v3/boletos/movimentacoes/download?numeroCliente={numeroCliente}&codigoSolicitacao={codigoSolicitacao}&idArquivo={idArquivo}", headers);
        }

        /// <summary>
        /// Sends the change set with PATCH to the boleto named by nossoNumero in the path. Groups
        /// left null in SicoobBoletoAlteracaoDTO are not written, so only the filled sections go
        /// out.
        /// </summary>
        public async Task<object> AlterarBoletoAsync(string nossoNumero, SicoobBoletoAlteracaoDTO alteracao)
        {
            var headers = await GetAuthorizedHeadersAsync();

            return await this.PatchAsync<object>(
                $"cobranca-bancaria/v3/boletos/{nossoNumero}",
                alteracao,
                headers);
        }

    }

}
