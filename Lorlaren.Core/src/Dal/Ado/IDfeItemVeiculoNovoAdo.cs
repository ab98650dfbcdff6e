using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeItemVeiculoNovo) DfeItemVeiculoNovo
    /// </summary>
    interface IDfeItemVeiculoNovoAdo
    {
        void Salvar(DfeItemVeiculoNovo veiculo);
        /// <summary>
        /// New-vehicle data is one record per item, deleted and loaded by DfeItem.
        /// </summary>
        void Excluir(DfeItem item);

        DfeItemVeiculoNovo Carregar(DfeItem item);
    }
}
