/*
 * Bank boleto contract used through SicrediBoletoApi: register an invoice's boleto, get its PDF,
 * list settlements in a date range, query by nosso número, and change a boleto.
 */
using BancosIntegracao.API.Bancoob;
using Lorlaren.Boleto.BancosApi.Bancos;
using Lorlaren.Boleto.BancosApi.Request;
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lorlaren.Boleto.BancosApi
{
    public interface IBancoBoletoApi
    {
        Task<BoletoResponseApiDto> GerarBoletoAsync(Fatura fatura);
        Task<byte[]> GerarPdfAsync(string linhadigitavel);
        Task<List<ItemLiquidacaoApiDto>> ConsultarLiquidados(DateTime datai, DateTime dataf);
        Task<ConsultaBoletoAuxiliar> ConsultarNossoNumero(string nossoNumero);
        Task<bool> AlterarBoletoAsync(BoletoAlteracaoRequestDTO alteracao);
    }
}
