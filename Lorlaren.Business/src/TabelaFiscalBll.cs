/*
 * Validates a tax table: it needs a name and at least one item. Failures are gathered into one
 * ArgumentException, and the ref overload catches it and returns false with the message.
 */
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Linq;
using System.Text;

namespace Lorlaren.Business
{
    public static class TabelaFiscalBll
    {
        public static bool Validar(this TabelaFiscal tabela, ref string resposta)
        {
            try
            {
                Validar(tabela);
                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        public static void Validar(this TabelaFiscal tabela)
        {
            var sb = new StringBuilder();
            if (Funcoes.IsNull(tabela.Nome)) sb.AppendLine("O nome/descrição não pode ficar em branco");
            // Itens is read directly, so the list must not be null. An empty list fails this rule.
            if (!tabela.Itens.Any()) sb.AppendLine("A tabela deve conter ao menos um item");
            // Both messages can appear together on separate lines; the final line break is
            // trimmed.
            var retorno = sb.ToString().Trim();
            if (!Funcoes.IsNull(retorno)) throw new ArgumentException(retorno);
        }
    }
}
