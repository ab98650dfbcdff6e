using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (GrupoPessoa) de GrupoPessoa de Lançamento
    /// </summary>
    interface IGrupoPessoaAdo
    {
        void Salvar(GrupoPessoa grupo);
        void Excluir(int id);

        GrupoPessoa Carregar(int id);
        /// <summary>
        /// Groups are addressed by int ids, and Listar searches by name only.
        /// </summary>
        List<GrupoPessoa> Listar(string nome);
    }
}
