using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfePagamentoDetalhe) DfePagamentoDetalhe
    /// </summary>
    interface IDfePagamentoDetalheAdo
    {
        void Salvar(DfePagamentoDetalhe detalhe);
        /// <summary>
        /// Detail rows have their own id. Listar takes the parent DfePagamento, not the document.
        /// </summary>
        void Excluir(long id);

        DfePagamentoDetalhe Carregar(long id);
        List<DfePagamentoDetalhe> Listar(DfePagamento pagamento);
    }
}
