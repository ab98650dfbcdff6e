/*
 * Validates an expense (Despesa) before it is used. Every failed rule is collected into one
 * ArgumentException with one message per line. The ref overload turns that exception into false
 * plus its message.
 */
using System;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
    public static class DespesaBll
    {
        public static bool Validar(this Despesa despesa, ref string resposta)
        {
            try
            {
                Validar(despesa);
                return true;
            }
            catch (Exception erro)
            {
                resposta = erro.Message;
                return false;
            }
        }

        public static void Validar(this Despesa despesa)
        {
            var erros = new System.Text.StringBuilder();

            if (despesa.Grupo == null || despesa.Grupo.Id == 0)
                erros.AppendLine("O grupo não foi selecionado");

            // Zero and negative document numbers are both rejected, and the value check below
            // works the same way.
            if (despesa.Numero <= 0)
                erros.AppendLine("O número do documento deve ser maior que zero");

            if (despesa.Valor <= 0)
                erros.AppendLine("O valor deve ser maior que zero");

            if (despesa.Pessoa == null || despesa.Pessoa.Id == 0)
                erros.AppendLine("A pessoa não foi preenchida");

            // IdEmpresa is only checked for being nonzero; it is not looked up anywhere.
            if (despesa.IdEmpresa == 0)
                erros.AppendLine("O ID interno da empresa não foi preenchido.");

            // Only the dates are compared: a due date on the same day as the document passes
            // whatever the times are. The leading space in this message is removed by Trim only
            // when it is the first message in the text.
            if (despesa.DataDocumento.Date > despesa.DataVencimento.Date)
                erros.AppendLine(" A data de vencimento deve ser igual ou maior que a data do documento");

            string textoErros = erros.ToString().Trim();
            if (!textoErros.IsNull())
                throw new ArgumentException(textoErros);
        }
    }
}
