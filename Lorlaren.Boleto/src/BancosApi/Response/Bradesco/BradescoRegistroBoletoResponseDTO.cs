/*
 * Models the JSON returned when a boleto is registered with the Bradesco API, bound for
 * System.Text.Json through an explicit JSON name on each property. String properties start as
 * string.Empty, so a field the response omits reads as empty rather than null, although an
 * explicit JSON null still sets null. Numeric properties default to 0. The class is sealed and
 * flat, with the Beneficiario, Pagador and SacadorAvalista fields side by side with the title
 * number, LinhaDigitavel and CodigoBarras.
 */
using System.Text.Json.Serialization;

namespace Lorlaren.Boleto.BancosApi.Response.Bradesco
{
	public sealed class BradescoRegistroBoletoResponseDTO
	{
        [JsonPropertyName("idProduto")]
        public long IdProduto { get; set; }

        [JsonPropertyName("negociacao")]
        public long Negociacao { get; set; }

        [JsonPropertyName("cpssoaJuridContr")]
        public long CpssoaJuridContr { get; set; }

        [JsonPropertyName("ctpoContrNegoc")]
        public int CtpoContrNegoc { get; set; }

        [JsonPropertyName("nseqContrNegoc")]
        public long NseqContrNegoc { get; set; }

        [JsonPropertyName("cprodtServcOper")]
        public int CprodtServcOper { get; set; }

        [JsonPropertyName("nuTituloGerado")]
        public long NuTituloGerado { get; set; }

        /// <summary>
        /// Names like Tp08Reg1 and the suffix 10 on the following fields mirror the JSON keys.
        /// Renaming a C# property is harmless, but each attribute string must stay exactly as it is
        /// for binding to work.
        /// </summary>
        [JsonPropertyName("tp08Reg1")]
        public int Tp08Reg1 { get; set; }

        [JsonPropertyName("agencCred10")]
        public int AgencCred10 { get; set; }

        [JsonPropertyName("ctaCred10")]
        public int CtaCred10 { get; set; }

        [JsonPropertyName("digCred10")]
        public string DigCred10 { get; set; } = string.Empty;

        [JsonPropertyName("cip10")]
        public int Cip10 { get; set; }

        [JsonPropertyName("codStatus10")]
        public int CodStatus10 { get; set; }

        [JsonPropertyName("status10")]
        public string Status10 { get; set; } = string.Empty;

        [JsonPropertyName("nomeBeneficiario")]
        public string NomeBeneficiario { get; set; } = string.Empty;

        [JsonPropertyName("logradouroBeneficiario")]
        public string LogradouroBeneficiario { get; set; } = string.Empty;

        [JsonPropertyName("nuLogradouroBeneficiario")]
        public string NuLogradouroBeneficiario { get; set; } = string.Empty;

        [JsonPropertyName("complementoLogradouroBeneficiario")]
        public string ComplementoLogradouroBeneficiario { get; set; } = string.Empty;

        [JsonPropertyName("bairroBeneficiario")]
        public string BairroBeneficiario { get; set; } = string.Empty;

        [JsonPropertyName("cepBeneficiario")]
        public int CepBeneficiario { get; set; }

        /// <summary>
        /// Typed int, while CepComplementoPagador further down is a string. So one CEP complement
        /// expects a JSON number and the other a JSON string, and by default System.Text.Json will
        /// not read one form into the other.
        /// </summary>
        [JsonPropertyName("cepComplementoBeneficiario")]
        public int CepComplementoBeneficiario { get; set; }

        [JsonPropertyName("municipioBeneficiario")]
        public string MunicipioBeneficiario { get; set; } = string.Empty;

        [JsonPropertyName("ufBeneficiario")]
        public string UfBeneficiario { get; set; } = string.Empty;

        [JsonPropertyName("razCredt10")]
        public int RazCredt10 { get; set; }

        [JsonPropertyName("nomePagador")]
        public string NomePagador { get; set; } = string.Empty;

        /// <summary>
        /// Held as a long, so any leading zeros of the document number are dropped, and padding is
        /// needed to restore a fixed-width value.
        /// </summary>
        [JsonPropertyName("cpfcnpjPagador")]
        public long CpfcnpjPagador { get; set; }

        [JsonPropertyName("enderecoPagador")]
        public string EnderecoPagador { get; set; } = string.Empty;

        [JsonPropertyName("bairroPagador")]
        public string BairroPagador { get; set; } = string.Empty;

        [JsonPropertyName("municipioPagador")]
        public string MunicipioPagador { get; set; } = string.Empty;

        [JsonPropertyName("ufPagador")]
        public string UfPagador { get; set; } = string.Empty;

        [JsonPropertyName("cepPagador")]
        public int CepPagador { get; set; }

        [JsonPropertyName("cepComplementoPagador")]
        public string CepComplementoPagador { get; set; } = string.Empty;

        [JsonPropertyName("aceite10")]
        public string Aceite10 { get; set; } = string.Empty;

        [JsonPropertyName("nomeSacadorAvalista")]
        public string NomeSacadorAvalista { get; set; } = string.Empty;

        [JsonPropertyName("cnpjCpfSacadorAvalista")]
        public long CnpjCpfSacadorAvalista { get; set; }

        [JsonPropertyName("enderecoSacadorAvalista")]
        public string EnderecoSacadorAvalista { get; set; } = string.Empty;

        [JsonPropertyName("municipioSacadorAvalista")]
        public string MunicipioSacadorAvalista { get; set; } = string.Empty;

        [JsonPropertyName("ufSacadorAvalista")]
        public string UfSacadorAvalista { get; set; } = string.Empty;

        [JsonPropertyName("cepSacadorAvalista")]
        public int CepSacadorAvalista { get; set; }

        [JsonPropertyName("seuNumeroTitulo")]
        public string SeuNumeroTitulo { get; set; } = string.Empty;

        /// <summary>
        /// Registration and due dates stay as raw strings with no parsing or format check; an
        /// absent field leaves string.Empty.
        /// </summary>
        [JsonPropertyName("dtRegistro")]
        public string DtRegistro { get; set; } = string.Empty;

        [JsonPropertyName("especieDocumentoTitulo")]
        public string EspecieDocumentoTitulo { get; set; } = string.Empty;

        /// <summary>
        /// Using decimal keeps the amount exact, so no binary rounding enters when it is compared
        /// or summed.
        /// </summary>
        [JsonPropertyName("vlTitulo")]
        public decimal VlTitulo { get; set; }

        [JsonPropertyName("dtVencimento")]
        public string DtVencimento { get; set; } = string.Empty;

        [JsonPropertyName("linhaDigitavel")]
        public string LinhaDigitavel { get; set; } = string.Empty;

        /// <summary>
        /// The JSON key cdBarras is bound to CodigoBarras, so the wire name differs from the
        /// property name.
        /// </summary>
        [JsonPropertyName("cdBarras")]
        public string CodigoBarras { get; set; } = string.Empty;

        /// <summary>
        /// The JSON key contains an accented character, and binding needs that exact character even
        /// though the C# property is spelled without it. This document number is a string, unlike
        /// the long CpfcnpjPagador.
        /// </summary>
        [JsonPropertyName("cpfcnpjBeneficiário")]
        public string CpfCnpjBeneficiario { get; set; } = string.Empty;

        [JsonPropertyName("dtVencimentoBoleto")]
        public string DtVencimentoBoleto { get; set; } = string.Empty;

        [JsonPropertyName("dtLimitePagamentoBoleto")]
        public string DtLimitePagamentoBoleto { get; set; } = string.Empty;
    }
}
