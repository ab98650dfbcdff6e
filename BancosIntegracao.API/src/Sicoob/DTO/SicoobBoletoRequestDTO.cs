/*
 * Holds the JSON body sent to Sicoob to register a slip, with each property written under its
 * JsonPropertyName. The body nests the payer, the final beneficiary, the instruction messages and
 * an optional credit split. Under default serializer options only dataMulta, dataJurosMora and
 * rateioCreditos are dropped when null. Every other property is written: null references as JSON
 * null, unset numbers as 0 and unset booleans as false.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace BancosIntegracao.API.Sicoob.DTO
{
    /// <summary>
    /// Body of a slip registration. Dates go as the caller's "yyyy-MM-dd" strings; the fine and
    /// interest fields stay 0/null unless the account charges them.
    /// </summary>
    public class SicoobBoletoRequestDTO
    {
        [JsonPropertyName("numeroCliente")]
        public long NumeroCliente { get; set; }

        [JsonPropertyName("codigoModalidade")]
        public int CodigoModalidade { get; set; }

        [JsonPropertyName("numeroContaCorrente")]
        public int NumeroContaCorrente { get; set; }

        [JsonPropertyName("codigoEspecieDocumento")]
        public string CodigoEspecieDocumento { get; set; }

        /// <summary>
        /// The caller's string is sent unchanged, and nothing here checks its format, so a date in
        /// another shape reaches the bank as it is.
        /// </summary>
        [JsonPropertyName("dataEmissao")]
        public string DataEmissao { get; set; }

        /// <summary>
        /// As an int, this number is limited to the Int32 range, at most 2147483647.
        /// </summary>
        [JsonPropertyName("nossoNumero")]
        public int NossoNumero { get; set; }

        [JsonPropertyName("seuNumero")]
        public string SeuNumero { get; set; }

        [JsonPropertyName("identificacaoBoletoEmpresa")]
        public string IdentificacaoBoletoEmpresa { get; set; }

        [JsonPropertyName("identificacaoEmissaoBoleto")]
        public int IdentificacaoEmissaoBoleto { get; set; }

        [JsonPropertyName("identificacaoDistribuicaoBoleto")]
        public int IdentificacaoDistribuicaoBoleto { get; set; }

        /// <summary>
        /// Being a decimal, this is written as a JSON number, not a string.
        /// </summary>
        [JsonPropertyName("valor")]
        public decimal Valor { get; set; }

        [JsonPropertyName("dataVencimento")]
        public string DataVencimento { get; set; }

        [JsonPropertyName("tipoDesconto")]
        public int TipoDesconto { get; set; }

        [JsonPropertyName("tipoMulta")]
        public int TipoMulta { get; set; }

        /// <summary>
        /// When null, the key is left out of the body entirely rather than sent as dataMulta: null.
        /// valorMulta is still written, as 0 when unset.
        /// </summary>
        [JsonPropertyName("dataMulta")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string DataMulta { get; set; }

        [JsonPropertyName("valorMulta")]
        public decimal ValorMulta { get; set; }

        [JsonPropertyName("tipoJurosMora")]
        public int TipoJurosMora { get; set; }

        /// <summary>
        /// Like dataMulta, this key is left out when null, while valorJurosMora is always written.
        /// </summary>
        [JsonPropertyName("dataJurosMora")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string DataJurosMora { get; set; }

        [JsonPropertyName("valorJurosMora")]
        public decimal ValorJurosMora { get; set; }

        [JsonPropertyName("numeroParcela")]
        public int NumeroParcela { get; set; }

        [JsonPropertyName("aceite")]
        public bool Aceite { get; set; }

        [JsonPropertyName("codigoNegativacao")]
        public int CodigoNegativacao { get; set; }

        [JsonPropertyName("numeroDiasNegativacao")]
        public int NumeroDiasNegativacao { get; set; }

        [JsonPropertyName("codigoProtesto")]
        public int CodigoProtesto { get; set; }

        [JsonPropertyName("numeroDiasProtesto")]
        public int NumeroDiasProtesto { get; set; }

        /// <summary>
        /// A null payer is written as pagador: null, since only the three attributed properties are
        /// skipped.
        /// </summary>
        [JsonPropertyName("pagador")]
        public PagadorSicoobDto Pagador { get; set; }

        [JsonPropertyName("beneficiarioFinal")]
        public BeneficiarioFinalSicoobDto BeneficiarioFinal { get; set; }

        /// <summary>
        /// Each string becomes one entry of a JSON array. A null list is written as null, and an
        /// empty list as [].
        /// </summary>
        [JsonPropertyName("mensagensInstrucao")]
        public List<string> MensagensInstrucao { get; set; }

        [JsonPropertyName("gerarPdf")]
        public bool GerarPdf { get; set; }

        /// <summary>
        /// The key is omitted when the list is null, but an empty list is still written as [].
        /// </summary>
        [JsonPropertyName("rateioCreditos")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public List<SicoobRateioCreditoItem> RateioCreditos { get; set; }

        [JsonPropertyName("codigoCadastrarPIX")]
        public int CodigoCadastrarPIX { get; set; }

        [JsonPropertyName("numeroContratoCobranca")]
        public int NumeroContratoCobranca { get; set; }
    }

    /// <summary>
    /// Every field here is a string, so CPF/CNPJ and CEP keep any leading zeros the caller gives
    /// them.
    /// </summary>
    public class PagadorSicoobDto
    {
        [JsonPropertyName("numeroCpfCnpj")]
        public string NumeroCpfCnpj { get; set; }

        [JsonPropertyName("nome")]
        public string Nome { get; set; }

        [JsonPropertyName("endereco")]
        public string Endereco { get; set; }

        [JsonPropertyName("bairro")]
        public string Bairro { get; set; }

        [JsonPropertyName("cidade")]
        public string Cidade { get; set; }

        [JsonPropertyName("cep")]
        public string Cep { get; set; }

        [JsonPropertyName("uf")]
        public string Uf { get; set; }

        [JsonPropertyName("email")]
        public string Email { get; set; }
    }

    public class BeneficiarioFinalSicoobDto
    {
        [JsonPropertyName("numeroCpfCnpj")]
        public string NumeroCpfCnpj { get; set; }

        [JsonPropertyName("nome")]
        public string Nome { get; set; }
    }
}
