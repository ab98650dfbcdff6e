/*
 * Validates a SPED analytic account, which must have a name and at least one CFOP. Failures are
 * joined into one ArgumentException, and the ref overload converts it into false with the message.
 */
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Linq;
using System.Text;

namespace Lorlaren.Business
{
    public static class TabelaSpedContaAnaliticaBll
    {
        public static bool Validar(this TabelaSpedContaAnalitica conta, ref string resposta)
        {
            try
            {
                Validar(conta);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception is caught, so a null account or a failing CfopsProxy read also
                // ends here with its message.
                resposta = ex.Message;
                return false;
            }
        }

        public static void Validar(this TabelaSpedContaAnalitica conta)
        {
            var sb = new StringBuilder();
            if (Funcoes.IsNull(conta.Nome)) sb.AppendLine("O nome não foi preenchido");
            // CfopsProxy is enumerated directly, so it must not be null; an empty sequence fails
            // this rule.
            if (!conta.CfopsProxy.Any()) sb.AppendLine("Nenhum CFOP foi inserido");
            var retorno = sb.ToString().Trim();
            if (!Funcoes.IsNull(retorno)) throw new ArgumentException(retorno);
        }
    }
}
