using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Text;

namespace Lorlaren.Business
{
    /// <summary>
    /// Contains para validação da regras de negócio do item de análise de Venda
    /// </summary>
    public static class VendaAnaliseItemBll
    {
        /// <summary>
        /// Validar as regras de negócio da item de análise de Venda
        /// </summary>
        /// <param name="item">item de análise a ser validado</param>
        /// <param name="resposta">Mensagem de aviso do motivo da invalidação</param>
        /// <returns>Retorna se uma instância do item de análise de Venda é válida</returns>
        public static bool Validar(this VendaAnaliseItem item, ref String resposta)
        {
            try
            {
                item.Validar();

                return true;
            }
            catch (Exception ex)
            {
                Funcoes.GravarLog(ex);
                resposta = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Validar as regras de negócio da item de análise de Venda
        /// </summary>
        /// <param name="item">item de análise a ser validado</param>
        public static void Validar(this VendaAnaliseItem item)
        {
            StringBuilder sb = new StringBuilder();

            // Base cost must be strictly greater than zero. IPI, ICMS ST and freight may be zero,
            // and only negative values are rejected for them.
            if (item.CustoBase <= 0m)
                sb.AppendLine("O valor do custo base deve ser maior que zero");

            if (item.Ipi < 0m)
                sb.AppendLine("O valor do ipi deve ser maior ou igual a zero");

            if (item.IcmsSt < 0m)
                sb.AppendLine("O valor do icms st deve ser maior ou igual a zero");

            if (item.Frete < 0m)
                sb.AppendLine("O valor do frete deve ser maior ou igual a zero");

            // All four checks run first, so the message lists every failing value.
            string msg = sb.ToString().Trim();

            if (!msg.IsNull())
                throw new ArgumentException(msg);
        }
    }
}
