/*
 * Declares save, delete and load by long id for analysis items and lists the items of one
 * VendaAnalise; internal by default.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    interface IVendaAnaliseItemAdo
    {
        void Salvar(VendaAnaliseItem item);
        void Excluir(long id);
        VendaAnaliseItem Carregar(long id);
        List<VendaAnaliseItem> Listar(VendaAnalise analise);
    }
}
