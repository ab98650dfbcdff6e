using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Text;

namespace Lorlaren.Business
{
    /// <summary>
    /// Validation rules for a construction site phone. The Obra link is not checked here because
    /// ObraBll.Salvar sets it.
    /// </summary>
    public static class ObraTelefoneBll
    {
        /// <summary>
        /// Valida se os dados do telefone estão em conformidade com o exigido pelo sistema.
        /// </summary>
        /// <param name="telefone">Obra Telefone para ser validado.</param>
        /// <param name="resposta">Atributo onde será guardado o procedimento a ser efetuado em caso de erro.</param>
        public static bool Validar(this ObraTelefone telefone, ref string resposta)
        {
            // Returns false and puts all messages into resposta instead of throwing.
            try
            {
                telefone.Validar();
                return true;
            }
            catch (Exception e)
            {
                resposta = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Valida se os dados do telefone estão em conformidade com o exigido pelo sistema.
        /// </summary>
        /// <param name="telefone">Obra Telefone para ser validado.</param>
        public static void Validar(this ObraTelefone telefone)
        {
            StringBuilder erros = new();

            if (telefone.Nome.IsNull())
                erros.AppendLine("O nome/descrição do telefone não pode ficar em branco");

            if (telefone.Numero.IsNull())
                erros.AppendLine("O número não pode ficar em branco");

            // The trimmed text is empty only when both name and number are filled.
            string e = erros.ToString().Trim();
            if (e.IsNotNull())
                throw new ArgumentException(e);
        }
    }
}
