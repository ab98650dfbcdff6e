/*
 * Validates a product subgroup, whose only rule is a filled name. The ref overload wraps the
 * throwing one and reports the failure as false with its message.
 */
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Text;

namespace Lorlaren.Business
{
    public static class SubGrupoProdutoBll
    {
        public static bool Validar(this SubGrupoProduto sub, ref string resposta)
        {
            try
            {
                Validar(sub);
                return true;
            }
            catch (Exception ex)
            {
                // Catches every exception type, so a null subgroup also ends here with its message
                // instead of propagating.
                resposta = ex.Message;
                return false;
            }
        }

        public static void Validar(this SubGrupoProduto sub)
        {
            var sb = new StringBuilder();
            if (Funcoes.IsNull(sub.Nome)) sb.AppendLine("O nome não pode ficar em branco");
            var retorno = sb.ToString().Trim();
            if (!Funcoes.IsNull(retorno)) throw new ArgumentException(retorno);
        }
    }
}
