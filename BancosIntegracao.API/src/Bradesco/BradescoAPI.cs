/*
 * Wraps Bradesco's boleto endpoints on top of the shared Client base, handling client-credentials
 * login over a client certificate and reuse of the bearer token. The constructor hands the base a
 * certificate loaded from configuration. Each public operation asks GetAuthorizedHeadersAsync for
 * headers, which calls GetAccessTokenAsync, which either reuses a live token or calls Logar.
 * Tokens are kept both per instance and in a static dictionary keyed by environment and client id,
 * so a new instance with the same credentials can pick up a token another instance obtained. Login
 * and the single-boleto query retry transport failures, and the single query logs in again once
 * after a 401.
 */
using BancosIntegracao.API.ClientPartial;
using BancosIntegracao.API.Bradesco.DTOs;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace BancosIntegracao.API.Bradesco
{
    public class BradescoAPI : Client
    {
        private readonly Ambiente _ambiente;
        /// <summary>
        /// Instance copy of the latest token response; null until Logar succeeds or
        /// GetAccessTokenAsync adopts the shared cached entry.
        /// </summary>
        private BradescoTokenResponse? _tokenResponse;
        /// <summary>
        /// UTC moment the token in _tokenResponse was obtained; expiry is computed from it plus
        /// ExpiresIn.
        /// </summary>
        private DateTime _tokenObtainedAt;
        private readonly BradescoConfiguracoes _config;

        /// <summary>
        /// Cache key joins environment and ClientId, so sandbox and production tokens for the same
        /// client id stay separate.
        /// </summary>
        private string ChaveToken => $"{_ambiente}|{_config.ClientId}";

        // token compartilhado entre instâncias da classe; é bearer de curta vida.
        private static readonly ConcurrentDictionary<string, TokenEmCache> _tokensEmCache = new();

        /// <summary>
        /// Pairs a token response with its UTC acquisition time, so an instance reading the shared
        /// cache computes the same expiry as the instance that logged in.
        /// </summary>
        private sealed class TokenEmCache
        {
            public BradescoTokenResponse Resposta { get; set; } = null!;
            public DateTime ObtidoEm { get; set; }
        }
  
   
        /// <summary>
        /// The base constructor runs before this body, so the certificate is built by a static
        /// helper; a null config reaches the base with no certificate and is then rejected here.
        /// </summary>
        public BradescoAPI(Ambiente ambiente, BradescoConfiguracoes config, int timeoutInSeconds = 30)
            : base(ambiente, timeoutInSeconds, GetCertificate(config))
        {
           
            _config = config ?? throw new ArgumentNullException(nameof(config));
            _ambiente = ambiente;
        }

        private static X509Certificate2? GetCertificate(BradescoConfiguracoes config)
        {
            // Without certificate bytes, null is returned and the base receives no client
            // certificate.
            if (config?.CertificadoBytes != null && config.CertificadoBytes.Length > 0)
            {
                if (string.IsNullOrEmpty(config.SenhaCertificado))
                {
                    throw new ArgumentException("CertificatePassword é obrigatória quando usar CertificateBytes");
                }
                // The private key is loaded exportable and persisted in the current user's key
                // store.
                return CertificateHelper.LoadCertificateFromBytes(config.CertificadoBytes, config.SenhaCertificado,
                    X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.UserKeySet);
            }
            return null;
        }

        /// <summary>
        /// The environment variable overrides the host when set; otherwise any environment other
        /// than Producao goes to the sandbox host.
        /// </summary>
        protected override string BaseUrl => Environment.GetEnvironmentVariable("LORLAREN_BRADESCO_URL") ?? (_ambiente != Ambiente.Producao
            ? "https://openapisandbox.prebanco.com.br/"
            : "https://openapi.bradesco.com.br/");

        protected override async Task<ClientPartial.Tokens> Logar()
        {
            var headers = new Dictionary<string, string>
            {
                { "Content-Type", "application/x-www-form-urlencoded" }
            };

            var formData = new Dictionary<string, string>
            {
                { "grant_type", "client_credentials" },
                { "client_id", _config.ClientId },
                { "client_secret", _config.ClientSecret }
            };

            try
            {
                // Only transport errors are retried; a non-null response is stored on the instance
                // and in the shared cache under ChaveToken before being converted.
                _tokenResponse = await RepetirEmFalhaDeTransporte(() =>
                    PostFormUrlEncoded<BradescoTokenResponse>(
                        "auth/server-mtls/v2/token",
                        formData,
                        headers));

                if (_tokenResponse != null)
                {
                    _tokenObtainedAt = DateTime.UtcNow;
                    _tokensEmCache[ChaveToken] = new TokenEmCache
                    {
                        Resposta = _tokenResponse,
                        ObtidoEm = _tokenObtainedAt
                    };

                    // ExpiresIn arrives as a string; a value that does not parse becomes an
                    // expiration of 0.
                    return new ClientPartial.Tokens
                    {
                        AccessToken = _tokenResponse.AccessToken,
                        RefreshToken = null, // Bradesco uses client credentials flow
                        Expiration = int.TryParse(_tokenResponse.ExpiresIn, out int val) ? val : 0,
                        RefreshExpiration = 0
                    };
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the third transport failure, is rethrown as a plain
                // Exception carrying the innermost message, with the original kept as inner
                // exception.
                throw new Exception($"Erro ao fazer login no Bradesco: {ex.GetBaseException().Message}", ex);
            }

            // Reached only when the token endpoint returned a null body; callers then get a null
            // token.
            return null;
        }

        //bradesco faz truque de troca o conjunto de ips durante a requisição e derruba conexões em andamento.
        //vale a pena ser paciente na grande maioria desos casos (desconexão por serviço indisponivel também funciona com retry).
        private static async Task<T> RepetirEmFalhaDeTransporte<T>(Func<Task<T>> chamada)
        {
            // The loop is bounded by the catch filter: attempts 1 and 2 swallow
            // HttpRequestException and wait 1 s, then 2 s; on attempt 3 the filter is false and
            // the exception propagates. Other exception types are never retried.
            for (int tentativa = 1; ; tentativa++)
            {
                try
                {
                    return await chamada();
                }
                catch (System.Net.Http.HttpRequestException) when (tentativa < 3)
                {
                    await Task.Delay(1000 * tentativa);
                }
            }
        }

        /// <summary>
        /// No refresh token is issued, so a refresh is a fresh login and the passed tokens are
        /// ignored.
        /// </summary>
        protected override async Task<ClientPartial.Tokens> RefreshToken(ClientPartial.Tokens tokens)
        {
            // Bradesco uses client credentials, so just login again
            return await Logar();
        }

        protected override async Task<string> GetAccessTokenAsync()
        {
            var now = DateTime.UtcNow;

            // The shared cache is read only when this instance has no token, so an expired
            // instance token is renewed through Logar rather than replaced by a cached one.
            if (_tokenResponse == null && _tokensEmCache.TryGetValue(ChaveToken, out var emCache))
            {
                _tokenResponse = emCache.Resposta;
                _tokenObtainedAt = emCache.ObtidoEm;
            }

            // Expiry is obtained time plus ExpiresIn minus five minutes: obtained at 12:00 with
            // ExpiresIn "3600" gives 12:55, so calls from 12:55 on log in again. An ExpiresIn that
            // does not parse gives obtained time minus five minutes, so every call logs in.
            var tokenExpiresAt = _tokenResponse != null
                ? _tokenObtainedAt.AddSeconds(int.TryParse(_tokenResponse.ExpiresIn, out int val) ? val : 0).AddMinutes(-5)
                : DateTime.MinValue;

            if (_tokenResponse == null || now >= tokenExpiresAt)
            {
                var tokens = await Logar();
                // Logar itself updates _tokenResponse and the cache; a null Tokens result yields a
                // null token.
                return tokens?.AccessToken;
            }

            return _tokenResponse.AccessToken;
        }

        protected override async Task<Dictionary<string, string>> GetAuthorizedHeadersAsync()
        {
            var token = await GetAccessTokenAsync();
            // The token goes into Authorization as it is, with no scheme prefix added here; a null
            // token becomes an empty header value.
            return new Dictionary<string, string>
            {
                { "Authorization", token ?? "" },
                { "Content-Type", "application/json" },
                { "Accept", "application/json" }
            };
        }

   

        /// <summary>
        /// Like the next three methods, fetches headers and posts once, with no transport retry and
        /// no 401 recovery; the response is deserialized as object.
        /// </summary>
        public async Task<object> RegistrarBoletoAsync(BradescoBoletoRequestDTO boleto)
        {
            var headers = await GetAuthorizedHeadersAsync();

            return await PostAsync<object>("boleto/cobranca-registro/v1/cobranca", boleto, headers);
        }
        

     
        public async Task<object> ConsultarBoletosLiquidadosAsync(BradescoBoletoLiquidadoRequestDTO requestBody)
        {
            var headers = await GetAuthorizedHeadersAsync();

            return await PostAsync<object>("boleto/cobranca-lista/v1/listar", requestBody, headers);
        }

        public async Task<object> BaixarBoletoAsync(BradescoBoletoBaixaDTO requestBody)
        {
            var headers = await GetAuthorizedHeadersAsync();

            return await PostAsync<object>("boleto/cobranca-baixa/v1/baixar", requestBody, headers);
        }

        public async Task<object> ConsultarBoletosPendentesLiquidacaoAsync(BradescoBoletoPendentes requestBody)
        {
            var headers = await GetAuthorizedHeadersAsync();

            return await PostAsync<object>("boleto/cobranca-pendente/v1/listar", requestBody, headers);
        }

        public async Task<object> ConsultarBoletoUnicoAsync(BradescoBoletoConsultaUnicaDTO requestBody)
        {
            try
            {
                // Headers are fetched inside the retried lambda, so each attempt uses the current
                // token.
                return await RepetirEmFalhaDeTransporte(async () =>
                {
                    var headers = await GetAuthorizedHeadersAsync();
                    return await PostAsync<object>("boleto/cobranca-consulta/v1/consultar", requestBody, headers);
                });
            }
            catch (Exception ex) when (ex.Message.StartsWith("401"))
            {
                // token em cache pode já ter sido invalidado (vagas demais consumidas, ou
                // outra instância já gastou o token): renova e tenta de novo.
                _tokensEmCache.TryRemove(ChaveToken, out _);
                // Clearing both the shared entry and the instance token makes the next
                // GetAccessTokenAsync call Logar, unless another instance refills the cache first.
                _tokenResponse = null;

                // Second and last round: a 401 here, or a third transport failure, propagates to
                // the caller.
                return await RepetirEmFalhaDeTransporte(async () =>
                {
                    var headers = await GetAuthorizedHeadersAsync();
                    return await PostAsync<object>("boleto/cobranca-consulta/v1/consultar", requestBody, headers);
                });
            }
        }
    }
}
