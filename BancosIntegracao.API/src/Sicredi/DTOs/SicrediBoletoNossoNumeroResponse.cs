using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace BancosIntegracao.API.Sicredi.DTOs
{
    /// <summary>
    /// Retorna boleto por nossoNumero
    /// </summary>
    public sealed class SicrediBoletoNossoNumeroResponse
    {
        /// <summary>
        /// Linha digitável do boleto
        /// </summary>
        [JsonPropertyName("linhaDigitavel")]
        public string LinhaDigitavel { get; set; } = string.Empty;

        /// <summary>
        /// Código de barras do boleto
        /// </summary>
        [JsonPropertyName("codigoBarras")]
        public string CodigoBarras { get; set; } = string.Empty;

        /// <summary>
        /// Carteira bancária
        /// </summary>
        [JsonPropertyName("carteira")]
        public string Carteira { get; set; } = string.Empty;

        /// <summary>
        /// Seu número de controle
        /// </summary>
        [JsonPropertyName("seuNumero")]
        public string SeuNumero { get; set; } = string.Empty;

        /// <summary>
        /// Nosso número gerado pelo banco
        /// </summary>
        [JsonPropertyName("nossoNumero")]
        public string NossoNumero { get; set; } = string.Empty;

        /// <summary>
        /// Informações do pagador
        /// </summary>
        [JsonPropertyName("pagador")]
        public PagadorResponse Pagador { get; set; } = new();

        /// <summary>
        /// Informações do beneficiário final
        /// </summary>
        [JsonPropertyName("beneficiarioFinal")]
        public BeneficiarioFinalResponse BeneficiarioFinal { get; set; } = new();

        /// <summary>
        /// Data de emissão do boleto
        /// </summary>
        [JsonPropertyName("dataEmissao")]
        public string DataEmissao { get; set; } = string.Empty;

        /// <summary>
        /// Data de vencimento do boleto
        /// </summary>
        [JsonPropertyName("dataVencimento")]
        public string DataVencimento { get; set; } = string.Empty;

        /// <summary>
        /// Data de previsão do pagamento
        /// </summary>
        [JsonPropertyName("dataPrevisaoPagamento")]
        public string DataPrevisaoPagamento { get; set; } = string.Empty;

        /// <summary>
        /// Valor nominal do título
        /// </summary>
        [JsonPropertyName("valorNominal")]
        public decimal ValorNominal { get; set; } = 0.00m;

        /// <summary>
        /// Situação atual do boleto
        /// </summary>
        [JsonPropertyName("situacao")]
        public string Situacao { get; set; } = string.Empty;

        /// <summary>
        /// ID da transação
        /// </summary>
        [JsonPropertyName("txId")]
        public string TxId { get; set; } = string.Empty;

        /// <summary>
        /// Código de resposta da QR Code
        /// </summary>
        [JsonPropertyName("codigoQrCode")]
        public string CodigoQrCode { get; set; } = string.Empty;

        /// <summary>
        /// Multa por atraso expressa em valor monetário
        /// </summary>
        [JsonPropertyName("multa")]
        public decimal Multa { get; set; } = 0.00m;

        /// <summary>
        /// Abatimento concedido expresso em valor monetário
        /// </summary>
        [JsonPropertyName("abatimento")]
        public decimal Abatimento { get; set; } = 0.00m;

        /// <summary>
        /// Tipo de juros:
        /// TAXA_MENSAL, VALOR_POR_DIA, ISENTO
        /// </summary>
        [JsonPropertyName("tipoJuros")]
        public string TipoJuros { get; set; } = string.Empty;

        /// <summary>
        /// Juros por atraso segundo tipoJuros
        /// </summary>
        [JsonPropertyName("juros")]
        public decimal Juros { get; set; } = 0.00m;

        /// <summary>
        /// Dias corridos após vencimento para protestar automaticamente
        /// </summary>
        [JsonPropertyName("diasProtesto")]
        public int DiasProtesto { get; set; }

        /// <summary>
        /// Validade do título após o vencimento
        /// </summary>
        [JsonPropertyName("validadeAposVencimento")]
        public int ValidadeAposVencimento { get; set; }

        /// <summary>
        /// Número de dias corridos após vencimento para negativar automaticamente
        /// </summary>
        [JsonPropertyName("diasNegativacao")]
        public int DiasNegativacao { get; set; }

        /// <summary>
        /// Indicador de tipo de desconto:
        /// ISENTO, VPD, VPC, VPCMD, PERCENTUAL
        /// </summary>
        [JsonPropertyName("tipoDesconto")]
        public string TipoDesconto { get; set; } = string.Empty;

        /// <summary>
        /// Desconto por liquidação da obrigação antes da data de vencimento
        /// </summary>
        [JsonPropertyName("descontoAntecipacao")]
        public decimal DescontoAntecipacao { get; set; } = 0.00m;

        /// <summary>
        /// Dados da liquidação (informado apenas em boletos liquidados)
        /// </summary>
        [JsonPropertyName("dadosLiquidacao")]
        public DadosLiquidacaoResponse? DadosLiquidacao { get; set; }

        /// <summary>
        /// Descontos adicionais para antecipação de pagamento
        /// </summary>
        [JsonPropertyName("descontos")]
        public List<DescontoResponse> Descontos { get; set; } = [];

        /// <summary>
        /// Data de atualização do boleto (situação ou nossoNumero)
        /// </summary>
        [JsonPropertyName("dataMovimento")]
        public string DataMovimento { get; set; } = string.Empty;
    }

    /// <summary>
    /// Dados do pagador
    /// </summary>
    public sealed class PagadorResponse
    {
        /// <summary>
        /// Código do pagador
        /// </summary>
        [JsonPropertyName("codigo")]
        public string Codigo { get; set; } = string.Empty;

        /// <summary>
        /// CPF/CNPJ do pagador
        /// </summary>
        [JsonPropertyName("documento")]
        public string Documento { get; set; } = string.Empty;

        /// <summary>
        /// Nome do pagador
        /// </summary>
        [JsonPropertyName("nome")]
        public string Nome { get; set; } = string.Empty;
    }

    /// <summary>
    /// Dados do beneficiário final
    /// </summary>
    public sealed class BeneficiarioFinalResponse
    {
        /// <summary>
        /// Código do beneficiário final
        /// </summary>
        [JsonPropertyName("codigo")]
        public string Codigo { get; set; } = string.Empty;

        /// <summary>
        /// CPF/CNPJ do beneficiário final
        /// </summary>
        [JsonPropertyName("documento")]
        public string Documento { get; set; } = string.Empty;

        /// <summary>
        /// Nome do beneficiário final
        /// </summary>
        [JsonPropertyName("nome")]
        public string Nome { get; set; } = string.Empty;
    }

    /// <summary>
    /// Dados da liquidação (quando disponível)
    /// </summary>
    public sealed class DadosLiquidacaoResponse
    {
        /// <summary>
        /// Data da liquidação
        /// </summary>
        [JsonPropertyName("data")]
        public string Data { get; set; } = string.Empty;

        /// <summary>
        /// Valor pago
        /// </summary>
        [JsonPropertyName("valor")]
        public decimal Valor { get; set; }

        /// <summary>
        /// Multa paga no ato da liquidação
        /// </summary>
        [JsonPropertyName("multa")]
        public decimal Multa { get; set; }

        /// <summary>
        /// Abatimento aplicado na liquidação
        /// </summary>
        [JsonPropertyName("abatimento")]
        public decimal Abatimento { get; set; }

        /// <summary>
        /// Juros pagos na liquidação
        /// </summary>
        [JsonPropertyName("juros")]
        public decimal Juros { get; set; }

        /// <summary>
        /// Desconto concedido na liquidação
        /// </summary>
        [JsonPropertyName("desconto")]
        public decimal Desconto { get; set; }
    }

    /// <summary>
    /// Descontos adicionais
    /// </summary>
    public sealed class DescontoResponse
    {
        /// <summary>
        /// Número do desconto (1 ou 2)
        /// </summary>
        [JsonPropertyName("numeroOrdem")]
        public int NumeroOrdem { get; set; }

        /// <summary>
        /// Valor do desconto
        /// </summary>
        [JsonPropertyName("valorDesconto")]
        public decimal ValorDesconto { get; set; }

        /// <summary>
        /// Data limite para o desconto
        /// </summary>
        [JsonPropertyName("dataLimite")]
        public string DataLimite { get; set; } = string.Empty;
    }
}
