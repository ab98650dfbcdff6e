/*
 * Contract for DfeCanaDeducao records keyed by long id, listed per DfeCana.
 */
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IDfeCanaDeducaoAdo
    {
        void Salvar(DfeCanaDeducao deducao);
        void Excluir(long id);
        DfeCanaDeducao Carregar(long id);
        List<DfeCanaDeducao> Listar(DfeCana dfe);
    }
}
