/*
 * Maps Bradesco's JSON list of settled slips into typed objects, one BradescoTituloLiquidado for
 * each entry of titulos.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lorlaren.Boleto.BancosApi.Response.Bradesco
{
	/// <summary>
	/// Answer to the list of settled slips: amounts in cents, payment date as ddMMyyyy.
	/// </summary>
	public sealed class BradescoConsultaLiquidadosResponseDTO
	{
        /// <summary>
        /// The list starts empty, so a reply without titulos still gives a list to iterate. An
        /// explicit JSON null replaces it with null.
        /// </summary>
        [JsonPropertyName("titulos")]
        public List<BradescoTituloLiquidado> Titulos { get; set; } = new List<BradescoTituloLiquidado>();
	}

	public sealed class BradescoTituloLiquidado
	{
        [JsonPropertyName("nossoNumero")]
        public long NossoNumero { get; set; }

        [JsonPropertyName("seuNumero")]
        public string SeuNumero { get; set; } = string.Empty;

        [JsonPropertyName("agenciaRecebedora")]
        public int AgenciaRecebedora { get; set; }

        [JsonPropertyName("dataPagamento")]
        public string DataPagamento { get; set; } = string.Empty;

        /// <summary>
        /// Amounts are whole cents stored as long, so 12345 means 123.45.
        /// </summary>
        [JsonPropertyName("valorTitulo")]
        public long ValorTitulo { get; set; }

        [JsonPropertyName("valorPagamento")]
        public long ValorPagamento { get; set; }

        [JsonPropertyName("descricaoFormaCredito")]
        public string DescricaoFormaCredito { get; set; } = string.Empty;
	}
}
