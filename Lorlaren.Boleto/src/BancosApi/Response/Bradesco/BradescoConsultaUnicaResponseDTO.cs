/*
 * Models the JSON body of a single boleto lookup from the Bradesco API, for deserialization with
 * System.Text.Json. The top-level object holds a numeric status, message fields and one Titulo,
 * which in turn nests Cedente, Sacado, Sacador and Baixa objects. Each property is bound to an
 * explicit JSON name, and some C# names differ from the wire names. Any field the response omits
 * keeps its default of 0 or null. Most dates arrive as raw strings and a few as integers, and
 * nothing here parses or checks them.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lorlaren.Boleto.BancosApi.Response.Bradesco
{
	public class BradescoConsultaUnicaResponseDTO
	{
		/// <summary>
		/// Numeric status of the call as a whole, kept apart from the string Status inside Titulo.
		/// </summary>
		[JsonPropertyName("status")]
		public int Status { get; set; }
		[JsonPropertyName("transacao")]
		public string Transacao { get; set; }
		[JsonPropertyName("mensagem")]
		public string Mensagem { get; set; }
		[JsonPropertyName("causa")]
		public string Causa { get; set; }
		[JsonPropertyName("titulo")]
		public Titulo Titulo { get; set; }
		[JsonPropertyName("quantidadeMensagens")]
		public int QuantidadeMensagens { get; set; }
		/// <summary>
		/// The elements are typed as object, so System.Text.Json fills each item with a JsonElement
		/// rather than a typed value, and callers must inspect it themselves.
		/// </summary>
		[JsonPropertyName("lista")]
		public List<object> Lista { get; set; }
	}

	/// <summary>
	/// Flat record of one boleto as the bank reports it. Amounts use decimal, most dates stay as
	/// strings, and several codes and counts are plain ints.
	/// </summary>
	public class Titulo
	{
		[JsonPropertyName("agencCred")]
		public int AgencCred { get; set; }
		[JsonPropertyName("ctaCred")]
		public int CtaCred { get; set; }
		[JsonPropertyName("digCred")]
		public string DigCred { get; set; }
		[JsonPropertyName("razCredt")]
		public int RazCredt { get; set; }
		[JsonPropertyName("cip")]
		public int Cip { get; set; }
		/// <summary>
		/// CodStatus holds the numeric status and the Status string below holds its text; they come
		/// from separate JSON fields, and nothing here keeps them consistent.
		/// </summary>
		[JsonPropertyName("codStatus")]
		public int CodStatus { get; set; }
		[JsonPropertyName("status")]
		public string Status { get; set; }
		[JsonPropertyName("cedente")]
		public Cedente Cedente { get; set; }
		[JsonPropertyName("sacado")]
		public Sacado Sacado { get; set; }
		[JsonPropertyName("enderecoEma")]
		public string EnderecoEma { get; set; }
		[JsonPropertyName("cebp")]
		public string Cebp { get; set; }
		[JsonPropertyName("debitoAuto")]
		public string DebitoAuto { get; set; }
		[JsonPropertyName("aceite")]
		public string Aceite { get; set; }
		[JsonPropertyName("sacador")]
		public Sacador Sacador { get; set; }
		[JsonPropertyName("cense")]
		public int Cense { get; set; }
		[JsonPropertyName("agenOper")]
		public int AgenOper { get; set; }
		[JsonPropertyName("bcoDepos")]
		public int BcoDepos { get; set; }
		[JsonPropertyName("agenDepos")]
		public int AgenDepos { get; set; }
		[JsonPropertyName("snumero")]
		public string Snumero { get; set; }
		[JsonPropertyName("especDocto")]
		public string EspecDocto { get; set; }
		[JsonPropertyName("descrEspec")]
		public string DescrEspec { get; set; }
		/// <summary>
		/// These date fields keep the raw JSON strings. Converting them to DateTime, and handling
		/// an empty value, is left to the caller.
		/// </summary>
		[JsonPropertyName("dataReg")]
		public string DataReg { get; set; }
		[JsonPropertyName("dataEmis")]
		public string DataEmis { get; set; }
		[JsonPropertyName("dataVencto")]
		public string DataVencto { get; set; }
		[JsonPropertyName("especMoeda")]
		public string EspecMoeda { get; set; }
		[JsonPropertyName("qtdeMoeda")]
		public int QtdeMoeda { get; set; }
		[JsonPropertyName("qtdeCas")]
		public int QtdeCas { get; set; }
		[JsonPropertyName("descrMoeda")]
		public string DescrMoeda { get; set; }
		/// <summary>
		/// The JSON name valMoeda is bound to ValorTitulo, so searching for the property name will
		/// not find the wire field.
		/// </summary>
		[JsonPropertyName("valMoeda")]
		public decimal ValorTitulo { get; set; }
		[JsonPropertyName("valorIof")]
		public decimal ValorIof { get; set; }
		[JsonPropertyName("valAbat")]
		public decimal ValAbat { get; set; }
		[JsonPropertyName("dataMulta")]
		public string DataMulta { get; set; }
		[JsonPropertyName("diasMulta")]
		public int DiasMulta { get; set; }
		[JsonPropertyName("valMulta")]
		public decimal ValMulta { get; set; }
		[JsonPropertyName("qtdeCasMul")]
		public int QtdeCasMul { get; set; }
		[JsonPropertyName("codValMul")]
		public int CodValMul { get; set; }
		[JsonPropertyName("descrMulta")]
		public string DescrMulta { get; set; }
		[JsonPropertyName("dataPerm")]
		public string DataPerm { get; set; }
		[JsonPropertyName("diasJuros")]
		public int DiasJuros { get; set; }
		/// <summary>
		/// Typed int, so by default System.Text.Json rejects a JSON number with a fractional part
		/// here and in the discount value fields below, and that fails the whole deserialization.
		/// </summary>
		[JsonPropertyName("valPerm")]
		public int ValPerm { get; set; }
		[JsonPropertyName("codComisPerm")]
		public int CodComisPerm { get; set; }
		[JsonPropertyName("dataDesc1")]
		public string DataDesc1 { get; set; }
		[JsonPropertyName("valDesc1")]
		public int ValDesc1 { get; set; }
		[JsonPropertyName("qtdeCasDe1")]
		public int QtdeCasDe1 { get; set; }
		[JsonPropertyName("codValDe1")]
		public int CodValDe1 { get; set; }
		[JsonPropertyName("descrDesc1")]
		public string DescrDesc1 { get; set; }
		[JsonPropertyName("dataDesc2")]
		public string DataDesc2 { get; set; }
		[JsonPropertyName("valDesc2")]
		public int ValDesc2 { get; set; }
		[JsonPropertyName("qtdeCasDe2")]
		public int QtdeCasDe2 { get; set; }
		[JsonPropertyName("codValDe2")]
		public int CodValDe2 { get; set; }
		[JsonPropertyName("descrDesc2")]
		public string DescrDesc2 { get; set; }
		[JsonPropertyName("dataDesc3")]
		public string DataDesc3 { get; set; }
		[JsonPropertyName("valDesc3")]
		public int ValDesc3 { get; set; }
		[JsonPropertyName("qtdeCasDe3")]
		public int QtdeCasDe3 { get; set; }
		[JsonPropertyName("codValDe3")]
		public int CodValDe3 { get; set; }
		[JsonPropertyName("descrDesc3")]
		public string DescrDesc3 { get; set; }
		[JsonPropertyName("dataInstr")]
		public string DataInstr { get; set; }
		[JsonPropertyName("diasProt")]
		public int DiasProt { get; set; }
		[JsonPropertyName("dataCartor")]
		public string DataCartor { get; set; }
		[JsonPropertyName("numCartor")]
		public string NumCartor { get; set; }
		[JsonPropertyName("numProtoc")]
		public string NumProtoc { get; set; }
		[JsonPropertyName("dataPedSus")]
		public string DataPedSus { get; set; }
		[JsonPropertyName("dataSust")]
		public string DataSust { get; set; }
		[JsonPropertyName("despCart")]
		public int DespCart { get; set; }
		[JsonPropertyName("bcoCentr")]
		public int BcoCentr { get; set; }
		[JsonPropertyName("ageCentr")]
		public int AgeCentr { get; set; }
		[JsonPropertyName("acessEsc")]
		public int AcessEsc { get; set; }
		[JsonPropertyName("tipEndo")]
		public string TipEndo { get; set; }
		[JsonPropertyName("oriProt")]
		public int OriProt { get; set; }
		[JsonPropertyName("corige35")]
		public string Corige35 { get; set; }
		[JsonPropertyName("ctpoVencto")]
		public int CtpoVencto { get; set; }
		[JsonPropertyName("codInscrProt")]
		public int CodInscrProt { get; set; }
		[JsonPropertyName("qtdDiasDecurPrz")]
		public int QtdDiasDecurPrz { get; set; }
		[JsonPropertyName("ctrlPartic")]
		public string CtrlPartic { get; set; }
		[JsonPropertyName("diasComisPerm")]
		public int DiasComisPerm { get; set; }
		[JsonPropertyName("qmoedaComisPerm")]
		public int QmoedaComisPerm { get; set; }
		[JsonPropertyName("indTitParceld")]
		public string IndTitParceld { get; set; }
		[JsonPropertyName("indParcelaPrin")]
		public string IndParcelaPrin { get; set; }
		[JsonPropertyName("indBoletoDda")]
		public string IndBoletoDda { get; set; }
		[JsonPropertyName("codBarras")]
		public string CodBarras { get; set; }
		[JsonPropertyName("linhaDig")]
		public string LinhaDig { get; set; }
		/// <summary>
		/// The JSON name valorMoedaBol maps to ValorOriginal, which sits alongside ValorTitulo read
		/// from valMoeda.
		/// </summary>
		[JsonPropertyName("valorMoedaBol")]
		public decimal ValorOriginal { get; set; }
		[JsonPropertyName("dataVenctoBol")]
		public string DataVenctoBol { get; set; }
		[JsonPropertyName("dataLimitePgt")]
		public string DataLimitePgt { get; set; }
		/// <summary>
		/// The print date and HoraImpressao arrive as integers rather than strings, unlike most
		/// dates in this class.
		/// </summary>
		[JsonPropertyName("dataImpressao")]
		public int DataImpressao { get; set; }
		[JsonPropertyName("horaImpressao")]
		public int HoraImpressao { get; set; }
		[JsonPropertyName("identTitDda")]
		public long IdentTitDda { get; set; }
		[JsonPropertyName("exibeLinDig")]
		public string ExibeLinDig { get; set; }
		[JsonPropertyName("permitePgtoParcial")]
		public string PermitePgtoParcial { get; set; }
		[JsonPropertyName("qtdePgtoParcial")]
		public int QtdePgtoParcial { get; set; }
		/// <summary>
		/// Nullable, so a missing or null payment date reads as null instead of 0. VlrPagto and
		/// QtdPagto still default to 0 when absent.
		/// </summary>
		[JsonPropertyName("dtPagto")]
		public int? DtPagto { get; set; }
		[JsonPropertyName("vlrPagto")]
		public decimal VlrPagto { get; set; }
		[JsonPropertyName("qtdPagto")]
		public int QtdPagto { get; set; }
		[JsonPropertyName("bcoProc")]
		public int BcoProc { get; set; }
		[JsonPropertyName("ageProc")]
		public int AgeProc { get; set; }
		/// <summary>
		/// Stays null when the response has no baixa object, so callers must check it before
		/// reading Codigo, Descricao or Data.
		/// </summary>
		[JsonPropertyName("baixa")]
		public Baixa Baixa { get; set; }
		[JsonPropertyName("diasNegativacao")]
		public int DiasNegativacao { get; set; }
	}

	/// <summary>
	/// Cedente, Sacado and Sacador share the same field layout but are separate types, so a change
	/// to one does not carry over to the others.
	/// </summary>
	public class Cedente
	{
		[JsonPropertyName("cnpj")]
		public long Cnpj { get; set; }
		[JsonPropertyName("nome")]
		public string Nome { get; set; }
		[JsonPropertyName("endereco")]
		public string Endereco { get; set; }
		[JsonPropertyName("numero")]
		public string Numero { get; set; }
		[JsonPropertyName("complemento")]
		public string Complemento { get; set; }
		[JsonPropertyName("bairro")]
		public string Bairro { get; set; }
		/// <summary>
		/// Held as an int, so any leading zeros are not kept and formatting it back to fixed-width
		/// text needs padding. The cepc field, by contrast, stays a string.
		/// </summary>
		[JsonPropertyName("cep")]
		public int Cep { get; set; }
		[JsonPropertyName("cepc")]
		public string Cepc { get; set; }
		[JsonPropertyName("cidade")]
		public string Cidade { get; set; }
		[JsonPropertyName("uf")]
		public string Uf { get; set; }
	}

	public class Sacado
	{
		/// <summary>
		/// A long holds up to 19 digits. As with the CEP, any leading zeros of the document number
		/// are dropped and must be padded back when shown.
		/// </summary>
		[JsonPropertyName("cnpj")]
		public long Cnpj { get; set; }
		[JsonPropertyName("nome")]
		public string Nome { get; set; }
		[JsonPropertyName("endereco")]
		public string Endereco { get; set; }
		[JsonPropertyName("numero")]
		public string Numero { get; set; }
		[JsonPropertyName("complemento")]
		public string Complemento { get; set; }
		[JsonPropertyName("bairro")]
		public string Bairro { get; set; }
		[JsonPropertyName("cep")]
		public int Cep { get; set; }
		[JsonPropertyName("cepc")]
		public string Cepc { get; set; }
		[JsonPropertyName("cidade")]
		public string Cidade { get; set; }
		[JsonPropertyName("uf")]
		public string Uf { get; set; }
	}

	public class Sacador
	{
		[JsonPropertyName("cnpj")]
		public long Cnpj { get; set; }
		[JsonPropertyName("nome")]
		public string Nome { get; set; }
		[JsonPropertyName("endereco")]
		public string Endereco { get; set; }
		[JsonPropertyName("numero")]
		public string Numero { get; set; }
		[JsonPropertyName("complemento")]
		public string Complemento { get; set; }
		[JsonPropertyName("bairro")]
		public string Bairro { get; set; }
		[JsonPropertyName("cep")]
		public int Cep { get; set; }
		[JsonPropertyName("cepc")]
		public string Cepc { get; set; }
		[JsonPropertyName("cidade")]
		public string Cidade { get; set; }
		[JsonPropertyName("uf")]
		public string Uf { get; set; }
	}

	/// <summary>
	/// Data here is an int, like the print date fields, and not a string like most dates in Titulo.
	/// </summary>
	public class Baixa
	{
		[JsonPropertyName("codigo")]
		public int Codigo { get; set; }
		[JsonPropertyName("descricao")]
		public string Descricao { get; set; }
		[JsonPropertyName("data")]
		public int Data { get; set; }
	}

}
