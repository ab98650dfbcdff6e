/*
 * Validates a person contact. The only rule is that Observacao must be filled; a failure is thrown
 * as an ArgumentException.
 */
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Text;

namespace Lorlaren.Business
{
    public static class PessoaContatoBll
    {
        /// <summary>
        /// Returns false and puts the exception message in resposta instead of letting Validar
        /// throw.
        /// </summary>
        public static bool Validar(this PessoaContato contato, ref string resposta)
        {
            try
            {
                Validar(contato);
                return true;
            }
            catch (Exception e)
            {
                resposta = e.Message;
                return false;
            }
        }

        public static void Validar(this PessoaContato contato)
        {
            StringBuilder retorno = new StringBuilder();

            if (Funcoes.IsNull(contato.Observacao))
            {
                retorno.AppendLine("Favor preencher a observação");
            }

            var resposta = retorno.ToString().Trim();
            if (Funcoes.IsNotNull(resposta))
            {
                throw new ArgumentException(resposta);
            }
        }
    }
}
