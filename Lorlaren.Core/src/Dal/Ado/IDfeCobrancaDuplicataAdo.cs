using System.Collections.Generic;
using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeCobrancaDuplicata) DfeCobrancaDuplicata
    /// </summary>
    interface IDfeCobrancaDuplicataAdo
    {
        void Salvar(DfeCobrancaDuplicata duplicata);
        /// <summary>
        /// Installments are deleted and loaded by their own id. Listar takes the parent billing
        /// record, not the document.
        /// </summary>
        void Excluir(long id);

        DfeCobrancaDuplicata Carregar(long id);
        List<DfeCobrancaDuplicata> Listar(DfeCobranca dfe);
    }
}
