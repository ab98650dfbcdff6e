/*
 * Declares persistence for sale invoice entries by long id; LinkarFatura takes an entry id and a
 * Fatura, and listing filters by Venda, Fatura and CargaBusca.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IVendaFaturaAdo
    {
        void Salvar(VendaFatura fatura);
        void LinkarFatura(long id, Fatura fatura);
        void Excluir(long id);
        VendaFatura Carregar(long id);
        List<VendaFatura> Listar(Venda venda, Fatura fatura, CargaBusca carga);
    }
}
