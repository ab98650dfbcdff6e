using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeTotal) DfeTotal
    /// </summary>
    interface IDfeTotalAdo
    {
        void Salvar(DfeTotal total);
        /// <summary>
        /// Totals are one record per document, keyed by Dfe.
        /// </summary>
        void Excluir(Dfe dfe);

        DfeTotal Carregar(Dfe dfe);
    }
}
