using System.Collections.Generic;
using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeItemEstoque) DfeItemEstoque
    /// </summary>
    interface IDfeItemEstoqueAdo
    {
        void Salvar(DfeItemEstoque itemestoque);
        /// <summary>
        /// Item stock rows have their own id. Listar takes the parent DfeItem and a CargaBusca.
        /// </summary>
        void Excluir(long id);

        DfeItemEstoque Carregar(long id);
        List<DfeItemEstoque> Listar(DfeItem item, CargaBusca carga);
    }
}
