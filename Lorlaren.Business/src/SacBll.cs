/*
 * Validates a Sac record's customer, product, lot, quantity and motive, either throwing one
 * ArgumentException with every problem or, in the bool form, returning false with the message in
 * resposta.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using System;
using System.Text;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
    public static class SacBll
    {
        /// <summary>
        /// Realiza uma validação
        /// </summary>
        /// <param name="resposta">resposta da validação</param>
        public static bool Validar(this Sac sac, ref string resposta)
        {
            try
            {
                Validar(sac);
                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Realiza uma validação
        /// </summary>
        public static void Validar(this Sac sac)
        {
            var sb = new StringBuilder();
            if (sac.Cliente == null || sac.Cliente.Id == 0)
                sb.AppendLine("O cliente não foi preenchido");
            if (sac.Produto == null || sac.Produto.Id == 0)
                sb.AppendLine("O produto não foi preenchido");
            else
            {
                // The lot rule is checked only when a product is present. The lot must be filled
                // exactly when the product's PossuiLote is set.
                if (sac.Produto.PossuiLote && sac.Lote.IsNull())
                    sb.AppendLine("O produto USA lote e o lote está vazio");
                else if(!sac.Produto.PossuiLote && sac.Lote.IsNotNull())
                    sb.AppendLine("O produto NÃO usa lote e o lote NÃO está vazio");
            }

            // Zero and negative quantities are both rejected.
            if (sac.Quantidade <= 0)
                sb.AppendLine("A quantidade deve ser maior que zero");

            if (sac.Motivo.IsNull())
                sb.AppendLine("O motivo não foi preenchido");

            // The messages are trimmed and thrown together only when at least one was added.
            var resposta = sb.ToString().Trim();
            if(resposta.IsNotNull())
                throw new ArgumentException(resposta);
        }
    }
}
