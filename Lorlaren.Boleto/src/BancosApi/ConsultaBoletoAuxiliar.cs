/*
 * Turns a single-slip query result from one of three bank response types into one flat object of
 * dates, amounts, payer data and status flags. Each non-default constructor reads one response
 * type and maps it field by field, and the parameterless one yields an empty result. Within a
 * constructor, later steps can overwrite earlier values, such as the amount or interest once a
 * settlement is found, so the order of assignments matters. IsBaixado, IsAntecipado, IsNegativado
 * and IsProtestado come from status text, numeric status codes or date arithmetic, depending on
 * the source.
 */
using System;
using System.Linq;
using Lorlaren.Boleto.BancosApi.Response.Sicoob;
using Lorlaren.Boleto.BancosApi.Response.Sicredi;
using Lorlaren.Boleto.BancosApi.Response.Bradesco;
using System.Text.Json;
using BancosIntegracao.API.Sicredi.DTOs;
using Lorlaren.Tools;

namespace Lorlaren.Boleto.BancosApi
{
    public class ConsultaBoletoAuxiliar
    {
        /// <summary>
        /// Empty result with zero amounts, empty strings, false flags and null dates; the Pagador
        /// fields keep their property initializers.
        /// </summary>
        public ConsultaBoletoAuxiliar()
        {
            DataVencimento = null;
            DataBaixa = null;
            DataProcessamento = null;
            DataAntecipacao = null;
            VlrJuros = 0;
            VlrMulta = 0;
            VlrTarifa = 0;
            Valor = 0;
            ValorAntecipacao = 0;
            Situacao = string.Empty;
            DiasProtesto = 0;
            DiasNegativacao = 0;
            IdentificadorTransacaoPix = string.Empty;
            IsBaixado = false;
            Boleto = null;
            Sacador = string.Empty;
            LinhaDigitavel = string.Empty;
            CodBarras = string.Empty;
            NossoNumero = string.Empty;
            NumeroCliente = string.Empty;
            IsNegativado = false;
            IsProtestado = false;
            IsAntecipado = false;
        }

        /// <summary>
        /// Retorno do Sicredi no parâmetro sicredi
        /// </summary>
        public ConsultaBoletoAuxiliar(SicrediBoletoNossoNumeroResponse sicredi)
        {
            DataVencimento = Convert.ToDateTime(sicredi.DataVencimento);
            DataBaixa = null;
            // DataProcessamento stays null when DataMovimento is absent, whereas the discount date
            // further down falls back to the current time.
            DataProcessamento = (Funcoes.IsNotNull(sicredi.DataMovimento) ? Convert.ToDateTime(sicredi.DataMovimento) : null);
            Situacao = sicredi.Situacao.ToString();
            DiasProtesto = sicredi.DiasProtesto;
            DiasNegativacao = sicredi.DiasNegativacao;
            IdentificadorTransacaoPix = sicredi.TxId;
            // Interest and fine start from the response's nominal values rounded to two places; a
            // settlement block below replaces them.
            VlrJuros = Math.Round(sicredi.Juros, 2);
            VlrMulta = Math.Round(sicredi.Multa, 2);
            Valor = sicredi.ValorNominal;
            Boleto = null;
            VlrTarifa = 0;
            Sacador = sicredi.Pagador?.Nome ?? string.Empty;
            PagadorDocumento = sicredi.Pagador?.Documento ?? string.Empty;
            // Both flags are matched by substring on the upper-cased status, so any status text
            // containing those words sets them.
            IsNegativado = (sicredi.Situacao.ToUpper().Contains("NEGATIVADO"));
            IsProtestado = (sicredi.Situacao.ToUpper().Contains("PROTESTADO"));
            IsBaixado = false;
            LinhaDigitavel = sicredi.LinhaDigitavel;
            NossoNumero = sicredi.NossoNumero;
            CodBarras = sicredi.CodigoBarras;
            NumeroCliente = sicredi.SeuNumero;

            // Settlement data marks the slip as settled: settled interest, fine and amount replace
            // the nominal ones, and a missing settlement date becomes DateTime.Now.
            if (sicredi.DadosLiquidacao is not null) {
                DataBaixa = (Funcoes.IsNotNull(sicredi.DadosLiquidacao.Data) ? Convert.ToDateTime(sicredi.DadosLiquidacao.Data) : DateTime.Now);
                IsBaixado = true;
                VlrJuros = Math.Round(sicredi.DadosLiquidacao.Juros, 2);
                VlrMulta = Math.Round(sicredi.DadosLiquidacao.Multa, 2);
                Valor = sicredi.DadosLiquidacao.Valor;
                Sacador = sicredi.Pagador.Nome;
            }

            // Must stay after the settlement block: ValorAntecipacao copies Valor, so a settled,
            // discounted slip records the settled amount and not the nominal one.
            if (sicredi.Carteira.Contains("DESCONTADA")) {
                IsAntecipado = true;
                DataAntecipacao = (Funcoes.IsNotNull(sicredi.DataMovimento) ? Convert.ToDateTime(sicredi.DataMovimento) : DateTime.Now);
                ValorAntecipacao = Valor;
            }
        }

        /// <summary>
        /// Retorno do Bradesco no parâmetro bradesco
        /// </summary>
        public ConsultaBoletoAuxiliar(BradescoConsultaUnicaResponseDTO bradesco)
        {
            DataBaixa = null;
            DataVencimento = Convert.ToDateTime(bradesco.Titulo.DataVencto);
            // DataReg is ddMMyyyy text. Padding it to eight characters restores a dropped leading
            // zero, so a seven-digit value with a one-digit day still parses.
            DataProcessamento = (bradesco.Titulo?.DataReg is not null ? DateTime.ParseExact(bradesco.Titulo?.DataReg.PadLeft(8, '0')!, "ddMMyyyy", System.Globalization.CultureInfo.InvariantCulture) : null);
            // Amounts arrive scaled by 100. ValorOriginal 15000 gives 150, and ValPerm 1234 gives
            // 12.34 after the decimal conversion.
            Valor = (bradesco.Titulo?.ValorOriginal ?? 0) / 100;
            VlrJuros = (bradesco.Titulo?.ValPerm is not null ? Math.Round(Convert.ToDecimal(bradesco.Titulo.ValPerm) / 100, 4) : 0);
            VlrMulta = (bradesco.Titulo?.ValMulta is not null ? Math.Round(bradesco.Titulo.ValMulta / 10000 * 100, 4) : 0);
            // This constructor is the only one that can set a non-zero VlrTarifa; it takes
            // ValorIof rounded to two places.
            VlrTarifa = (bradesco.Titulo?.ValorIof is not null ? Math.Round(bradesco.Titulo.ValorIof, 2) : 0);
            Situacao = (bradesco.Titulo?.Status is not null ? bradesco.Titulo.Status.ToString() : string.Empty);
            Sacador = (bradesco.Titulo?.Sacador?.Nome is not null ? bradesco.Titulo.Sacador.Nome : string.Empty);

            if (bradesco.Titulo?.Sacado is not null) {
                Sacado sacado = bradesco.Titulo.Sacado;
                // The payer name falls back to the sacado name when Funcoes.IsNull holds for
                // Sacador.
                if (Funcoes.IsNull(Sacador))
                    Sacador = sacado.Nome ?? string.Empty;
                // The number is padded to 15 digits and split into 9, 4 and 2 digits. A 0000
                // middle gives an 11-digit document, and any other middle drops the leading digit
                // for 14. Example: 123456789000012 gives 12345678912, and 012345678000195 gives
                // 12345678000195.
                if (sacado.Cnpj > 0) {
                    string documento = sacado.Cnpj.ToString().PadLeft(15, '0');
                    string parte1 = documento.Substring(0, 9);
                    string middle = documento.Substring(9, 4);
                    string parte2 = documento.Substring(13, 2);

                    PagadorDocumento = middle == "0000" ? (parte1 + parte2) : (parte1.Substring(1) + middle + parte2);
                }

                PagadorLogradouro = sacado.Endereco ?? string.Empty;
                PagadorNumero = sacado.Numero ?? string.Empty;
                PagadorBairro = sacado.Bairro ?? string.Empty;
                PagadorCidade = sacado.Cidade ?? string.Empty;
                PagadorUf = sacado.Uf ?? String.Empty;
                // The postal code is the five-digit prefix plus the three-character suffix, each
                // left-padded with zeros: Cep 1310 with Cepc 100 gives 01310100. A Cep of zero
                // leaves it empty.
                PagadorCep = sacado.Cep > 0 ? (sacado.Cep.ToString().PadLeft(5, '0') + (sacado.Cepc ?? string.Empty).PadLeft(3, '0')) : string.Empty;
            }

            LinhaDigitavel = bradesco.Titulo?.LinhaDig is not null ? bradesco.Titulo.LinhaDig : string.Empty;
            NumeroCliente = bradesco.Titulo?.Snumero is not null ? bradesco.Titulo.Snumero : string.Empty;
            DiasProtesto = bradesco.Titulo?.DiasProt is not null ? bradesco.Titulo.DiasProt : 0;
            DiasNegativacao = bradesco.Titulo?.DiasNegativacao is not null ? bradesco.Titulo.DiasNegativacao : 0;
            IsBaixado = false;
            // Only the listed codes change a flag, and any other code leaves all four false. Codes
            // 61 and 62 mark the slip as settled, read the date from Baixa and replace Valor with
            // the paid amount.
            if (bradesco.Titulo?.CodStatus is not null) {
                switch (bradesco.Titulo.CodStatus) {
                    case 61:
                    case 62:
                        IsBaixado = true;
                        string sData = bradesco.Titulo.Baixa.Data.ToString().PadLeft(8, '0');
                        DataBaixa = DateTime.ParseExact(sData, "ddMMyyyy", System.Globalization.CultureInfo.InvariantCulture);
                        Valor = bradesco.Titulo.VlrPagto;
                        break;
                    // Code 65 copies the original amount into ValorAntecipacao, since only 61 and
                    // 62 replace Valor; a missing Baixa date becomes DateTime.Now.
                    case 65:
                        IsAntecipado = true;
                        string dataAntecipacao = bradesco.Titulo.Baixa?.Data.ToString().PadLeft(8, '0') ?? string.Empty;
                        DataAntecipacao = bradesco.Titulo.Baixa?.Data is not null ? DateTime.ParseExact(dataAntecipacao, "ddMMyyyy", System.Globalization.CultureInfo.InvariantCulture) : DateTime.Now;
                        ValorAntecipacao = Valor;
                        break;
                    case 38:
                        IsNegativado = true;
                        break;
                    case 58:
                        IsProtestado = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Retorno do Sicoob no parâmetro sicoob
        /// </summary>
        public ConsultaBoletoAuxiliar(SicoobConsultaUnicaResponseDTO sicoob)
        {
            DataBaixa = null;
            DataVencimento = sicoob.Resultado.DataVencimento;
            Valor = sicoob.Resultado.Valor;
            // Interest and fine count only once their start dates have passed; until then they
            // stay zero.
            VlrJuros = (sicoob.Resultado.DataJurosMora < DateTime.Now ? Math.Round(sicoob.Resultado.ValorJurosMora, 2) : 0);
            VlrMulta = (sicoob.Resultado.DataMulta < DateTime.Now ? Math.Round(sicoob.Resultado.ValorMulta, 2) : 0);
            VlrTarifa = 0;
            ValorAntecipacao = 0;
            DataProcessamento = sicoob.Resultado.DataEmissao;
            DataAntecipacao = null;
            Situacao = sicoob.Resultado.SituacaoBoleto;
            DiasProtesto = sicoob.Resultado.NumeroDiasProtesto;
            DiasNegativacao = sicoob.Resultado.NumeroDiasNegativacao;
            IdentificadorTransacaoPix = string.Empty;
            IsBaixado = false;
            Boleto = null;
            Sacador = sicoob.Resultado.Pagador.Nome;
            PagadorDocumento = sicoob.Resultado.Pagador.NumeroCpfCnpj ?? string.Empty;
            PagadorLogradouro = sicoob.Resultado.Pagador.Endereco ?? string.Empty;
            PagadorBairro = sicoob.Resultado.Pagador.Bairro ?? string.Empty;
            PagadorCidade = sicoob.Resultado.Pagador.Cidade ?? string.Empty;
            PagadorUf = sicoob.Resultado.Pagador.Uf ?? String.Empty;
            PagadorCep = sicoob.Resultado.Pagador.Cep ?? String.Empty;
            LinhaDigitavel = sicoob.Resultado.LinhaDigitavel;
            CodBarras = sicoob.Resultado.CodigoBarras;
            NossoNumero = sicoob.Resultado.NossoNumero.ToString();
            NumeroCliente = sicoob.Resultado.SeuNumero;
            IsNegativado = false;
            IsProtestado = false;
            IsAntecipado = false;

            // Reads the last history entry, so ListaHistorico must hold at least one item or Last
            // throws. A discount is flagged only while the slip is still open.
            if (sicoob.Resultado.ListaHistorico.Last().DescricaoHistorico.Contains("DESCONTADO") && sicoob.Resultado.SituacaoBoleto.Contains("Em Aberto")) {
                IsAntecipado = true;
                DataAntecipacao = sicoob.Resultado.ListaHistorico.Last().DataHistorico;
            }

            // The settlement date is the date of the last history entry.
            if (sicoob.Resultado.SituacaoBoleto.Contains("Liquidado")) {
                DataBaixa = sicoob.Resultado.ListaHistorico.Last().DataHistorico;
                IsBaixado = true;
            }

            // Must run after the settlement check, because a settled slip never gets these flags.
            // Otherwise a flag turns true once DataVencimento plus the configured days lies in the
            // past; with 10 days, that is more than ten days after the due date.
            if (sicoob.Resultado.NumeroDiasNegativacao > 0)
                IsNegativado = (!IsBaixado && (DataVencimento.Value.AddDays(sicoob.Resultado.NumeroDiasNegativacao) < DateTime.Now));

            if (sicoob.Resultado.NumeroDiasProtesto > 0)
                IsProtestado = (!IsBaixado && (DataVencimento.Value.AddDays(sicoob.Resultado.NumeroDiasProtesto) < DateTime.Now));
        }

        #region Propriedades

        public DateTime? DataVencimento { get; set; }

        public DateTime? DataBaixa { get; set; }

        public DateTime? DataProcessamento { get; set; }

        public DateTime? DataAntecipacao { get; set; }

        public decimal VlrJuros { get; set; }

        public decimal VlrMulta { get; set; }

        /// <summary>
        /// Writable only from inside this assembly.
        /// </summary>
        public decimal VlrTarifa { get; internal set; }

        public decimal Valor { get; set; }

        public decimal ValorAntecipacao { get; set; }

        public int DiasProtesto { get; set; }

        public int DiasNegativacao { get; set; }

        public string? IdentificadorTransacaoPix { get; set; }

        /// <summary>
        /// Initialized to empty so that constructors which skip payer fields still leave non-null
        /// strings.
        /// </summary>
        public string PagadorDocumento { get; set; } = string.Empty;

        public string PagadorLogradouro { get; set; } = string.Empty;

        public string PagadorNumero { get; set; } = string.Empty;

        public string PagadorBairro { get; set; } = string.Empty;

        public string PagadorCidade { get; set; } = string.Empty;

        public string PagadorUf { get; set; } = string.Empty;

        public string PagadorCep { get; set; } = string.Empty;

        public string? Sacador { get; set; }

        public string? CodBarras { get; set; }

        public string? LinhaDigitavel { get; set; }

        public string? NossoNumero { get; set; }

        public string? NumeroCliente { get; set; }

        public string? Situacao { get; set; }

        public bool IsNegativado { get; set; }

        public bool IsProtestado { get; set; }

        public bool IsAntecipado { get; set; }

        public bool IsBaixado { get; set; }

        /// <summary>
        /// No constructor fills it, so it stays null unless set afterwards.
        /// </summary>
        public byte[]? Boleto { get; set; }
        #endregion
    }
}
