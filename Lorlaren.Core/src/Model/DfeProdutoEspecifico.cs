/*
 * Nenhum is 0 and the default; values run to PapelImune at 5, and two members carry accented
 * Descriptions.
 */
using System.ComponentModel;

namespace Lorlaren.Core.Model
{
    public enum DfeProdutoEspecifico
    {
        Nenhum = 0,
        [Description("Combustível")] Combustivel = 1,
        [Description("Veículo Novo")]	VeiculoNovo = 2,
        Medicamento = 3,
        Armamento = 4,
        PapelImune = 5
    }
}
