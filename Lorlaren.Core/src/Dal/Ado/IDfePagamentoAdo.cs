using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfePagamento) DfePagamento
    /// </summary>
    interface IDfePagamentoAdo
    {
        void Salvar(DfePagamento pagamento);
        /// <summary>
        /// Payment data is one record per document, deleted and loaded by Dfe.
        /// </summary>
        void Excluir(Dfe dfe);

        DfePagamento Carregar(Dfe dfe);
    }
}
