using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeItemCompraAtendimento) DfeItemCompraAtendimento
    /// </summary>
    interface IDfeItemCompraAtendimentoAdo
    {
        void Salvar(DfeItemCompraAtendimento atendimento);
        /// <summary>
        /// A fulfilment links a document item to a purchase order item, and delete and load need
        /// both.
        /// </summary>
        void Excluir(DfeItem dfeitem, CompraPedidoItem pedidoitem);
        /// <summary>
        /// Sets deposit and lot on a fulfilment, separately from Salvar.
        /// </summary>
        void DefinirDepositoLote(DfeItemCompraAtendimento atendimento);

        DfeItemCompraAtendimento Carregar(DfeItem dfeitem, CompraPedidoItem pedidoitem);
        List<DfeItemCompraAtendimento> Listar(DfeItem dfeitem, CompraPedidoItem pedidoitem, Dfe dfe, Produto produto);
    }
}
