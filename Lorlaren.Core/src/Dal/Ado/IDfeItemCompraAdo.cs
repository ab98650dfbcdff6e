using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeItemCompra) DfeItemCompra
    /// </summary>
    interface IDfeItemCompraAdo
    {
        void Salvar(DfeItemCompra compra);
        /// <summary>
        /// An item's purchase data is one record, addressed by the DfeItem.
        /// </summary>
        void Excluir(DfeItem item);

        DfeItemCompra Carregar(DfeItem item);
    }
}
