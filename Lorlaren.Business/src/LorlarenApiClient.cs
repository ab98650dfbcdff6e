/*
 * Calls a remote HTTP API to generate a remittance for a set of invoices, then loads the resulting
 * record from the local database. Each request gets its own HttpClient carrying the API key
 * header. It posts a JSON body built from the invoice ids and the current session's company and
 * user, and passes the response to TratarRetorno, which logs failures. On success the id in the
 * response drives a full load through ContaRemessaDal; on failure the caller gets an
 * ArgumentException pointing to the system logs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Newtonsoft.Json.Linq;
using Lorlaren.Core.Dal;

namespace Lorlaren.Business
{
    public static class LorlarenApiClient
    {


        private const string BaseUrl = "https://api.lojaexemplo.example/";
        private const string APIKEYNAME = "LorlarenLojaExemplo-ApiKey";
        private const string APIKEY = "YOUR_API_KEY";
        private static string apiToken { get; set; }
        private const string TOKENNAME = "Authorization";

        /// <summary>
        /// Reads and logs the response body only when the status is unsuccessful, together with the
        /// route and status code, and returns the success flag so the caller decides whether to
        /// continue or throw.
        /// </summary>
        private static async Task<bool> TratarRetorno(string rota, HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                Funcoes.GravarLog($"LorlarenApiClient {rota}{Environment.NewLine}StatusCode: {response.StatusCode}{Environment.NewLine}Content: {content}");
            }

            return response.IsSuccessStatusCode;

        }

        /// <summary>
        /// Builds a new client on every call with the base address and the API key header; the
        /// caller owns it and must dispose it, as the using block below does.
        /// </summary>
        private static HttpClient GetClient()
        {
            return new HttpClient
            {
                BaseAddress = new Uri(BaseUrl),
                DefaultRequestHeaders =
                {
                    { APIKEYNAME, APIKEY }
                }
            };
        }


        public static async Task<ContaRemessa> GerarRemessaApiAsync(List<Fatura> faturas, long contaId)
        {
            string rota = "api/gerarremessa";

            using (var client = GetClient())
            {
                // Duplicate invoices are sent only once: invoices with ids 3, 3 and 5 give
                // FaturaIds [3, 5].
                var ids = faturas.Select(x=>x.Id).Distinct().ToList();

                var dto = new GerarRemessaDTO()
                {
                    ContaId = contaId,
                    FaturaIds = ids,
                    EmpresaId = Sessao.Current.Acesso.Empresa.Id,
                    UsuarioId = Sessao.Current.Acesso.Usuario.Id,

                };
               
                var jsonContent = JsonConvert.SerializeObject(dto);
                var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                using (var response = await client.PostAsync(rota, content))
                {
                    if (await TratarRetorno(rota, response))
                    {
                        var result = await response.Content.ReadAsStringAsync();
                        JObject json = JObject.Parse(result);
                        int id = json["id"].Value<int>();
                        using (Conexao c = new())
                        {
                           return new ContaRemessaDal(c).Carregar(id, CargaBusca.Completa);
                        }
                    }
                    throw new ArgumentException("Erro ao gerar remessa. Consulte os logs do sistema");
                }
            }
        }


    }


}
