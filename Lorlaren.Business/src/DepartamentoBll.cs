/*
 * Validates a department: the name or description must not be blank. Failures are thrown as an
 * ArgumentException, or returned as false plus the message by the ref overload.
 */
using System;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
    public static class DepartamentoBll
    {
        /// <summary>
        /// Leaves resposta unchanged on success and fills it with the exception message on failure.
        /// </summary>
        public static bool Validar(this Departamento departamento, ref string resposta)
        {
            try
            {
                Validar(departamento);
                return true;
            }
            catch (Exception erro)
            {
                resposta = erro.Message;
                return false;
            }
        }

        public static void Validar(this Departamento departamento)
        {
            var erros = new System.Text.StringBuilder();

            if (departamento.Nome.IsNull())
                erros.AppendLine("O nome/descrição não pode ficar em branco");

            string textoErros = erros.ToString().Trim();
            if (!textoErros.IsNull())
                throw new ArgumentException(textoErros);
        }
    }
}
