/*
 * Contract for storing an Acesso and loading one back by its long id.
 */
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IAcessoAdo
    {
        void Salvar(Acesso acesso);
        Acesso Carregar(long id);
    }
}
