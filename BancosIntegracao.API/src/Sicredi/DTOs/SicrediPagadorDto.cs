/*
 * Describes a Sicredi payer. Identity fields are always written, while each address and contact
 * field is left out of the JSON when it is null.
 */
using System.Text.Json.Serialization;

namespace BancosIntegracao.API.Sicredi.DTOs
{
    public sealed class SicrediPagadorDto
    {
        [JsonPropertyName("tipoPessoa")]
        public TipoPessoaEnum TipoPessoa { get; set; }

        [JsonPropertyName("documento")]
        public string Documento { get; set; }

        [JsonPropertyName("nome")]
        public string Nome { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("endereco")]
        public string Endereco { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("cidade")]
        public string Cidade { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("uf")]
        public string Uf { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("cep")]
        public string Cep { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("telefone")]
        public string Telefone { get; set; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("email")]
        public string Email { get; set; }

        /// <summary>
        /// The defaults make a new payer an individual with an empty document and name. When the
        /// caller sets nothing, these fields are written as empty strings rather than null.
        /// </summary>
        public SicrediPagadorDto()
        {
            Documento = string.Empty;
            Nome = string.Empty;
            TipoPessoa = TipoPessoaEnum.PESSOA_FISICA;
        }
    }

}
