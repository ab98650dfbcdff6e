/*
 * Checks a transport document (conhecimento) before it is used. The throwing Validar collects
 * every failed rule and throws them together as one ArgumentException. Any exception inside it is
 * logged through Funcoes.GravarLog and then rethrown. The ref overload turns that exception into
 * false plus the message.
 */
using System;
using System.Linq;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
    public static class ConhecimentoTransporteBll
    {
        /// <summary>
        /// Returns true and leaves resposta unchanged when every rule passes. Otherwise it puts the
        /// combined messages into resposta and returns false.
        /// </summary>
        public static bool Validar(this ConhecimentoTransporte conhecimento, ref string resposta)
        {
            try
            {
                Validar(conhecimento);
                return true;
            }
            catch (Exception erro)
            {
                resposta = erro.Message;
                return false;
            }
        }

        public static void Validar(this ConhecimentoTransporte conhecimento)
        {
            try
            {
                var erros = new System.Text.StringBuilder();

                if (conhecimento.Emitente == null || conhecimento.Emitente.Id == 0)
                    erros.AppendLine("Emitente não informado");

                if (conhecimento.Serie.IsNull())
                    erros.AppendLine("Número de série não informado");
                if (conhecimento.Numero.IsNull())
                    erros.AppendLine("Número do documento não informado");

                // Only the calendar dates are compared. A service at 08:00 on the same day as a
                // document dated 18:00 passes.
                if (conhecimento.DataServico.Date < conhecimento.DataDocumento.Date)
                    erros.AppendLine("A data do serviço deve ser igual ou superior a data do documento");

                // The check is equality with zero.
                if (conhecimento.ValorServico == 0)
                    erros.AppendLine("O valor do serviço deve ser maior que zero");

                if (conhecimento.ValorDocumento == 0)
                    erros.AppendLine("O valor do documento deve ser maior que zero");

                // Skipped when DfesProxy is null. The freight values must add up exactly to
                // ValorServico: DFes of 100 and 50 pass against 150 but fail against 160. An empty
                // list sums to 0.
                if (conhecimento.DfesProxy != null)
                    if (conhecimento.DfesProxy.Sum(c => c.Valor) != conhecimento.ValorServico)
                        erros.AppendLine("O valor do frete dos DFes ligado ao conhecimento deve ser igual ao valor do serviço do conhecimento");

                // Each message ends with a line break, so the thrown message lists one problem per
                // line.
                if (erros.Length > 0)
                    throw new ArgumentException(erros.ToString());
            }
            catch (Exception erro)
            {
                Funcoes.GravarLog(erro);
                // A bare throw rethrows the same exception with its stack trace intact, after it
                // has been logged.
                throw;
            }
        }
    }
}
