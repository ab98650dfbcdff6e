/*
 * Checks a company's required data, gathering each failed rule as one line and throwing them all
 * together, so a caller sees every problem at once instead of only the first.
 */
using System;
using System.Text;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
    public static class EmpresaBll
    {
        /// <summary>
        /// Collects every missing field of the company and throws them together as one
        /// ArgumentException.
        /// </summary>
        public static void Validar(this Empresa empresa)
        {
            StringBuilder sb = new StringBuilder();

            if (Funcoes.IsNull(empresa.RazaoSocial))
                sb.AppendLine("A razão social não pode ficar em branco");

            if (Funcoes.IsNull(empresa.NomeFantasia))
                sb.AppendLine("O nome fantasia não pode ficar em branco");

            // The CNPJ check uses the result of ValidarCpfCnpj with both flags set to false.
            if (!Funcoes.ValidarCpfCnpj(empresa.Cnpj, false, false))
                sb.AppendLine("O CNPJ informado não é válido");

            // A city whose Id is 0 counts as not chosen, just like a null one.
            if (empresa.EnderecoCidade == null || empresa.EnderecoCidade.Id == 0)
                sb.AppendLine("A cidade não foi preenchida");

            var resultado = sb.ToString().Trim();
            if (!Funcoes.IsNull(resultado))
                throw new ArgumentException(resultado);
        }
    }
}
