// Stand-in for the public CEP and CNPJ look-up services (replaces the servers that
// Lorlaren.ConsultaPublica.BuscarCepService and CnpjService call, through their UrlServico). A local
// HTTP service on 127.0.0.1 and a free port that answers from a JSON data file it is given:
//   { "enderecos": [ { "cep", "logradouro", "complemento", "bairro", "localidade", "uf", "ibge" } ],
//     "empresas":  [ { "cnpj", "nome", "fantasia", "email", "logradouro", "numero", "complemento",
//                      "bairro", "cep", "municipio", "uf" } ] }
// GET /ws/{cep}/json/ gives the address of that CEP, or {"erro": true} for a CEP it doesn't know;
// GET /v1/cnpj/{cnpj} gives the company with "status": "OK", or "status": "ERROR" and a message.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace ConsultaPublicaServer
{
    public sealed class ServidorConsultaPublica : IAsyncDisposable
    {
        public sealed record Endereco(string Cep, string Logradouro, string Complemento, string Bairro, string Localidade, string Uf, string Ibge);
        public sealed record Empresa(string Cnpj, string Nome, string Fantasia, string Email, string Logradouro, string Numero, string Complemento, string Bairro, string Cep, string Municipio, string Uf);
        private sealed record Dados(List<Endereco> Enderecos, List<Empresa> Empresas);

        private WebApplication _app;
        private Dados _dados;

        /// <summary>Base address, ending in "/".</summary>
        public string Url { get; private set; }

        /// <summary>The address for BuscarCepService.UrlServico ({0} takes the CEP).</summary>
        public string UrlCep => Url + "ws/{0}/json/";

        /// <summary>The address for CnpjService.UrlServico ({0} takes the CNPJ).</summary>
        public string UrlCnpj => Url + "v1/cnpj/{0}";

        public static async Task<ServidorConsultaPublica> IniciarAsync(string arquivoDados)
        {
            var servidor = new ServidorConsultaPublica { _dados = JsonSerializer.Deserialize<Dados>(File.ReadAllText(arquivoDados), JsonSerializerOptions.Web) };
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            servidor._app = builder.Build();
            servidor._app.MapGet("/ws/{cep}/json/", (string cep) => servidor.Cep(cep));
            servidor._app.MapGet("/v1/cnpj/{cnpj}", (string cnpj) => servidor.Cnpj(cnpj));
            await servidor._app.StartAsync();
            servidor.Url = servidor._app.Urls.First().TrimEnd('/') + "/";
            return servidor;
        }

        private IResult Cep(string cep)
        {
            var e = _dados.Enderecos?.FirstOrDefault(x => Digitos(x.Cep) == Digitos(cep));
            if (e == null)
                return Results.Json(new { erro = true });
            var d = Digitos(e.Cep);
            return Results.Json(new { cep = d.Substring(0, 5) + "-" + d.Substring(5), logradouro = T(e.Logradouro), complemento = T(e.Complemento), bairro = T(e.Bairro), localidade = T(e.Localidade), uf = T(e.Uf), ibge = T(e.Ibge) });
        }

        private IResult Cnpj(string cnpj)
        {
            var e = _dados.Empresas?.FirstOrDefault(x => Digitos(x.Cnpj) == Digitos(cnpj));
            if (e == null)
                return Results.Json(new { status = "ERROR", message = "CNPJ não encontrado" });
            var c = Digitos(e.Cnpj);
            var cep = Digitos(e.Cep);
            return Results.Json(new
            {
                status = "OK", cnpj = $"{c[..2]}.{c[2..5]}.{c[5..8]}/{c[8..12]}-{c[12..]}", nome = T(e.Nome), fantasia = T(e.Fantasia), email = T(e.Email),
                logradouro = T(e.Logradouro), numero = T(e.Numero), complemento = T(e.Complemento), bairro = T(e.Bairro),
                cep = cep.Length == 8 ? $"{cep[..2]}.{cep[2..5]}-{cep[5..]}" : T(e.Cep), municipio = T(e.Municipio), uf = T(e.Uf)
            });
        }

        /// <summary>A field the data file leaves out is answered empty, as the services do.</summary>
        private static string T(string texto) => texto ?? "";

        private static string Digitos(string texto) => new string((texto ?? "").Where(char.IsDigit).ToArray());

        public async ValueTask DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }
    }
}
