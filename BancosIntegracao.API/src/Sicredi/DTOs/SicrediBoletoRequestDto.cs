using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace BancosIntegracao.API.Sicredi.DTOs
{
    /// <summary>
    /// DTO para envio de dados de boletos ao Sicredi.
    /// </summary>
    public sealed class SicrediBoletoRequestDto
    {
        /// <summary>
        /// Identificador do tipo de cobrança (Realizada pelo Beneficiário ou Plataforma Sicredi)
        /// </summary>
        [JsonPropertyName("tipoCobranca")]
        public TipoCobrancaEnum TipoCobranca { get; set; } = TipoCobrancaEnum.NORMAL;

        /// <summary>
        /// Código do beneficiário Sicredi
        /// </summary>
        [JsonPropertyName("codigoBeneficiario")]
        public string CodigoBeneficiario { get; set; } = string.Empty;

        /// <summary>
        /// Dados do pagador
        /// </summary>
        [JsonPropertyName("pagador")]
        public SicrediPagadorDto Pagador { get; set; } = new SicrediPagadorDto()
        {
            Documento = string.Empty,
            Nome = string.Empty,
            TipoPessoa = TipoPessoaEnum.PESSOA_FISICA

        };

        /// <summary>
        /// Dados do beneficiário final
        /// </summary>
        [JsonPropertyName("beneficiarioFinal")]
        public SicrediBeneficiarioFinalDto BeneficiarioFinal { get; set; } = new SicrediBeneficiarioFinalDto()
        {
            Documento = string.Empty,
            Nome = string.Empty,
            TipoPessoa = TipoPessoaEnum.PESSOA_FISICA
        };

        /// <summary>
        /// Espécie do documento (Duplicata, nota de crédito, outros, etc.)
        /// </summary>
        [JsonPropertyName("especieDocumento")]
        public EspecieDocumentoEnum EspecieDocumento { get; set; } = EspecieDocumentoEnum.OUTROS;

        /// <summary>
        /// Nosso número (8 dígitos, Módulo 11). Se enviado, será validado.
        /// </summary>
        [JsonPropertyName("nossoNumero")]
        public string? NossoNumero { get; set; }

        /// <summary>
        /// Seu número, utilizado pelo cliente como identificador do título.
        /// </summary>
        [JsonPropertyName("seuNumero")]
        public string SeuNumero { get; set; } = string.Empty;

        /// <summary>
        /// Data de vencimento do título
        /// </summary>
        [JsonPropertyName("dataVencimento")]
        public DateTime DataVencimento { get; set; }

        /// <summary>
        /// Dias corridos para protesto automático após vencimento
        /// </summary>
        [JsonPropertyName("diasProtestoAuto")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public int? DiasProtestoAuto { get; set; }

        /// <summary>
        /// Dias corridos para negativação automática
        /// </summary>
        [JsonPropertyName("diasNegativacaoAuto")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public int? DiasNegativacaoAuto { get; set; }

        /// <summary>
        /// Validade do título após o vencimento
        /// </summary>
        [JsonPropertyName("validadeAposVencimento")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public int? ValidadeAposVencimento { get; set; }

        /// <summary>
        /// Valor nominal do título
        /// </summary>
        [JsonPropertyName("valor")]
        public decimal Valor { get; set; }

        /// <summary>
        /// Tipo de desconto: ISENTO, VPD (valor por dia), VPC, VPCMD, PERCENTUAL
        /// </summary>
        [JsonPropertyName("tipoDesconto")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public TipoDescontoEnum? TipoDesconto { get; set; }

        /// <summary>
        /// Valor ou percentual do desconto 1
        /// </summary>
        [JsonPropertyName("valorDesconto1")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public decimal? ValorDesconto1 { get; set; }

        /// <summary>
        /// Data limite do desconto 1
        /// </summary>
        [JsonPropertyName("dataDesconto1")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public DateTime? DataDesconto1 { get; set; }

        /// <summary>
        /// Valor ou percentual do desconto 2
        /// </summary>
        [JsonPropertyName("valorDesconto2")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public decimal? ValorDesconto2 { get; set; }

        /// <summary>
        /// Data limite do desconto 2
        /// </summary>
        [JsonPropertyName("dataDesconto2")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public DateTime? DataDesconto2 { get; set; }

        /// <summary>
        /// Valor ou percentual do desconto 3
        /// </summary>
        [JsonPropertyName("valorDesconto3")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public decimal? ValorDesconto3 { get; set; }

        /// <summary>
        /// Data limite do desconto 3
        /// </summary>
        [JsonPropertyName("dataDesconto3")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public DateTime? DataDesconto3 { get; set; }

        /// <summary>
        /// Valor para desconto antecipado antes do vencimento
        /// </summary>
        [JsonPropertyName("descontoAntecipado")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public decimal? DescontoAntecipado { get; set; }

        /// <summary>
        /// Tipo de juros por atraso: TAXA_MENSAL, VALOR_POR_DIA, ISENTO
        /// </summary>
        [JsonPropertyName("tipoJuros")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public TipoJurosEnum? TipoJuros { get; set; }

        /// <summary>
        /// Tipo de juros por atraso: PERCENTUAL, FIXO
        /// </summary>
        [JsonPropertyName("tipoJurosPercentual")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public TipoJurosPercentualEnum? TipoJurosPercentual { get; set; }

        /// <summary>
        /// Valor ou percentual do juros conforme tipoJuros
        /// </summary>
        [JsonPropertyName("juros")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public decimal? Juros { get; set; }

        /// <summary>
        /// Percentual da multa por atraso
        /// </summary>
        [JsonPropertyName("multa")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public decimal? Multa { get; set; }

        /// <summary>
        /// Mensagens informativas do título (1. até 8.)
        /// </summary>
        [JsonPropertyName("informativos")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public List<string>? Informativos { get; set; }

        /// <summary>
        /// Mensagens de instruções e recibo do título (1. até 9.)
        /// </summary>
        [JsonPropertyName("mensagens")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public List<string>? Mensagens { get; set; }

        /// <summary>
        /// Indica se a PDF do boleto deverá ser enviada por e-mail ao pagador
        /// </summary>
        [JsonPropertyName("postarBoleto")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public ConfirmarEnum? PostarBoleto { get; set; }

        /// <summary>
        /// Tipo de multa
        /// </summary>
        [JsonPropertyName("tipoMulta")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public TipoJurosEnum? TipoMulta { get; set; }

    }

    // Repeat of the enums in _SicrediEnums.cs (the copy the callers use, written by name); left out of the build.
#if false
    /// <summary>
    /// Members have implicit values 0 and 1, so reordering changes the number behind each name. The
    /// request defaults to NORMAL.
    /// </summary>
    public enum TipoCobrancaEnum
    {
        NORMAL,
        HIBRIDO
    }

    /// <summary>
    /// The request defaults to OUTROS. As with every enum here, the declaration order fixes the
    /// underlying numbers, so insert new members only at the end.
    /// </summary>
    public enum EspecieDocumentoEnum
    {
        DUPLICATA,
        NOTA_PROMISSORIA,
        NOTA_DE_SEGUROS,
        NOTA_DE_DEBITO,
        NOTA_DE_CREDITO,
        RECIBO,
        COBRANCA_SEGURADORA,
        APOLICE_SEGURO,
        ENCARGOS_DE_CONDOMINIO,
        DEBITO_EM_CONTA,
        OUTROS
    }

    /// <summary>
    /// ISENTO is 0, but TipoDesconto is nullable with WhenWritingDefault. Only null is left out of
    /// the JSON, so an explicit ISENTO is still written.
    /// </summary>
    public enum TipoDescontoEnum
    {
        ISENTO,
        VPD,
        VPC,
        VPCMD,
        PERCENTUAL
    }

    /// <summary>
    /// Both the request's TipoJuros and its TipoMulta use this enum. A change here affects the
    /// interest type and the fine type alike. Both are skipped only when null.
    /// </summary>
    public enum TipoJurosEnum
    {
        ISENTO,
        TAXA_MENSAL,
        VALOR_POR_DIA,
    }

    /// <summary>
    /// Type of the request's TipoJurosPercentual; like the others, it is omitted only when null.
    /// </summary>
    public enum TipoJurosPercentualEnum
    {
        PERCENTUAL,
        FIXO
    }

    /// <summary>
    /// Type of PostarBoleto. Leaving it null omits the field entirely, while NAO sends an explicit
    /// refusal.
    /// </summary>
    public enum ConfirmarEnum
    {
        SIM,
        NAO
    }
#endif

}
