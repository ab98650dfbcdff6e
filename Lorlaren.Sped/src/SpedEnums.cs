/*
 * Defines the SPED document-situation codes and maps each TipoProduto value to its two-digit SPED
 * item-type string, rejecting unmapped values.
 */
using System;
using Lorlaren.Core.Model;

namespace Lorlaren.Sped
{
    /// <summary>
    /// Código da situação do documento fiscal (tabela 4.1.2 do SPED).
    /// </summary>
    public enum SpedCodSit
    {
        Normal = 0,
        Cancelado = 2
    }

    internal static class SpedEnums
    {
        /// <summary>
        /// Returns a zero-padded two-character code, e.g. TipoProduto.Servico gives "06", so
        /// callers can write it into the record as is.
        /// </summary>
        public static string ToTipoItem(this TipoProduto tipo)
        {
            switch (tipo)
            {
                case TipoProduto.Intermediario:
                    return "00";

                case TipoProduto.MateriaPrima:
                    return "01";

                case TipoProduto.UsoConsumo:
                    return "03";

                case TipoProduto.Servico:
                    return "06";

                case TipoProduto.Produto:
                    return "07";

                case TipoProduto.Embalagem:
                    return "09";

                default:
                    // Any value outside the six cases lands here, including integers cast to
                    // TipoProduto, and the exception carries no message.
                    throw new ArgumentException();
            }
        }
    }
}
