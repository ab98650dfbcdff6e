using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeItemii) DfeItemII
    /// </summary>
    interface IDfeItemIiAdo
    {
        void Salvar(DfeItemIi ii);
        /// <summary>
        /// Ii data is one record per item, deleted and loaded by DfeItem.
        /// </summary>
        void Excluir(DfeItem item);

        DfeItemIi Carregar(DfeItem item);
    }
}
