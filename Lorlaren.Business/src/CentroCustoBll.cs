/*
 * Validates a cost centre. The only rule is a non-empty name, and the bool overload hands back the
 * ArgumentException message through resposta.
 */
using Lorlaren.Core.Model;
using System;
using System.Text;

namespace Lorlaren.Business
{
    public static class CentroCustoBll
    {
        public static bool Validar(this CentroCusto centro, ref string resposta)
        {
            try
            {
                centro.Validar();
                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        public static void Validar(this CentroCusto centro)
        {
            var sb = new StringBuilder();
            if (Lorlaren.Tools.Funcoes.IsNull(centro.Nome)) sb.AppendLine("O nome/descrição não pode ficar em branco");
            var resposta = sb.ToString().Trim();
            // An empty trimmed message means the centre is valid.
            if (!Lorlaren.Tools.Funcoes.IsNull(resposta))
                throw new ArgumentException(resposta);
        }
    }
}
