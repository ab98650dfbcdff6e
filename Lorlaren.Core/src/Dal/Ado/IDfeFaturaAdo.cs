using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeFatura) DFEFatura
    /// </summary>
    interface IDfeFaturaAdo
    {
        /// <summary>
        /// A document-invoice link needs both sides to be added or removed.
        /// </summary>
        void Salvar(Dfe dfe, Fatura fatura);
        void Excluir(Dfe dfe, Fatura fatura);

        /// <summary>
        /// The link can be listed either way, as invoices of a document or documents of an invoice.
        /// </summary>
        List<Fatura> Listar(Dfe dfe);
        List<Dfe> Listar(Fatura fatura);
    }
}
