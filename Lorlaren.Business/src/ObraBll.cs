using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Text;

namespace Lorlaren.Business
{
    /// <summary>
    /// Business rules for a construction site (Obra) and its phones. Both write methods need a
    /// connection owned by the caller.
    /// </summary>
    public static class ObraBll
    {
        /// <summary>
        /// Valida se os dados da obra estão em conformidade com o exigido pelo sistema.
        /// </summary>
        /// <param name="obra">Obra para ser validada.</param>
        /// <param name="resposta">Atributo onde será guardado o procedimento a ser efetuado em caso de erro.</param>
        public static bool Validar(this Obra obra, ref string resposta)
        {
            // Turns the throwing Validar into a boolean check. On failure all messages go into
            // resposta; on success resposta is left untouched.
            try
            {
                obra.Validar();
                return true;
            }
            catch (Exception e)
            {
                resposta = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Valida se os dados da obra estão em conformidade com o exigido pelo sistema.
        /// </summary>
        /// <param name="obra">Obra para ser validada.</param>
        public static void Validar(this Obra obra)
        {
            // Every rule is checked before anything is thrown, so the caller gets all messages at
            // once, one per line.
            StringBuilder erros = new();

            if (obra.Nome.IsNull())
                erros.AppendLine("O nome é obrigatório");

            if (obra.Pessoa == null || obra.Pessoa.Id == 0)
                erros.AppendLine("A pessoa é obrigatória");

            // Endereco is read without a null check, so an Obra must always carry an address
            // object.
            if (obra.Endereco.Logradouro.IsNull())
                erros.AppendLine("O logradouro é obrigatório");

            if (obra.Endereco.Numero.IsNull())
                erros.AppendLine("O número é obrigatório");

            if (obra.Endereco.Bairro.IsNull())
                erros.AppendLine("O bairro é obrigatório");

            if (obra.Endereco.Cep.IsNull())
                erros.AppendLine("O CEP é obrigatório");

            if (obra.Endereco.Cidade == null || obra.Endereco.Cidade.Id == 0)
                erros.AppendLine("A cidade é obrigatória");

            // Trim removes the trailing newline left by AppendLine. An empty result means every
            // rule passed.
            string e = erros.ToString().Trim();
            if (e.IsNotNull())
                throw new ArgumentException(e);
        }

        /// <summary>
        /// Valida e grava a obra e seus telefones na base de dados.
        /// </summary>
        /// <param name="obra">Obra que será gravada.</param>
        /// <param name="conexao">Conexão da base.</param>
        public static void Salvar(Obra obra, Conexao conexao)
        {
            // Accepts a connection that is inside a transaction or flagged NaoTransacionar. Any
            // other state is rejected before anything is written.
            if (conexao == null || (!conexao.NaoTransacionar && !conexao.InTransaction))
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            obra.Validar();

            new ObraDal(conexao).Salvar(obra);

            // Stored phones whose Id is not in obra.Telefones are deleted, so the saved set
            // matches the in-memory list.
            foreach (ObraTelefone telefone in new ObraTelefoneDal(conexao).Listar(obra))
                if (!obra.Telefones.Exists(i => i.Id == telefone.Id))
                    new ObraTelefoneDal(conexao).Excluir(telefone.Id);

            foreach (ObraTelefone telefone in obra.Telefones)
            {
                // Links each phone to this Obra before saving, which covers phones added without
                // an owner.
                telefone.Obra = obra;
                new ObraTelefoneDal(conexao).Salvar(telefone);
            }
        }

        /// <summary>
        /// Exclui a obra e seus telefones da base de dados.
        /// </summary>
        /// <param name="obra">Obra selecionada.</param>
        /// <param name="conexao">Conexão da base.</param>
        public static void Excluir(Obra obra, Conexao conexao)
        {
            if (conexao == null || (!conexao.NaoTransacionar && !conexao.InTransaction))
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            // Validation also runs on delete, so an Obra with incomplete data cannot be excluded.
            obra.Validar();

            foreach (ObraTelefone telefone in new ObraTelefoneDal(conexao).Listar(obra))
                new ObraTelefoneDal(conexao).Excluir(telefone.Id);

            new ObraDal(conexao).Excluir(obra.Id);
        }
    }
}
