/*
 * Maps each supported bank's boleto registration response into one shared BoletoResponseApiDto
 * shape, and Sicredi settlement items into ItemLiquidacaoApiDto. Each constructor copies the
 * fields that bank returns, renames them onto the shared names, and fills gaps with empty strings
 * or the current time.
 */
using BancosIntegracao.API.Sicredi.DTOs;
using Lorlaren.Boleto.BancosApi.Response.Bradesco;
using Lorlaren.Boleto.BancosApi.Response.Sicoob;
using Lorlaren.Boleto.BancosApi.Response.Sicredi;
using Lorlaren.Tools;
using System;
using System.Globalization;

namespace Lorlaren.Boleto.BancosApi.Bancos
{
    public sealed class BoletoResponseApiDto
    {
        public string Id { get; set; }
        public string QrCode { get; set; }
        public string LinhaDigitavel { get; set; }
        public string CodigoBarras { get; set; }
        public string Agencia { get; set; }
        public string Posto { get; set; }
        public string NossoNumero { get; set; }
        public string NumeroCliente { get; set; }
        public string Mensagem { get; set; }
        public DateTime? Processamento { get; set; }

        /// <summary>
        /// CodigoBarras comes straight from the response, but NumeroCliente is not assigned and
        /// stays null. Processamento is the local time of this mapping, not a time reported by
        /// Sicredi.
        /// </summary>
        public BoletoResponseApiDto(SicrediBoletoResponseDto sicredi)
        {
            Id = sicredi.Id;
            QrCode = sicredi.QrCode;
            LinhaDigitavel = sicredi.LinhaDigitavel;
            CodigoBarras = sicredi.CodigoBarras;
            // The Sicredi cooperative value is stored under the shared Agencia name.
            Agencia = sicredi.Cooperativa;
            Posto = sicredi.Posto;
            NossoNumero = sicredi.NossoNumero;
            Processamento = DateTime.Now;
        }

        /// <summary>
        /// Numeric Bradesco identifiers are turned into strings, while CodigoBarras is not assigned
        /// and stays null. QrCode and Posto are set to empty strings.
        /// </summary>
        public BoletoResponseApiDto(BradescoRegistroBoletoResponseDTO bradesco)
        {
            Id = bradesco.IdProduto.ToString();
            QrCode = string.Empty;
            LinhaDigitavel = bradesco.LinhaDigitavel;
            Agencia = bradesco.AgencCred10.ToString();
            Posto = string.Empty;
            NossoNumero = bradesco.NuTituloGerado.ToString();
            NumeroCliente = bradesco.SeuNumeroTitulo ?? string.Empty ;
            // A registration date that passes Funcoes.IsNotNull must be exactly two-digit day,
            // two-digit month and four-digit year, or ParseExact throws FormatException. Any other
            // value falls back to the local current time.
            Processamento = Funcoes.IsNotNull(bradesco.DtRegistro) ? DateTime.ParseExact(bradesco.DtRegistro, "ddMMyyyy", CultureInfo.InvariantCulture) : DateTime.Now;
        }

        /// <summary>
        /// Every value is read from sicoob.Resultado, so a null Resultado throws
        /// NullReferenceException. Agencia and Posto are never assigned here and stay null.
        /// </summary>
        public BoletoResponseApiDto(SicoobRegistroBoletoResponseDTO sicoob)
        {
            Id = sicoob.Resultado.IdentificacaoEmissaoBoleto.ToString();
            QrCode = sicoob.Resultado.QrCode;
            LinhaDigitavel = sicoob.Resultado.LinhaDigitavel;
            CodigoBarras = sicoob.Resultado.CodigoBarras;
            NossoNumero = sicoob.Resultado.NossoNumero.ToString();
            // The emission date reported by Sicoob is used as the processing time.
            Processamento = sicoob.Resultado.DataEmissao;
            NumeroCliente = sicoob.Resultado.SeuNumero;
        }
    }

    /// <summary>
    /// Holds one settled boleto in a bank-neutral shape. DataPagamento stays the string the bank
    /// sent and is never parsed.
    /// </summary>
    public class ItemLiquidacaoApiDto {
        public string Agencia { get; set; }
        public string CodigoBeneficiario { get; set; }
        public string CooperativaPostoBeneficiario { get; set; }
        public string NossoNumero { get; set; }
        public string SeuNumero { get; set; }
        public string TipoCarteira { get; set; }
        public string DataPagamento { get; set; }
        public decimal Valor { get; set; }
        public decimal ValorLiquidado { get; set; }
        public decimal VlrJuros { get; set; }
        public decimal DescontoLiquido { get; set; }
        public decimal VlrMulta { get; set; }
        public decimal AbatimentoLiquido { get; set; }
        public string TipoLiquidacao { get; set; }

        /// <summary>
        /// Every string starts as empty and every amount as zero, so a default instance has no null
        /// fields.
        /// </summary>
        public ItemLiquidacaoApiDto()
        {
            this.Agencia = string.Empty;
            this.CodigoBeneficiario = string.Empty;
            this.CooperativaPostoBeneficiario = string.Empty;
            this.NossoNumero = string.Empty;
            this.SeuNumero = string.Empty;
            this.TipoCarteira = string.Empty;
            this.DataPagamento = string.Empty;
            this.Valor = decimal.Zero;
            this.ValorLiquidado = decimal.Zero;
            this.VlrJuros = decimal.Zero;
            this.DescontoLiquido = decimal.Zero;
            this.VlrMulta = decimal.Zero;
            this.AbatimentoLiquido = decimal.Zero;
            this.TipoLiquidacao = string.Empty;
        }

        /// <summary>
        /// Makes a field-by-field copy where a null source, or any null string in it, becomes an
        /// empty string. A null source therefore gives the same values as the default constructor.
        /// </summary>
        public ItemLiquidacaoApiDto(ItemLiquidacaoApiDto item)
        {
            this.Agencia = item?.Agencia ?? string.Empty;
            this.CodigoBeneficiario = item?.CodigoBeneficiario ?? string.Empty;
            this.CooperativaPostoBeneficiario = item?.CooperativaPostoBeneficiario ?? string.Empty;
            this.NossoNumero = item?.NossoNumero ?? string.Empty;
            this.SeuNumero = item?.SeuNumero ?? string.Empty;
            this.TipoCarteira = item?.TipoCarteira ?? string.Empty;
            this.DataPagamento = item?.DataPagamento ?? string.Empty;
            // The null-conditional access lifts the decimal to a nullable decimal, so a null item
            // yields decimal.Zero.
            this.Valor = item?.Valor ?? decimal.Zero;
            this.ValorLiquidado = item?.ValorLiquidado ?? decimal.Zero;
            this.VlrJuros = item?.VlrJuros ?? decimal.Zero;
            this.DescontoLiquido = item?.DescontoLiquido ?? decimal.Zero;
            this.VlrMulta = item?.VlrMulta ?? decimal.Zero;
            this.AbatimentoLiquido = item?.AbatimentoLiquido ?? decimal.Zero;
            this.TipoLiquidacao = item?.TipoLiquidacao ?? string.Empty;
        }

        /// <summary>
        /// Values are copied as they are with no null substitution, so a null string from Sicredi
        /// stays null here, unlike in the copy constructor.
        /// </summary>
        public ItemLiquidacaoApiDto(ListaItemsLiquidacao sicrediitem)
        {
            this.Agencia = sicrediitem.Cooperativa;
            this.CodigoBeneficiario = sicrediitem.CodigoBeneficiario;
            this.CooperativaPostoBeneficiario = sicrediitem.CooperativaPostoBeneficiario;
            this.NossoNumero = sicrediitem.NossoNumero;
            this.SeuNumero = sicrediitem.SeuNumero;
            this.TipoCarteira = sicrediitem.TipoCarteira;
            this.DataPagamento = sicrediitem.DataPagamento;
            this.Valor = sicrediitem.Valor;
            this.ValorLiquidado = sicrediitem.ValorLiquidado;
            // The Sicredi names JurosLiquido and MultaLiquida are mapped onto VlrJuros and
            // VlrMulta.
            this.VlrJuros = sicrediitem.JurosLiquido;
            this.DescontoLiquido = sicrediitem.DescontoLiquido;
            this.VlrMulta = sicrediitem.MultaLiquida;
            this.AbatimentoLiquido = sicrediitem.AbatimentoLiquido;
            this.TipoLiquidacao = sicrediitem.TipoLiquidacao; 
        }

    }
}
