/*
 * Same layout as DfeDeterminacaoBaseIcms but with seven members 0 to 6 in a different order: here
 * 0 is PrecoTabelado and MargemValorAgregado is 4, so a numeric cast between the two enums yields
 * a different member.
 */
using System.ComponentModel;

namespace Lorlaren.Core.Model
{
    public enum DfeDeterminacaoBaseIcmsSt
    {
        [Description("0 – Preço tabelado ou máximo  sugerido")]	PrecoTabelado = 0,
        [Description("1 - Lista Negativa (valor)")]	            ListaNegativa = 1,
        [Description("2 - Lista Positiva (valor)")]	            ListaPositiva = 2,
        [Description("3 - Lista Neutra (valor)")]	            ListaNeutra = 3,
        [Description("4 - Margem Valor Agregado (%)")]	        MargemValorAgregado = 4,
        [Description("5 - Pauta (valor)")]	                    Pauta = 5,
        [Description("6 - Valor da Operação")]	                ValordaOperacao = 6
    }
}
