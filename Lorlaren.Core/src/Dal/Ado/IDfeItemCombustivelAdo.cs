using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeItemCombustivel) DfeItemCombustivel
    /// </summary>
    interface IDfeItemCombustivelAdo
    {
        void Salvar(DfeItemCombustivel combustivel);
        /// <summary>
        /// Fuel details are held once per item, so delete and load take only the DfeItem.
        /// </summary>
        void Excluir(DfeItem item);

        DfeItemCombustivel Carregar(DfeItem item);
    }
}
