using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeItemIpi) DfeItemIpi
    /// </summary>
    interface IDfeItemIpiAdo
    {
        void Salvar(DfeItemIpi ipi);
        /// <summary>
        /// IPI data is one record per item, keyed by DfeItem.
        /// </summary>
        void Excluir(DfeItem item);

        DfeItemIpi Carregar(DfeItem item);
    }
}
