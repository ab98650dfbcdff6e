using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Text;

namespace Lorlaren.Business
{
    /// <summary>
    /// Contains para validação da regras de negócio de Unidade de Medida
    /// </summary>
    public static class UnidadeMedidaBll
    {
        /// <summary>
        /// Validar as regras de negócio de Unidade de Medida
        /// </summary>
        /// <param name="unidade">Unidade de Medida a ser validada</param>
        /// <param name="resposta">Mensagem de aviso do motivo da invalidação</param>
        /// <returns>Retorna se uma instância de Unidade de Medida é válida</returns>
        public static bool Validar(this UnidadeMedida unidade, ref String resposta)
        {
            try
            {
                unidade.Validar();

                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Validar as regras de negócio de Unidade de Medida
        /// </summary>
        /// <param name="unidade">Unidade de Medida a ser validada</param>
        public static void Validar(this UnidadeMedida unidade)
        {
            // Sigla and Nome are both checked before anything is thrown, so a unit missing both
            // gets a two-line message.
            StringBuilder sb = new StringBuilder();

            if (unidade.Sigla.IsNull())
                sb.AppendLine("A sigla não pode ficar em branco");

            if (unidade.Nome.IsNull())
                sb.AppendLine("O nome/descrição não pode ficar em branco");

            // Trim drops the trailing newline. An empty string means the unit is valid and the
            // method returns normally.
            string msg = sb.ToString().Trim();

            if (!msg.IsNull())
                throw new ArgumentException(msg);
        }
    }
}
