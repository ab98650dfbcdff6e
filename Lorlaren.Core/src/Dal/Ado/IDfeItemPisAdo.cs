using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeItemPis) DfeItemPis
    /// </summary>
    interface IDfeItemPisAdo
    {
        void Salvar(DfeItemPis pis);
        /// <summary>
        /// PIS data is one record per item, keyed by DfeItem.
        /// </summary>
        void Excluir(DfeItem item);

        DfeItemPis Carregar(DfeItem item);
    }
}
