using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Text;

namespace Lorlaren.Business
{
    /// <summary>
    /// Contains para validação da regras de negócio de Telefone
    /// </summary>
    public static class TelefoneBll
    {
        /// <summary>
        /// Validar as regras de negócio de Telefone
        /// </summary>
        /// <param name="telefone">Telefone a ser validado</param>
        /// <param name="resposta">Mensagem de aviso do motivo da invalidação</param>
        /// <returns>Retorna se uma instância de Telefone é válido</returns>
        public static bool Validar(this Telefone telefone, ref String resposta)
        {
            try
            {
                telefone.Validar();

                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Validar as regras de negócio de Telefone
        /// </summary>
        /// <param name="telefone">Telefone a ser validado</param>
        public static void Validar(this Telefone telefone)
        {
            // Every rule is checked and its message appended, so a single exception reports all
            // failures, one per line.
            StringBuilder sb = new StringBuilder();

            if (telefone.Nome.IsNull())
                sb.AppendLine("O nome/descrição do telefone não pode ficar em branco");

            if (telefone.Numero.IsNull())
                sb.AppendLine("O número não pode ficar em branco");

            // Trim removes the trailing newline. An empty result means every rule passed.
            string msg = sb.ToString().Trim();

            if (!msg.IsNull())
                throw new ArgumentException(msg);
        }
    }
}
