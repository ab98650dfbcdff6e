using Lorlaren.Core.Model;
using System;
using System.Text;

namespace Lorlaren.Business
{
    public static class AdquirenteBll
    {
        /// <summary>
        /// Returns false with the exception message in resposta; on success resposta keeps its
        /// prior value.
        /// </summary>
        public static bool Validar(this Adquirente adquirente, ref string resposta)
        {
            try
            {
                adquirente.Validar();
                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Throws one ArgumentException listing every failed rule, one per line.
        /// </summary>
        public static void Validar(this Adquirente adquirente)
        {
            var sb = new StringBuilder();
            if (Lorlaren.Tools.Funcoes.IsNull(adquirente.Nome)) sb.AppendLine("O nome não pode ficar em branco");
            if (adquirente.IdEmpresa == 0) sb.AppendLine("A empresa não foi preenchida");
            var resposta = sb.ToString().Trim();
            if (!Lorlaren.Tools.Funcoes.IsNull(resposta))
                throw new ArgumentException(resposta);
        }
    }
}
