/*
 * Representante displays as Parceiro; Vendedor has no Description, and Negociacao is 9.
 */
using System.ComponentModel;

namespace Lorlaren.Core.Model
{
    public enum ComissionadoTipo
    {
        Vendedor = 0, [Description("Parceiro")] Representante = 1, [Description("Negociação")] Negociacao = 9
    }
}
