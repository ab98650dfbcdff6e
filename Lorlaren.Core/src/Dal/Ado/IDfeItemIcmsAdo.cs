using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeItemIcms) DfeItemICMS
    /// </summary>
    interface IDfeItemIcmsAdo
    {
        void Salvar(DfeItemIcms icms);
        /// <summary>
        /// ICMS data is one record per item, deleted and loaded by the DfeItem.
        /// </summary>
        void Excluir(DfeItem item);

        DfeItemIcms Carregar(DfeItem item);
    }
}
