/*
 * Validates a deposit record: only the name is required. The throwing Validar builds a message and
 * throws an ArgumentException; the ref overload turns that into false plus the text.
 */
using System;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
    public static class DepositoBll
    {
        /// <summary>
        /// Leaves resposta unchanged on success and fills it with the exception message on failure.
        /// </summary>
        public static bool Validar(this Deposito deposito, ref string resposta)
        {
            try
            {
                Validar(deposito);
                return true;
            }
            catch (Exception erro)
            {
                resposta = erro.Message;
                return false;
            }
        }

        public static void Validar(this Deposito deposito)
        {
            var erros = new System.Text.StringBuilder();

            if (deposito.Nome.IsNull())
                erros.AppendLine("O nome não pode ficar em branco");

            string textoErros = erros.ToString().Trim();
            if (!textoErros.IsNull())
                throw new ArgumentException(textoErros);
        }
    }
}
