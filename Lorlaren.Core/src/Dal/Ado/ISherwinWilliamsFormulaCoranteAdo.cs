/*
 * Declares saving one colorant row and listing the colorant rows that belong to a given formula.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface ISherwinWilliamsFormulaCoranteAdo
    {
        void Salvar(SherwinWilliamsFormulaCorante corante);
        List<SherwinWilliamsFormulaCorante> Listar(SherwinWilliamsFormula formula);
    }
}
