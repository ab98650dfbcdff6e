/*
 * Validates a Marca. Validar throws an ArgumentException when the name is blank. Both methods log
 * the exception through Funcoes.GravarLog, and the ref overload then returns false with the
 * message in resposta instead of throwing.
 */
using System;
using System.Text;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
    public static class MarcaBll
    {
        public static Boolean Validar(this Marca marca, ref string resposta)
        {
            try
            {
                marca.Validar();
                return true;
            }
            catch (Exception e)
            {
                Funcoes.GravarLog(e);
                resposta = e.Message;
                return false;
            }
        }

        public static void Validar(this Marca marca)
        {
            try
            {
                StringBuilder sb = new StringBuilder();

                if (Funcoes.IsNull(marca.Nome))
                {
                    sb.AppendLine("O nome/descrição não pode ficar em branco");
                }

                // The Trim removes the newline added by AppendLine. An empty result means the
                // brand is valid.
                var resultado = sb.ToString().Trim();
                if (!Funcoes.IsNull(resultado))
                {
                    throw new ArgumentException(resultado);
                }

            }
            catch (Exception ex)
            {
                Funcoes.GravarLog(ex);
                // The bare throw rethrows the exception with its original stack trace.
                throw;
            }

        }
    }
}
