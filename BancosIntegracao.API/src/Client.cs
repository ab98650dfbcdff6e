/*
 * Gives the bank clients their shared HTTP plumbing, and every request helper ends in SendAsync.
 * The typed helpers go through EnviarAsync, which reads the reply as text and deserialises it into
 * T, while GetBytesAsync keeps the raw bytes. SendAsync builds the URL, copies the headers, sends
 * the request and throws on any status outside 2xx, so the helpers only ever see successful
 * replies. Subclasses supply BaseUrl and the login and token members.
 */
using BancosIntegracao.API.ClientPartial;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace BancosIntegracao.API
{
    /// <summary>
    /// Base of the bank clients. One HttpClient per instance, carrying the client certificate when
    /// one is given. Paths are relative to BaseUrl (or to the base URL passed in), bodies go and
    /// come as JSON through System.Text.Json. A reply outside 2xx throws an Exception whose message
    /// starts with the status code ("401 - ...") followed by the reply body.
    /// </summary>
    public abstract class Client : IDisposable
    {
        private readonly HttpClient _httpClient;

        protected Client(Ambiente ambiente, int timeoutInSeconds, X509Certificate2 certificado = null)
        {
            var handler = new HttpClientHandler();
            if (certificado != null)
            {
                handler.ClientCertificateOptions = ClientCertificateOption.Manual;
                handler.ClientCertificates.Add(certificado);
            }
            // A timeoutInSeconds of zero or less is rejected by the Timeout setter, and a request
            // that runs past the limit ends in a TaskCanceledException.
            _httpClient = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(timeoutInSeconds) };
        }

        protected abstract string BaseUrl { get; }

        /// <summary>
        /// Nothing in this class calls these four abstract members; each bank client implements its
        /// own login, refresh and header building.
        /// </summary>
        protected abstract Task<Tokens> Logar();

        protected abstract Task<Tokens> RefreshToken(Tokens tokens);

        protected abstract Task<string> GetAccessTokenAsync();

        protected abstract Task<Dictionary<string, string>> GetAuthorizedHeadersAsync();

        /// <summary>
        /// This is the only helper that takes a base URL, so a form post can go to a host other
        /// than BaseUrl. The form content sets its own Content-Type.
        /// </summary>
        protected Task<T> PostFormUrlEncoded<T>(string path, Dictionary<string, string> formData, Dictionary<string, string> headers, string baseUrl = null)
        {
            return EnviarAsync<T>(HttpMethod.Post, path, new FormUrlEncodedContent(formData), headers, baseUrl);
        }

        protected Task<T> PostAsync<T>(string path, object body, Dictionary<string, string> headers)
        {
            return EnviarAsync<T>(HttpMethod.Post, path, ConteudoJson(body), headers, null);
        }

        protected Task<T> PatchAsync<T>(string path, object body, Dictionary<string, string> headers)
        {
            return EnviarAsync<T>(HttpMethod.Patch, path, ConteudoJson(body), headers, null);
        }

        protected Task<T> GetAsync<T>(string path, Dictionary<string, string> headers)
        {
            return EnviarAsync<T>(HttpMethod.Get, path, null, headers, null);
        }

        protected async Task<byte[]> GetBytesAsync(string path, Dictionary<string, string> headers)
        {
            // The using block disposes the response once the bytes are read.
            using (var response = await SendAsync(HttpMethod.Get, path, null, headers, null))
            {
                return await response.Content.ReadAsByteArrayAsync();
            }
        }

        private static HttpContent ConteudoJson(object body)
        {
            // Serialising through the runtime type writes the properties of a derived object, and
            // a null body becomes the JSON text null.
            return new StringContent(JsonSerializer.Serialize(body, body?.GetType() ?? typeof(object)), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// An empty reply body gives default(T). For T object the reply comes back as a JsonElement.
        /// </summary>
        private async Task<T> EnviarAsync<T>(HttpMethod method, string path, HttpContent content, Dictionary<string, string> headers, string baseUrl)
        {
            using (var response = await SendAsync(method, path, content, headers, baseUrl))
            {
                var corpo = await response.Content.ReadAsStringAsync();
                // Default serializer options match property names case-sensitively, so the reply
                // DTOs depend on their JsonPropertyName attributes.
                return string.IsNullOrWhiteSpace(corpo) ? default : JsonSerializer.Deserialize<T>(corpo);
            }
        }

        private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, HttpContent content, Dictionary<string, string> headers, string baseUrl)
        {
            var request = new HttpRequestMessage(method, new Uri(new Uri(baseUrl ?? BaseUrl), path)) { Content = content };
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    // The content already carries its own Content-Type.
                    if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                        continue;
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            var response = await _httpClient.SendAsync(request);
            if (!response.IsSuccessStatusCode)
            {
                var erro = $"{(int)response.StatusCode} - {await response.Content.ReadAsStringAsync()}";
                // The response is disposed here because the caller never receives an error reply;
                // on success the caller owns the response and disposes it.
                response.Dispose();
                throw new Exception(erro);
            }
            return response;
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }
    }
}
