/*
 * Builds a boleto file name from the payer, the due date as ddMMyyyy and the invoice id. Any
 * characters that the platform does not allow in file names are removed.
 */
using System;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System.IO;

namespace Lorlaren.Business
{
    public static class FaturaBoletoBll
    {
       
        /// <summary>
        /// For example, a Sacado of "A/B" on invoice 7 gives "AB_vcto" followed by eight date
        /// digits and "_id7".
        /// </summary>
        public static String NomeBoleto(FaturaBoleto boleto)
        {
            return RemoverCaracteresInvalidos($"{boleto.Sacado}_vcto{boleto.Vencimento:ddMMyyyy}_id{boleto.Fatura.Id}");
        }

        /// <summary>
        /// Invalid characters are deleted rather than replaced, and the name is scanned once for
        /// each invalid character.
        /// </summary>
        private static String RemoverCaracteresInvalidos(String nomeArquivo)
        {
            foreach (var c in Path.GetInvalidFileNameChars())
            {
                nomeArquivo = nomeArquivo.Replace(c.ToString(), String.Empty);
            }

            return nomeArquivo;
        }
    }
}
