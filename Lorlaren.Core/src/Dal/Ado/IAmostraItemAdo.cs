using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Contract for AdquirenteItem-style CRUD on AmostraItem records keyed by long id, with a list
    /// call filtered by Amostra and Produto plus a CargaBusca argument.
    /// </summary>
    internal interface IAmostraItemAdo
    {
        void Salvar(AmostraItem item);
        void Excluir(long id);
        AmostraItem Carregar(long id);
        List<AmostraItem> Listar(Amostra amostra, Produto produto, CargaBusca carga);
    }
}
