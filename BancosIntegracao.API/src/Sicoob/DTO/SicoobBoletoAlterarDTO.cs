/*
 * Describes the JSON body for changing an existing Sicoob boleto. SicoobBoletoAlteracaoDTO always
 * writes the client number and modality, plus one optional nested object for each kind of change.
 * Each nested group is skipped when it is null, so a request carries only the sections the caller
 * fills in. The nested classes have no ignore rules of their own, so every property inside a group
 * that is present is written, including null strings and zero amounts.
 * SicoobApi.AlterarBoletoAsync sends this body with PATCH.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace BancosIntegracao.API.Sicoob.DTO
{
    /// <summary>
    /// Root of the PATCH body. Set only the groups that should change and leave the rest null.
    /// </summary>
    public class SicoobBoletoAlteracaoDTO
    {
        /// <summary>
        /// NumeroCliente and CodigoModalidade have no ignore rule, so they appear in every body, as
        /// 0 when never assigned.
        /// </summary>
        [JsonPropertyName("numeroCliente")]
        public long NumeroCliente { get; set; }

        [JsonPropertyName("codigoModalidade")]
        public int CodigoModalidade { get; set; }

        /// <summary>
        /// For a nullable int the default is null, so WhenWritingDefault drops the field only when
        /// it is null. An explicit 0 is still written.
        /// </summary>
        [JsonPropertyName("numeroContratoCobranca")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public int? NumeroContratoCobranca { get; set; }

        /// <summary>
        /// This is left out of the JSON when unset.
        /// </summary>
        [JsonPropertyName("especieDocumento")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public SicoobEspecieDocumento EspecieDocumento { get; set; }

        /// <summary>
        /// When this group is set, both inner strings are written, and any that are null go out as
        /// JSON null.
        /// </summary>
        [JsonPropertyName("seuNumero")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public SicoobSeuNumero SeuNumero { get; set; }

        /// <summary>
        /// Holds up to three date and amount pairs. Dates are plain strings sent as given, so their
        /// format is up to the caller. An unused pair inside a present group still goes out as a
        /// null date and a 0 amount.
        /// </summary>
        [JsonPropertyName("desconto")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public SicoobDesconto Desconto { get; set; }

        [JsonPropertyName("abatimento")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public SicoobAbatimento Abatimento { get; set; }

        [JsonPropertyName("multa")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public SicoobMulta Multa { get; set; }

        [JsonPropertyName("jurosMora")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public SicoobJurosMora JurosMora { get; set; }

        /// <summary>
        /// When present, carries an operation type and a list of split-credit items. A null list is
        /// written as JSON null.
        /// </summary>
        [JsonPropertyName("rateioCredito")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public SicoobRateioCredito RateioCredito { get; set; }

        [JsonPropertyName("pix")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public SicoobPix Pix { get; set; }

        /// <summary>
        /// Carries the new due date as a string. ProrrogacaoLimitePagamento below works the same
        /// way for the payment deadline.
        /// </summary>
        [JsonPropertyName("prorrogacaoVencimento")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public SicoobProrrogacaoVencimento ProrrogacaoVencimento { get; set; }

        [JsonPropertyName("prorrogacaoLimitePagamento")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public SicoobProrrogacaoLimitePagamento ProrrogacaoLimitePagamento { get; set; }

        /// <summary>
        /// Sends the new face value nested under a valor field rather than as a bare number.
        /// </summary>
        [JsonPropertyName("valorNominal")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public SicoobValorNominal ValorNominal { get; set; }
    }

    public class SicoobEspecieDocumento
    {
        [JsonPropertyName("codigoEspecieDocumento")]
        public string CodigoEspecieDocumento { get; set; }
    }

    public class SicoobSeuNumero
    {
        [JsonPropertyName("seuNumero")]
        public string SeuNumero { get; set; }

        [JsonPropertyName("identificacaoBoletoEmpresa")]
        public string IdentificacaoBoletoEmpresa { get; set; }
    }

    public class SicoobDesconto
    {
        [JsonPropertyName("tipoDesconto")]
        public int TipoDesconto { get; set; }

        [JsonPropertyName("dataPrimeiroDesconto")]
        public string DataPrimeiroDesconto { get; set; }

        /// <summary>
        /// Amounts are decimal, so they serialize as JSON numbers without floating-point rounding.
        /// </summary>
        [JsonPropertyName("valorPrimeiroDesconto")]
        public decimal ValorPrimeiroDesconto { get; set; }

        [JsonPropertyName("dataSegundoDesconto")]
        public string DataSegundoDesconto { get; set; }

        [JsonPropertyName("valorSegundoDesconto")]
        public decimal ValorSegundoDesconto { get; set; }

        [JsonPropertyName("dataTerceiroDesconto")]
        public string DataTerceiroDesconto { get; set; }

        [JsonPropertyName("valorTerceiroDesconto")]
        public decimal ValorTerceiroDesconto { get; set; }
    }

    public class SicoobAbatimento
    {
        [JsonPropertyName("valorAbatimento")]
        public decimal ValorAbatimento { get; set; }
    }

    public class SicoobMulta
    {
        [JsonPropertyName("tipoMulta")]
        public int TipoMulta { get; set; }

        [JsonPropertyName("dataMulta")]
        public string DataMulta { get; set; }

        [JsonPropertyName("valorMulta")]
        public decimal ValorMulta { get; set; }
    }

    public class SicoobJurosMora
    {
        [JsonPropertyName("tipoJurosMora")]
        public int TipoJurosMora { get; set; }

        [JsonPropertyName("dataJurosMora")]
        public string DataJurosMora { get; set; }

        [JsonPropertyName("valorJurosMora")]
        public decimal ValorJurosMora { get; set; }
    }

    public class SicoobRateioCredito
    {
        [JsonPropertyName("tipoOperacao")]
        public int TipoOperacao { get; set; }

        [JsonPropertyName("rateioCreditos")]
        public List<SicoobRateioCreditoItem> RateioCreditos { get; set; }
    }

    /// <summary>
    /// One destination of a credit split. Unlike the other amounts in this file, ValorRateio is a
    /// string, so its text is sent exactly as set.
    /// </summary>
    public class SicoobRateioCreditoItem
    {
        [JsonPropertyName("numeroBanco")]
        public int NumeroBanco { get; set; }

        [JsonPropertyName("numeroAgencia")]
        public int NumeroAgencia { get; set; }

        [JsonPropertyName("numeroContaCorrente")]
        public string NumeroContaCorrente { get; set; }

        [JsonPropertyName("contaPrincipal")]
        public bool ContaPrincipal { get; set; }

        [JsonPropertyName("codigoTipoValorRateio")]
        public int CodigoTipoValorRateio { get; set; }

        [JsonPropertyName("valorRateio")]
        public string ValorRateio { get; set; }

        [JsonPropertyName("codigoTipoCalculoRateio")]
        public int CodigoTipoCalculoRateio { get; set; }

        [JsonPropertyName("numeroCpfCnpjTitular")]
        public string NumeroCpfCnpjTitular { get; set; }

        [JsonPropertyName("nomeTitular")]
        public string NomeTitular { get; set; }

        [JsonPropertyName("codigoFinalidadeTed")]
        public string CodigoFinalidadeTed { get; set; }

        [JsonPropertyName("codigoTipoContaDestinoTed")]
        public string CodigoTipoContaDestinoTed { get; set; }

        /// <summary>
        /// Nullable with no ignore rule, so an unset value is written as JSON null rather than
        /// dropped.
        /// </summary>
        [JsonPropertyName("quantidadeDiasFloat")]
        public int? QuantidadeDiasFloat { get; set; }

        [JsonPropertyName("dataFloatCredito")]
        public string DataFloatCredito { get; set; }
    }

    /// <summary>
    /// Only a flag. When the group is present, false is written explicitly.
    /// </summary>
    public class SicoobPix
    {
        [JsonPropertyName("utilizarPix")]
        public bool UtilizarPix { get; set; }
    }

    public class SicoobProrrogacaoVencimento
    {
        [JsonPropertyName("dataVencimento")]
        public string DataVencimento { get; set; }
    }

    public class SicoobProrrogacaoLimitePagamento
    {
        [JsonPropertyName("dataLimitePagamento")]
        public string DataLimitePagamento { get; set; }
    }

    public class SicoobValorNominal
    {
        [JsonPropertyName("valor")]
        public decimal Valor { get; set; }
    }
}
