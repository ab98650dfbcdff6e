using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeItemIssqn) DfeItemIssqn
    /// </summary>
    interface IDfeItemIssqnAdo
    {
        void Salvar(DfeItemIssqn issqn);
        /// <summary>
        /// ISSQN data is one record per item, deleted and loaded by DfeItem.
        /// </summary>
        void Excluir(DfeItem item);

        DfeItemIssqn Carregar(DfeItem item);
    }
}
