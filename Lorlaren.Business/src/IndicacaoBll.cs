/*
 * Validates an Indicacao. Validar throws an ArgumentException when the name is blank and logs any
 * exception before rethrowing it. The ref overload logs as well, then returns false with the
 * message in resposta.
 */
using System;
using System.Text;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
    public static class IndicacaoBll
    {
        public static Boolean Validar(this Indicacao indicacao, ref string resposta)
        {
            try
            {
                indicacao.Validar();
                return true;
            }
            catch (Exception e)
            {
                e.GravarLog();
                resposta = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Errors are gathered in a StringBuilder, so more rules can append lines and still be
        /// reported as one exception.
        /// </summary>
        public static void Validar(this Indicacao indicacao)
        {
            try
            {
                StringBuilder sb = new StringBuilder();

                if (Funcoes.IsNull(indicacao.Nome))
                {
                    sb.AppendLine("O nome/descrição não pode ficar em branco");
                }

                var resultado = sb.ToString().Trim();
                if (!Funcoes.IsNull(resultado))
                {
                    throw new ArgumentException(resultado);
                }

            }
            catch (Exception ex)
            {
                ex.GravarLog();
                // The bare throw keeps the original stack trace after logging.
                throw;
            }

        }
    }
}
