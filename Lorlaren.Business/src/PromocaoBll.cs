/*
 * Validates a promotion. The name must be filled and there must be at least one item; failures are
 * joined into one ArgumentException.
 */
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Linq;
using System.Text;

namespace Lorlaren.Business
{
    public static class PromocaoBll
    {
        /// <summary>
        /// Returns false and puts the exception message in resposta instead of letting Validar
        /// throw.
        /// </summary>
        public static bool Validar(this Promocao promocao, ref string resposta)
        {
            try
            {
                Validar(promocao);
                return true;
            }
            catch (Exception e)
            {
                resposta = e.Message;
                return false;
            }
        }

        public static void Validar(this Promocao promocao)
        {
            StringBuilder retorno = new StringBuilder();

            if (Funcoes.IsNull(promocao.Nome))
            {
                retorno.AppendLine("O nome não pode ficar em branco");
            }

            // Itens is read without a null check, so it must be an initialized list; an empty list
            // adds the message.
            if (!promocao.Itens.Any())
            {
                retorno.AppendLine("A promoção deve ter ao menos um item");
            }

            var resposta = retorno.ToString().Trim();
            if (!Funcoes.IsNull(resposta))
            {
                throw new ArgumentException(resposta);
            }
        }
    }
}
