/*
 * Declares save, delete and load by int id for TabelaFiscal records, and listing filtered by a
 * name string.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface ITabelaFiscalAdo
    {
        void Salvar(TabelaFiscal tabela);
        void Excluir(int id);
        TabelaFiscal Carregar(int id);
        List<TabelaFiscal> Listar(string nome);
    }
}
