using System.Collections.Generic;
using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeDoctoReferenciado) DfeDoctoReferenciado
    /// </summary>
    interface IDfeDoctoReferenciadoAdo
    {
        void Salvar(DfeDoctoReferenciado docto);
        /// <summary>
        /// Referenced documents have their own id for delete and load. Listar gathers those of one
        /// Dfe.
        /// </summary>
        void Excluir(long id);

        DfeDoctoReferenciado Carregar(long id);
        List<DfeDoctoReferenciado> Listar(Dfe dfe);
    }
}
