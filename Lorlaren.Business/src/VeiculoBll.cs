using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Text;

namespace Lorlaren.Business
{
    /// <summary>
    /// Contains para validação da regras de negócio de Veiculo
    /// </summary>
    public static class VeiculoBll
    {
        /// <summary>
        /// Validar as regras de negócio de Veiculo
        /// </summary>
        /// <param name="veiculo">Veiculo a ser validado</param>
        /// <param name="resposta">Mensagem de aviso do motivo da invalidação</param>
        /// <returns>Retorna se uma instância de Veiculo é válido</returns>
        public static bool Validar(this Veiculo veiculo, ref String resposta)
        {
            try
            {
                veiculo.Validar();

                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Validar as regras de negócio de Veiculo
        /// </summary>
        /// <param name="veiculo">Veiculo a ser validado</param>
        public static void Validar(this Veiculo veiculo)
        {
            StringBuilder sb = new StringBuilder();

            // Only the plate is required. Every other field is accepted as is.
            if (veiculo.Placa.IsNull())
                sb.AppendLine("A placa não pode ficar em branco");

            // An empty string after Trim means no rule failed.
            string msg = sb.ToString().Trim();

            if (!msg.IsNull())
                throw new ArgumentException(msg);
        }
    }
}
