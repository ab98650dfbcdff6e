using System.Collections.Generic;
using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeItemMedicamento) DfeItemMedicamento
    /// </summary>
    interface IDfeItemMedicamentoAdo
    {
        void Salvar(DfeItemMedicamento medicamento);
        /// <summary>
        /// Medicine rows have their own id for delete and load. Listar returns those of one item.
        /// </summary>
        void Excluir(long id);

        DfeItemMedicamento Carregar(long id);
        List<DfeItemMedicamento> Listar(DfeItem item);
    }
}
