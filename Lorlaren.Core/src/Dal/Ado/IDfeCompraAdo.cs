using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeCompra) DfeCompra
    /// </summary>
    interface IDfeCompraAdo
    {
        void Salvar(DfeCompra compra);
        /// <summary>
        /// Purchase data is one record per document, addressed only by its Dfe.
        /// </summary>
        void Excluir(Dfe dfe);

        DfeCompra Carregar(Dfe dfe);
    }
}
