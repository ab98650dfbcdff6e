/*
 * Validates a similarity record, which requires only a name. The throwing Validar raises an
 * ArgumentException carrying the message, and the ref overload turns that into false plus the
 * text.
 */
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Text;

namespace Lorlaren.Business
{
    public static class SimilaridadeBll
    {
        public static bool Validar(this Similaridade similaridade, ref string resposta)
        {
            try
            {
                Validar(similaridade);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception is caught here, including one raised by a null record, and its
                // message becomes the reply.
                resposta = ex.Message;
                return false;
            }
        }

        public static void Validar(this Similaridade similaridade)
        {
            var sb = new StringBuilder();
            if (Funcoes.IsNull(similaridade.Nome)) sb.AppendLine("O nome/descrição não pode ficar em branco");
            var retorno = sb.ToString().Trim();
            if (!Funcoes.IsNull(retorno)) throw new ArgumentException(retorno);
        }
    }
}
