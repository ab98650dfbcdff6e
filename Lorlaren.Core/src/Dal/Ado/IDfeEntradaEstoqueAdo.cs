using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeEntradaEstoque) DfeEntradaEstoque
    /// </summary>
    interface IDfeEntradaEstoqueAdo
    {
        void Salvar(DfeEntradaEstoque entrada);
        /// <summary>
        /// Stock-entry data is one record per document, deleted and loaded by Dfe.
        /// </summary>
        void Excluir(Dfe dfe);

        DfeEntradaEstoque Carregar(Dfe dfe);
    }
}
