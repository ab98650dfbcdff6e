/*
 * Persistence contract for one DfeItemIbsCbs record per DfeItem; deleting and loading both take
 * the owning item.
 */
using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    interface IDfeItemIbsCbsAdo
    {
        void Salvar(DfeItemIbsCbs ibscbs);
        void Excluir(DfeItem item);

        DfeItemIbsCbs Carregar(DfeItem item);
    }
}
