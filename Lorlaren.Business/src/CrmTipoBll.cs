/*
 * Validates a service-record type (CrmTipo): the only rule is a non-blank name. The ref overload
 * turns the thrown ArgumentException into false plus its message.
 */
using System;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
    public static class CrmTipoBll
    {
        public static bool Validar(this CrmTipo tipo, ref string resposta)
        {
            try
            {
                Validar(tipo);
                return true;
            }
            catch (Exception erro)
            {
                resposta = erro.Message;
                return false;
            }
        }

        public static void Validar(this CrmTipo tipo)
        {
            var erros = new System.Text.StringBuilder();

            if (tipo.Nome.IsNull())
                erros.AppendLine("O nome não pode ficar em branco");

            // Trim removes the trailing line break before the blank check and the throw.
            string textoErros = erros.ToString().Trim();
            if (!textoErros.IsNull())
                throw new ArgumentException(textoErros);
        }
    }
}
