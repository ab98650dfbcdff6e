using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace BancosIntegracao.API.Sicredi.DTOs
{
    /// <summary>
    /// Resposta da consulta de boletos liquidados do dia na API do Sicredi.
    /// </summary>
    public sealed class SicrediBoletoLiquidadoResponseDto
    {
        /// <summary>
        /// Conteúdo da resposta contendo a lista de boletos liquidados no dia.
        /// </summary>
        [JsonPropertyName("items")]
        public List<ListaItemsLiquidacao> Items { get; set; } = [];

        /// <summary>
        /// Indica se existe uma próxima página de resultados.
        /// </summary>
        [JsonPropertyName("hasNext")]
        public bool HasNext { get; set; }
    }

    /// <summary>
    /// Detalhes de cada boleto liquidado no dia.
    /// </summary>
    public class ListaItemsLiquidacao
    {
        /// <summary>
        /// Código da cooperativa do beneficiário.
        /// </summary>
        [JsonPropertyName("cooperativa")]
        public string Cooperativa { get; set; } = string.Empty;

        /// <summary>
        /// Código do beneficiário.
        /// </summary>
        [JsonPropertyName("codigoBeneficiario")]
        public string CodigoBeneficiario { get; set; } = string.Empty;

        /// <summary>
        /// Cooperativa e posto do beneficiário.
        /// </summary>
        [JsonPropertyName("cooperativaPostoBeneficiario")]
        public string CooperativaPostoBeneficiario { get; set; } = string.Empty;

        /// <summary>
        /// Nosso número do boleto (identificador Sicredi).
        /// </summary>
        [JsonPropertyName("nossoNumero")]
        public string NossoNumero { get; set; } = string.Empty;

        /// <summary>
        /// Seu número do boleto (identificador do beneficiário).
        /// </summary>
        [JsonPropertyName("seuNumero")]
        public string SeuNumero { get; set; } = string.Empty;

        /// <summary>
        /// Tipo da carteira do boleto.
        /// </summary>
        [JsonPropertyName("tipoCarteira")]
        public string TipoCarteira { get; set; } = string.Empty;

        /// <summary>
        /// Data da liquidação (pagamento) do boleto.
        /// Formato: yyyy-MM-dd
        /// </summary>
        [JsonPropertyName("dataPagamento")]
        public string DataPagamento { get; set; } = string.Empty;

        /// <summary>
        /// Valor nominal original do boleto.
        /// </summary>
        [JsonPropertyName("valor")]
        public decimal Valor { get; set; }

        /// <summary>
        /// Valor efetivamente liquidado (pago).
        /// </summary>
        [JsonPropertyName("valorLiquidado")]
        public decimal ValorLiquidado { get; set; }

        /// <summary>
        /// Juros pagos no ato da liquidação.
        /// </summary>
        [JsonPropertyName("jurosLiquido")]
        public decimal JurosLiquido { get; set; }

        /// <summary>
        /// Desconto aplicado no ato da liquidação.
        /// </summary>
        [JsonPropertyName("descontoLiquido")]
        public decimal DescontoLiquido { get; set; }

        /// <summary>
        /// Multa paga no ato da liquidação.
        /// </summary>
        [JsonPropertyName("multaLiquida")]
        public decimal MultaLiquida { get; set; }

        /// <summary>
        /// Abatimento aplicado no ato da liquidação.
        /// </summary>
        [JsonPropertyName("abatimentoLiquido")]
        public decimal AbatimentoLiquido { get; set; }

        /// <summary>
        /// Tipo de liquidação realizada.
        /// </summary>
        [JsonPropertyName("tipoLiquidacao")]
        public string TipoLiquidacao { get; set; } = string.Empty;

        /// <summary>
        /// Indica se existe uma próxima página de resultados.
        /// </summary>
        [JsonPropertyName("hasNext")]
        public bool HasNext { get; set; }
    }
}
