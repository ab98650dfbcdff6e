/*
 * Validates a chart-of-accounts entry. Numero must be digits separated by single dots, Nome must
 * be filled, and movement accounts need a Grupo; all failures are joined into one
 * ArgumentException.
 */
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Linq;
using System.Text;

namespace Lorlaren.Business
{
    public static class PlanoContaBll
    {
        /// <summary>
        /// Returns false and puts the exception message in resposta instead of letting Validar
        /// throw.
        /// </summary>
        public static bool Validar(this PlanoConta plano, ref string resposta)
        {
            try
            {
                Validar(plano);
                return true;
            }
            catch (Exception e)
            {
                resposta = e.Message;
                return false;
            }
        }

        public static void Validar(this PlanoConta plano)
        {
            StringBuilder retorno = new StringBuilder();

            if (Funcoes.IsNull(plano.Numero))
            {
                retorno.AppendLine("O número não pode ficar em branco");
            }
            else
            {
                // The check runs once per character, so each bad character adds the same line
                // again; for example, "01-0A" adds it twice.
                foreach (char item in plano.Numero)
                {
                    if (!char.IsDigit(item) && !item.Equals('.'))
                    {
                        retorno.AppendLine("O número só aceita números e ponto, ex: 01.001.001");
                    }
                }
                // Rejects empty segments and a leading or trailing dot: "01.001" passes, while
                // "01..001", ".01" and "01." fail.
                if (plano.Numero.Contains("..") || !char.IsDigit(plano.Numero.Last()) || !char.IsDigit(plano.Numero.First()))
                {
                    retorno.AppendLine("O formato do número está incorreto, número e ponto intercalados, ex: 01 ou 01.001 ou 01.001.001, etc...");
                }
            }

            if (Funcoes.IsNull(plano.Nome))
            {
                retorno.AppendLine("O nome/descrição não pode ficar em branco");
            }

            // Grupo is required only for movement accounts; other accounts may have none.
            if (plano.IsMovimentacao)
            {
                if (plano.Grupo == null || plano.Grupo.Id == 0)
                {
                    retorno.AppendLine("O grupo é obrigatório para plano de conta de movimentação");
                }
            }

            var resposta = retorno.ToString().Trim();
            if (!Funcoes.IsNull(resposta))
            {
                throw new ArgumentException(resposta);
            }
        }
    }
}
