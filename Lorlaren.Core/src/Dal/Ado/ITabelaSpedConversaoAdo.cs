/*
 * Entries are keyed by the pair of a SpedConversaoTipo and a nullable int original, so delete and
 * load need both; Listar takes no filter.
 */
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface ITabelaSpedConversaoAdo
    {
        void Salvar(TabelaSpedConversao conversao);
        void Excluir(SpedConversaoTipo tipo, int? original);
        TabelaSpedConversao Carregar(SpedConversaoTipo tipo, int? original);
        List<TabelaSpedConversao> Listar();
    }
}
