/*
 * Validates a purchase-order invoice, gathering each failed rule into one ArgumentException; the
 * ref overload reports the message and returns false instead of throwing. CompraPedidoBll.Salvar
 * calls Validar on each invoice after linking it to its order and before saving it.
 */
using Lorlaren.Core;
using System;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Excel;
using Lorlaren.Tools;
using System.Text;
namespace Lorlaren.Business
{
    public static class CompraPedidoFaturaBll
    {
        public static bool Validar(this CompraPedidoFatura fatura, ref string resposta)
        {
            try
            {
                Validar(fatura);
                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        public static void Validar(this CompraPedidoFatura fatura)
        {
            var mensagem = new StringBuilder();

            if (Funcoes.IsNull(fatura.Documento))
            {
                mensagem.AppendLine("O documento da fatura não pode ficar em branco");
            }
            // A value of 0 is rejected here, as is any negative value.
            if (fatura.Valor <= 0)
            {
                mensagem.AppendLine("O valor da fatura deve ser maior ou igual a zero");
            }

            var strMensagem = mensagem.ToString().Trim();
            if (!Funcoes.IsNull(strMensagem))
            {
                throw new ArgumentException(strMensagem);
            }
        }
    }
}
