/*
 * Accounts are keyed by a string codigo rather than a number: save, delete and load use it, and
 * listing filters by codigo and name.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface ITabelaSpedContaAnaliticaAdo
    {
        void Salvar(TabelaSpedContaAnalitica conta);
        void Excluir(string codigo);
        TabelaSpedContaAnalitica Carregar(string codigo);
        List<TabelaSpedContaAnalitica> Listar(string codigo, string nome);
    }
}
