using System.Collections.Generic;
using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeEvento) DfeEvento
    /// </summary>
    interface IDfeEventoAdo
    {
        void Salvar(DfeEvento evento);
        /// <summary>
        /// Events are deleted and loaded by their own event key. Listar selects them by the
        /// document's key instead.
        /// </summary>
        void Excluir(string chaveevento);

        DfeEvento Carregar(string chaveevento);
        List<DfeEvento> Listar(string chavedfe);
    }
}
