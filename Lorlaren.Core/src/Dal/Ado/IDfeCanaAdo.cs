/*
 * Contract for the DfeCana of a Dfe, addressed by that Dfe.
 */
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IDfeCanaAdo
    {
        void Salvar(DfeCana cana);
        void Excluir(Dfe dfe);
        DfeCana Carregar(Dfe dfe);
    }
}
