/*
 * Validates a city, requiring only a name. The bool Validar catches the ArgumentException from the
 * throwing one and returns its message through resposta with false.
 */
using Lorlaren.Core.Model;
using System;
using System.Text;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
    public static class CidadeBll
    {
        public static bool Validar(this Cidade cidade, ref string resposta)
        {
            try
            {
                cidade.Validar();
                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        public static void Validar(this Cidade cidade)
        {
            var sb = new StringBuilder();
            if (Funcoes.IsNull(cidade.Nome)) sb.AppendLine("O nome não pode ficar em branco");
            // Trim removes the trailing line break, so an empty string means no rule failed.
            var resposta = sb.ToString().Trim();
            if (!Funcoes.IsNull(resposta))
                throw new ArgumentException(resposta);
        }
    }
}
