using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;

namespace Lorlaren.ConsultaPublica
{
    /// <summary>
    /// Consulta pública de CEP. Preenche logradouro, bairro e cidade do endereço informado.
    /// Retorna false quando o serviço responde que o CEP não existe; lança exceção quando o serviço
    /// não responde.
    /// </summary>
    public static class BuscarCepService
    {
        /// <summary>
        /// Endereço do serviço; {0} recebe o CEP só com números.
        /// </summary>
        public static string UrlServico { get; set; } = "https://viacep.com.br/ws/{0}/json/";

        public static bool ConsultarCep(Endereco endereco, Conexao conexao = null)
        {
            var cep = Funcoes.OnlyNumber(endereco.Cep);
            if (cep.Length != 8)
                return false;

            string resposta;
            using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) })
                resposta = http.GetStringAsync(string.Format(UrlServico, cep)).GetAwaiter().GetResult();

            var json = JObject.Parse(resposta);
            if (json["erro"] != null)
                return false;

            if (Funcoes.IsNotNull((string)json["logradouro"]))
                endereco.Logradouro = (string)json["logradouro"];
            if (Funcoes.IsNotNull((string)json["bairro"]))
                endereco.Bairro = (string)json["bairro"];
            if (Funcoes.IsNull(endereco.Complemento) && Funcoes.IsNotNull((string)json["complemento"]))
                endereco.Complemento = (string)json["complemento"];
            endereco.Cep = cep;

            long ibge;
            if (long.TryParse((string)json["ibge"], out ibge))
            {
                Cidade cidade;
                if (conexao != null)
                    cidade = new CidadeDal(conexao).CarregarIbge(ibge);
                else
                    using (var cx = new Conexao())
                        cidade = new CidadeDal(cx).CarregarIbge(ibge);
                if (cidade != null && cidade.Id > 0)
                    endereco.Cidade = cidade;
            }

            return true;
        }
    }
}
