/*
 * Keyed by a SpedEquivalenciaTipo plus a nullable int saida for delete and load; Listar takes no
 * filter, and with no modifier the interface is internal.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    interface ITabelaSpedEquivalenciaAdo
    {
        void Salvar(TabelaSpedEquivalencia equivalencia);
        void Excluir(SpedEquivalenciaTipo tipo, int? saida);
        TabelaSpedEquivalencia Carregar(SpedEquivalenciaTipo tipo, int? saida);
        List<TabelaSpedEquivalencia> Listar();
    }
}
