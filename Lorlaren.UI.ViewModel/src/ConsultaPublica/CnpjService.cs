/*
 * Fills company, person or account-holder records from a public CNPJ lookup. The private Consultar
 * sends one blocking GET to UrlServico with the digits of the CNPJ. It rejects any status other
 * than OK, maps the JSON into a DadosCnpj, and looks up the city in the local database by state
 * and municipality. Each public overload copies that result onto its own record type, with its own
 * rules for e-mail and city. HTTP failures, timeouts and "not found" answers all reach the caller
 * as exceptions, and nothing is changed on the record in those cases.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net.Http;

namespace Lorlaren.ConsultaPublica
{
    /// <summary>
    /// Consulta pública de CNPJ. Preenche razão social, nome fantasia, e-mail e endereço do cadastro
    /// (empresa, pessoa ou titular da conta) com os dados que o serviço devolve.
    /// </summary>
    public static class CnpjService
    {
        /// <summary>
        /// Endereço do serviço; {0} recebe o CNPJ só com números.
        /// </summary>
        public static string UrlServico { get; set; } = "https://receitaws.com.br/v1/cnpj/{0}";

        private sealed class DadosCnpj
        {
            public string RazaoSocial, NomeFantasia, Email;
            /// <summary>
            /// The address is created up front so Consultar can set its fields directly.
            /// </summary>
            public Endereco Endereco = new Endereco();
        }

        private static DadosCnpj Consultar(string cnpj)
        {
            string resposta;
            // A 30-second timeout bounds the blocking wait, and GetResult rethrows any HTTP
            // failure to the caller.
            using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) })
                resposta = http.GetStringAsync(string.Format(UrlServico, Funcoes.OnlyNumber(cnpj))).GetAwaiter().GetResult();

            var json = JObject.Parse(resposta);
            // The status comparison ignores case, and any other status throws ArgumentException
            // carrying the service message or a default text.
            if (!string.Equals((string)json["status"], "OK", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException(Funcoes.IsNotNull((string)json["message"]) ? (string)json["message"] : "CNPJ não encontrado");

            // An empty trade name falls back to the legal name, so NomeFantasia is filled whenever
            // nome is.
            var dados = new DadosCnpj
            {
                RazaoSocial = (string)json["nome"],
                NomeFantasia = Funcoes.IsNotNull((string)json["fantasia"]) ? (string)json["fantasia"] : (string)json["nome"],
                Email = (string)json["email"]
            };
            dados.Endereco.Logradouro = (string)json["logradouro"];
            dados.Endereco.Numero = (string)json["numero"];
            dados.Endereco.Complemento = (string)json["complemento"];
            dados.Endereco.Bairro = (string)json["bairro"];
            // A missing cep becomes an empty string before digits are kept.
            dados.Endereco.Cep = Funcoes.OnlyNumber((string)json["cep"] ?? string.Empty);
            var uf = (string)json["uf"];
            var municipio = (string)json["municipio"];
            // The city is looked up only when both state and municipality came back, on a
            // connection of its own; the result may still be null or have Id 0, which callers
            // check.
            if (Funcoes.IsNotNull(uf) && Funcoes.IsNotNull(municipio))
                using (var conexao = new Conexao())
                    dados.Endereco.Cidade = new CidadeDal(conexao).Carregar(uf, municipio);
            return dados;
        }

        public static void ConsultarCnpj(Empresa empresa)
        {
            var dados = Consultar(empresa.Cnpj);
            empresa.RazaoSocial = dados.RazaoSocial;
            empresa.NomeFantasia = dados.NomeFantasia;
            // E-mail is kept unless the service returned one, while the name and address fields
            // are overwritten even with empty values.
            if (Funcoes.IsNotNull(dados.Email)) empresa.Email = dados.Email;
            empresa.EnderecoLogradouro = dados.Endereco.Logradouro;
            empresa.EnderecoNumero = dados.Endereco.Numero;
            empresa.EnderecoComplemento = dados.Endereco.Complemento;
            empresa.EnderecoBairro = dados.Endereco.Bairro;
            empresa.EnderecoCep = dados.Endereco.Cep;
            // A city that was not found leaves the current city in place.
            if (dados.Endereco.Cidade != null && dados.Endereco.Cidade.Id > 0) empresa.EnderecoCidade = dados.Endereco.Cidade;
        }

        public static void ConsultarCnpj(Pessoa pessoa)
        {
            var dados = Consultar(pessoa.Cnpj);
            pessoa.RazaoSocial = dados.RazaoSocial;
            pessoa.NomeFantasia = dados.NomeFantasia;
            if (Funcoes.IsNotNull(dados.Email)) pessoa.Email = dados.Email;

            // The address from the lookup becomes the main address: the one already there is
            // overwritten, or a new one is added.
            var principal = pessoa.Enderecos?.FirstOrDefault(e => e.Tipo == TipoEndereco.Padrao);
            if (principal == null)
            {
                principal = new PessoaEndereco { Tipo = TipoEndereco.Padrao, IdPessoa = pessoa.Id };
                // The list is rebuilt and reassigned so Enderecos holds the new main address even
                // when it was null.
                var enderecos = pessoa.Enderecos == null ? new System.Collections.Generic.List<PessoaEndereco>() : pessoa.Enderecos.ToList();
                enderecos.Add(principal);
                pessoa.Enderecos = enderecos;
            }
            // Without a found city, the previous main address's city, or an empty Cidade, is kept
            // so Cidade is never null.
            if (dados.Endereco.Cidade == null || dados.Endereco.Cidade.Id == 0)
                dados.Endereco.Cidade = principal.Endereco?.Cidade ?? new Cidade();
            // The whole address object is replaced by the looked-up one.
            principal.Endereco = dados.Endereco;
        }

        public static void ConsultarCnpj(Conta conta)
        {
            // Only the legal name and the address reach the account holder; trade name and e-mail
            // are not used.
            var dados = Consultar(conta.TitularCnpj);
            conta.TitularNome = dados.RazaoSocial;
            conta.TitularLogradouro = dados.Endereco.Logradouro;
            conta.TitularNumero = dados.Endereco.Numero;
            conta.TitularComplemento = dados.Endereco.Complemento;
            conta.TitularBairro = dados.Endereco.Bairro;
            conta.TitularCep = dados.Endereco.Cep;
            // The holder's city changes only when the lookup found one.
            if (dados.Endereco.Cidade != null && dados.Endereco.Cidade.Id > 0) conta.TitularCidade = dados.Endereco.Cidade;
        }
    }
}
