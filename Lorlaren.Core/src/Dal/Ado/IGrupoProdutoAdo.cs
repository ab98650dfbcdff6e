using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (GrupoProduto) de GrupoProduto de Lançamento
    /// </summary>
    interface IGrupoProdutoAdo
    {
        void Salvar(GrupoProduto grupo);
        void Excluir(int id);

        GrupoProduto Carregar(int id);
        /// <summary>
        /// Groups are addressed by int ids, and Listar searches by name only.
        /// </summary>
        List<GrupoProduto> Listar(string nome);
    }
}
