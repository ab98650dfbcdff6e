using System.Collections.Generic;
using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeItemArmamento) DfeItemArmamento
    /// </summary>
    interface IDfeItemArmamentoAdo
    {
        void Salvar(DfeItemArmamento armamento);
        void Excluir(long id);

        DfeItemArmamento Carregar(long id);
        /// <summary>
        /// Lists by the parent DfeItem. The other methods take the armament's own
        /// id.
        /// </summary>
        List<DfeItemArmamento> Listar(DfeItem item);
    }
}
