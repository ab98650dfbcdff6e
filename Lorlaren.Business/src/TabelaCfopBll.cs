/*
 * Validates a CFOP table entry for a nonzero number, a name and a description. All failures are
 * collected into one ArgumentException, and the ref overload turns that into a false result with
 * its text.
 */
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Text;

namespace Lorlaren.Business
{
    public static class TabelaCfopBll
    {
        public static bool Validar(this TabelaCfop cfop, ref string resposta)
        {
            try
            {
                Validar(cfop);
                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        public static void Validar(this TabelaCfop cfop)
        {
            var sb = new StringBuilder();
            if (cfop.Numero == 0) sb.AppendLine("O número não pode ser igual a zero");
            if (Funcoes.IsNull(cfop.Nome)) sb.AppendLine("O nome não foi preenchido");
            if (Funcoes.IsNull(cfop.Descricao)) sb.AppendLine("A descrição não foi preenchida");
            // Each failed rule adds its own line, and Trim drops the last line break. A valid
            // entry therefore leaves the text empty and nothing is thrown.
            var retorno = sb.ToString().Trim();
            if (!Funcoes.IsNull(retorno)) throw new ArgumentException(retorno);
        }
    }
}
