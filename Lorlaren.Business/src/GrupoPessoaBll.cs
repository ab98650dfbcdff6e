/*
 * Validates a GrupoPessoa. Validar throws an ArgumentException when the name or description is
 * blank. The ref overload catches that, returns false and copies the message into resposta,
 * without logging it.
 */
using System;
using System.Text;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
    public static class GrupoPessoaBll
    {
        public static Boolean Validar(this GrupoPessoa grupo, ref string resposta)
        {
            try
            {
                grupo.Validar();
                return true;
            }
            catch (Exception e)
            {
                resposta = e.Message;
                return false;
            }
        }

        public static void Validar(this GrupoPessoa grupo)
        {
            StringBuilder sb = new StringBuilder();

            if (Funcoes.IsNull(grupo.Nome))
            {
                sb.AppendLine("O nome/descrição não pode ficar em branco");
            }

            // The Trim removes the newline from AppendLine. An empty result means the group is
            // valid.
            var resultado = sb.ToString().Trim();
            if (!Funcoes.IsNull(resultado))
            {
                throw new ArgumentException(resultado);
            }
        }
    }
}
