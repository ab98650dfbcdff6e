/*
 * Commission entries have no id of their own here: delete and load are keyed by the Venda plus
 * Pessoa pair, and listing takes a Venda and a CargaBusca.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IVendaComissionadoAdo
    {
        void Salvar(VendaComissionado comissionado);
        void Excluir(Venda venda, Pessoa pessoa);
        VendaComissionado Carregar(Venda venda, Pessoa pessoa);
        List<VendaComissionado> Listar(Venda venda, CargaBusca carga);
    }
}
