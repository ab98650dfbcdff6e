/*
 * Declares save, delete and load by int id for TabelaFiscalItem, and lists the items of one
 * TabelaFiscal at a given CargaBusca level.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface ITabelaFiscalItemAdo
    {
        void Salvar(TabelaFiscalItem item);
        void Excluir(int id);
        TabelaFiscalItem Carregar(int id);
        List<TabelaFiscalItem> Listar(TabelaFiscal tabela, CargaBusca carga);
    }
}
