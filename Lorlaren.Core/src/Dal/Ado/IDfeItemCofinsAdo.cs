using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeItemCofins) DfeItemCofins
    /// </summary>
    interface IDfeItemCofinsAdo
    {
        void Salvar(DfeItemCofins cofins);
        /// <summary>
        /// COFINS data is one record per item, deleted and loaded by DfeItem alone.
        /// </summary>
        void Excluir(DfeItem item);

        DfeItemCofins Carregar(DfeItem item);
    }
}
