/*
 * Save, delete and load of a VendaAnalise, loaded by its Venda; internal by default.
 */
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    interface IVendaAnaliseAdo
    {
        void Salvar(VendaAnalise analise);
        void Excluir(VendaAnalise analise);
        VendaAnalise Carregar(Venda venda);
    }
}
