/*
 * Each Description begins with the member's own value, 0 to 3, then a label; MargemValorAgregado
 * is 0 and the default.
 */
using System.ComponentModel;

namespace Lorlaren.Core.Model
{
    public enum DfeDeterminacaoBaseIcms
    {
        [Description("0 - Margem Valor Agregado (%)")]	MargemValorAgregado = 0,
        [Description("1 - Pauta (valor)")]	            Pauta = 1,
        [Description("2 - Preço Tabelado Máximo (valor)")]  PrecoTabelado = 2,
        [Description("3 - Valor da Operação")]	        ValorOperacao = 3
    }
}
