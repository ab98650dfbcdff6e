/*
 * Contract for BonificacaoItem records keyed by long id, listed by Bonificacao, Produto and a lote
 * string with a CargaBusca argument.
 */
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IBonificacaoItemAdo
    {
        void Salvar(BonificacaoItem item);
        void Excluir(long id);
        BonificacaoItem Carregar(long id);
        List<BonificacaoItem> Listar(Bonificacao bonificacao, Produto produto, string lote, CargaBusca carga);
    }
}
