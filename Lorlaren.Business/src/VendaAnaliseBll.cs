using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Text;

namespace Lorlaren.Business
{
    /// <summary>
    /// Contains para validação da regras de negócio da análise de Venda
    /// </summary>
    public static class VendaAnaliseBll
    {
        /// <summary>
        /// Validar as regras de negócio da análise de Venda
        /// </summary>
        /// <param name="analise">análise de Venda a ser validada</param>
        /// <param name="resposta">Mensagem de aviso do motivo da invalidação</param>
        /// <returns>Retorna se uma instância da análise de Venda é válida</returns>
        public static bool Validar(this VendaAnalise analise, ref String resposta)
        {
            try
            {
                analise.Validar();

                return true;
            }
            catch (Exception ex)
            {
                // The exception is logged before it is turned into false plus its message.
                Funcoes.GravarLog(ex);
                resposta = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Validar as regras de negócio da análise de Venda
        /// </summary>
        /// <param name="analise">análise de Venda a ser validada</param>
        public static void Validar(this VendaAnalise analise)
        {
            StringBuilder sb = new StringBuilder();

            // The analysis must point to a stored sale. A missing Venda, or one with Id zero, is
            // rejected.
            if (analise.Venda == null || analise.Venda.Id == 0)
                sb.AppendLine("Venda não identificada na análise");

            string msg = sb.ToString().Trim();

            if (!msg.IsNull())
                throw new ArgumentException(msg);
        }
    }
}
