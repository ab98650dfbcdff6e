using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeItemCofinsSt) DfeItemCofinsSt
    /// </summary>
    interface IDfeItemCofinsStAdo
    {
        void Salvar(DfeItemCofinsSt cofinsst);
        /// <summary>
        /// COFINS ST data is one record per item, deleted and loaded by DfeItem alone.
        /// </summary>
        void Excluir(DfeItem item);

        DfeItemCofinsSt Carregar(DfeItem item);
    }
}
