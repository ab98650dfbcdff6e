using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Text;

namespace Lorlaren.Business
{
    /// <summary>
    /// Contains para validação da regras de negócio de Usuário
    /// </summary>
    public static class UsuarioBll
    {
        /// <summary>
        /// Validar as regras de negócio de Usuário
        /// </summary>
        /// <param name="usuario">Usuário a ser validada</param>
        /// <param name="resposta">Mensagem de aviso do motivo da invalidação</param>
        /// <returns>Retorna se uma instância de Usuário é válida</returns>
        public static bool Validar(this Usuario usuario, ref String resposta)
        {
            try
            {
                usuario.Validar();

                return true;
            }
            catch (Exception ex)
            {
                // The exception is also logged inside Validar, so a failure reported through this
                // overload is logged twice.
                Funcoes.GravarLog(ex);
                resposta = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Validar as regras de negócio de Usuário
        /// </summary>
        /// <param name="usuario">Usuário a ser validada</param>
        public static void Validar(this Usuario usuario)
        {
            try
            {
                StringBuilder sb = new StringBuilder();

                // Only the name/login is required for a user.
                if (usuario.Nome.IsNull())
                    sb.AppendLine("O nome/login não pode ficar em branco");

                string msg = sb.ToString().Trim();

                if (!msg.IsNull())
                    throw new ArgumentException(msg);
            }
            catch (Exception ex)
            {
                // The exception is logged, then rethrown with throw; so the original stack trace
                // is kept.
                Funcoes.GravarLog(ex);
                throw;
            }
        }
    }
}
