using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Text;

namespace Lorlaren.Business
{
    /// <summary>
    /// Validation rules for an authorised person. Name, CPF and phone are required, but the CPF
    /// digits are not verified here.
    /// </summary>
    public static class PessoaAutorizadoBll
    {
        /// <summary>
        /// Valida se os dados do autorizado estão em conformidade com o exigido pelo sistema.
        /// </summary>
        /// <param name="pessoa">Pessoa autorizado para ser validado.</param>
        /// <param name="resposta">Atributo onde será guardado o procedimento a ser efetuado em caso de erro.</param>
        public static bool Validar(this PessoaAutorizado pessoa, ref string resposta)
        {
            // Returns false with all messages in resposta instead of throwing.
            try
            {
                pessoa.Validar();
                return true;
            }
            catch (Exception e)
            {
                resposta = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Valida se os dados do autorizado estão em conformidade com o exigido pelo sistema.
        /// </summary>
        /// <param name="pessoa">Pessoa autorizado para ser validado.</param>
        public static void Validar(this PessoaAutorizado pessoa)
        {
            StringBuilder erros = new();

            if (pessoa.Nome.IsNull())
                erros.AppendLine("O nome não pode ficar em branco");

            if (pessoa.Cpf.IsNull())
                erros.AppendLine("O cpf não pode ficar em branco");

            if (pessoa.Telefone.IsNull())
                erros.AppendLine("O telefone não pode ficar em branco");

            // Empty after trimming only when all three fields are filled.
            string e = erros.ToString().Trim();
            if (e.IsNotNull())
                throw new ArgumentException(e);
        }
    }
}
