using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeItemIcmsUfDest) DfeItemIcmsUfDest
    /// </summary>
    interface IDfeItemIcmsUfDestAdo
    {
        void Salvar(DfeItemIcmsUfDest icmsUfDest);
        /// <summary>
        /// ICMS UF-destination data is one record per item, deleted and loaded by DfeItem.
        /// </summary>
        void Excluir(DfeItem item);

        DfeItemIcmsUfDest Carregar(DfeItem item);
    }
}
