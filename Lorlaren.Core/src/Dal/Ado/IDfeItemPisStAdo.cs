using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeItemPisSt) DfeItemPisSt
    /// </summary>
    interface IDfeItemPisStAdo
    {
        void Salvar(DfeItemPisSt pisst);
        /// <summary>
        /// PIS ST data is one record per item, deleted and loaded by DfeItem.
        /// </summary>
        void Excluir(DfeItem item);

        DfeItemPisSt Carregar(DfeItem item);
    }
}
