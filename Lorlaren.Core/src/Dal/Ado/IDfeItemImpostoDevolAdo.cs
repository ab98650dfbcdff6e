using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeItemImpostoDevol) DfeItemImpostoDevol
    /// </summary>
    interface IDfeItemImpostoDevolAdo
    {
        void Salvar(DfeItemImpostoDevol impostodevol);
        /// <summary>
        /// Returned-tax data is one record per item, deleted and loaded by DfeItem.
        /// </summary>
        void Excluir(DfeItem item);

        DfeItemImpostoDevol Carregar(DfeItem item);
    }
}
