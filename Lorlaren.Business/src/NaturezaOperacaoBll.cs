/*
 * Validates a NaturezaOperacao. Validar throws an ArgumentException when the name or description
 * is blank. The ref overload catches that, returns false and copies the message into resposta,
 * without logging it.
 */
using System;
using System.Text;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
    public static class NaturezaOperacaoBll
    {
        public static Boolean Validar(this NaturezaOperacao natureza, ref string resposta)
        {
            try
            {
                natureza.Validar();
                return true;
            }
            catch (Exception e)
            {
                resposta = e.Message;
                return false;
            }
        }

        public static void Validar(this NaturezaOperacao natureza)
        {
            StringBuilder sb = new StringBuilder();

            if (Funcoes.IsNull(natureza.Nome))
            {
                sb.AppendLine("O nome/descrição não pode ficar em branco");
            }

            // The Trim removes the trailing newline. An empty string means no rule failed and
            // nothing is thrown.
            var resultado = sb.ToString().Trim();
            if (!Funcoes.IsNull(resultado))
            {
                throw new ArgumentException(resultado);
            }
        }
    }
}
