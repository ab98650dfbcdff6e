/*
 * Declares persistence for formulas: save, load by long id or by a base Produto plus a color code
 * string, and list every formula of one base.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface ISherwinWilliamsFormulaAdo
    {
        void Salvar(SherwinWilliamsFormula formula);
        SherwinWilliamsFormula Carregar(long id);
        SherwinWilliamsFormula Carregar(Produto _base, string codcor);
        List<SherwinWilliamsFormula> Listar(Produto _base);
    }
}
