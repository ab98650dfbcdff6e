/*
 * Wraps the Sicredi billing API: it obtains and caches an OAuth access token, builds the
 * authenticated headers for each call, and sends boleto registration, PDF, settlement, lookup and
 * statement requests through the base client's HTTP helpers. Every public method first calls
 * GetAuthorizedHeadersAsync, which goes through GetAccessTokenAsync and may trigger a new login.
 * Token state is kept in _tokens and _tokenObtainedAt, which both token methods update, so an
 * instance should not be shared across concurrent calls without care.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BancosIntegracao.API.Sicredi.DTOs;
using BancosIntegracao.API.ClientPartial;

namespace BancosIntegracao.API.Sicredi;

/// <summary>
/// Credentials and account identifiers used when logging in and building headers; ApiKey goes on
/// every token request and API call, and Beneficioario is read only by ConsultarExtrato.
/// </summary>
public class SicrediConfiguracoes
{
    public string Username { get; set; } = null;
    public string Cooperativa { get; set; } = null;
    public string Posto { get; set; } = null;
    public string ClientId { get; set; } = null;
    public string ClientSecret { get; set; } = null;
    public string Password { get; set; } = null;
    public string ApiKey { get; set; } = null;
    public string Beneficioario { get; set; } = null;
}


public class SicrediAPI : Client
{
    private readonly Ambiente _ambiente;
    /// <summary>
    /// Last token response, replaced by Logar or RefreshToken; null means the next call must log
    /// in.
    /// </summary>
    private Tokens _tokens;
    /// <summary>
    /// UTC time the cached token was received, the base for the expiry check.
    /// </summary>
    private DateTime _tokenObtainedAt;

    private readonly SicrediConfiguracoes _config;

    public SicrediAPI(Ambiente ambiente, SicrediConfiguracoes config, int timeoutInSeconds = 30) : base(ambiente, timeoutInSeconds)
    {
        // A null configuration fails at construction rather than at the first request.
        _config = config ?? throw new ArgumentNullException(nameof(config));

        _ambiente = ambiente;
    }

    /// <summary>
    /// The environment variable, when set, overrides both environments; otherwise non-production
    /// uses the sandbox path under the same host.
    /// </summary>
    protected override string BaseUrl =>
     Environment.GetEnvironmentVariable("LORLAREN_SICREDI_URL") ?? (_ambiente == Ambiente.Producao
         ? "https://api-parceiro.sicredi.com.br/"
         : "https://api-parceiro.sicredi.com.br/sb/");

    protected override async Task<Tokens> Logar()
    {
        var headers = new Dictionary<string, string>
            {
                {"x-api-key", _config.ApiKey},
                {"context", "COBRANCA"},
                {"Content-Type", "application/x-www-form-urlencoded"}
            };

        // Password grant with the cobranca scope, using the configured user credentials.
        var formData = new Dictionary<string, string>
            {
                {"username", _config.Username},
                {"password", _config.Password},
                {"scope", "cobranca"},
                {"grant_type", "password"}
            };

        var tokens = await PostFormUrlEncoded<Tokens>("auth/openapi/token", formData, headers);

        if (tokens != null)
        {
            // The timestamp moves only on success, but _tokens is overwritten either way, so a
            // null response clears the cache and forces a fresh login next time.
            _tokenObtainedAt = DateTime.UtcNow;
        }
        _tokens = tokens;

        return tokens;
    }

    protected override async Task<Tokens> RefreshToken(Tokens tokens)
    {
        // A missing refresh token is rejected before any request is sent.
        if (string.IsNullOrEmpty(tokens.RefreshToken))
        {
            throw new ArgumentException("O refresh token não pode ser nulo ou vazio.", nameof(tokens.RefreshToken));
        }
        var headers = new Dictionary<string, string>
            {
                {"Content-Type", "application/x-www-form-urlencoded"},
                {"x-api-key", _config.ApiKey!},
                {"context", "COBRANCA" }
            };

        var formData = new Dictionary<string, string>
{
    { "grant_type", "refresh_token" },
    { "refresh_token", tokens.RefreshToken }
};

        var newTokens = await PostFormUrlEncoded<Tokens>("auth/openapi/token", formData, headers);

        if (newTokens != null)
        {
            _tokenObtainedAt = DateTime.UtcNow;
        }

        _tokens = newTokens;

        return newTokens;
    }

    protected override async Task<string> GetAccessTokenAsync()
    {
        var now = DateTime.UtcNow;
        // Expiry is the receipt time plus Expiration seconds, less five minutes of margin.
        // Example: Expiration 3600 means the token is treated as expired 55 minutes after it was
        // obtained; with Expiration 300 it is expired immediately, so every call logs in again.
        var expiresAt = _tokens != null ? _tokenObtainedAt.AddSeconds(_tokens.Expiration).AddMinutes(-5) : DateTime.MinValue;

        if (_tokens == null || now >= expiresAt)
        {
            _tokens = await Logar();
        }
        else if (_tokens != null && now >= expiresAt)
        {
            _tokens = await RefreshToken(_tokens);
        }

        return _tokens?.AccessToken;
    }


    protected override async Task<Dictionary<string, string>> GetAuthorizedHeadersAsync()
    {
        var token = await GetAccessTokenAsync();

        // Cooperativa and posto come from the configuration, so one instance serves one account.
        return new Dictionary<string, string>
        {
            { "Authorization", $"Bearer {token}" },
            { "x-api-key", _config.ApiKey! },
            { "cooperativa", _config.Cooperativa!},
            { "posto", _config.Posto! }
        };
    }

    public async Task<SicrediBoletoResponseDto> RegistrarBoletoAsync(SicrediBoletoRequestDto dadosBoleto)
    {
        var headers = await GetAuthorizedHeadersAsync();
        return await PostAsync<SicrediBoletoResponseDto>("cobranca/boleto/v1/boletos", dadosBoleto, headers);
    }

    public async Task<byte[]> ImprimirBoletoAsync(string linhaDigitavel)
    {
        var headers = await GetAuthorizedHeadersAsync();
        return await GetBytesAsync($"cobranca/boleto/v1/boletos/pdf?linhaDigitavel={linhaDigitavel}", headers);
    }
    public async Task<SicrediBoletoLiquidadoResponseDto> ConsultarLiquidadosAsync(string codigoBeneficiario, DateTime data)
    {
        // Formatted as day/month/year, then escaped, so the slashes reach the query as %2F.
        string dataFiltro = data.ToString("dd/MM/yyyy");
        var headers = await GetAuthorizedHeadersAsync();
        var path = $"cobranca/boleto/v1/boletos/liquidados/dia?codigoBeneficiario={codigoBeneficiario}&dia={Uri.EscapeDataString(dataFiltro)}";
        return await GetAsync<SicrediBoletoLiquidadoResponseDto>(path, headers);
    }

    public async Task<SicrediBoletoNossoNumeroResponse> ConsultarNossoNumero(string codigoBeneficiario, string nossoNumero)
    {
        var headers = await GetAuthorizedHeadersAsync();
        // Both arguments are placed in the query exactly as given.
        var path = $"cobranca/boleto/v1/boletos?codigoBeneficiario={codigoBeneficiario}&nossoNumero={nossoNumero}";
        return await GetAsync<SicrediBoletoNossoNumeroResponse>(path, headers);
    }

    public async Task<SicrediExtratoFrancesinhaResponseDto> ConsultarExtrato(TipoMovimentoEnum tipoMovimento, string dataLancamento, int pagina = 0)
    {
        var headers = await GetAuthorizedHeadersAsync();
        var pathConsultarExtrato = new System.Text.StringBuilder();
        // Beneficiary, cooperative and posto come from the configuration; only the movement type,
        // launch date and page come from the caller.
        pathConsultarExtrato.Append($"?codigoBeneficiario={_config.Beneficioario}");
        pathConsultarExtrato.Append($"&cooperativa={_config.Cooperativa}");
        pathConsultarExtrato.Append($"&dataLancamento={dataLancamento}");
        pathConsultarExtrato.Append($"&pagina={pagina}");
        // The enum is sent by its member name, not its number.
        pathConsultarExtrato.Append($"&tipoMovimento={tipoMovimento.ToString()}");
        pathConsultarExtrato.Append($"&posto={_config.Posto}");
        var path = $"cobranca/v1/cobranca-financeiro/movimentacoes/{pathConsultarExtrato.ToString()}";

        return await GetAsync<SicrediExtratoFrancesinhaResponseDto>(path, headers);
    }
}
