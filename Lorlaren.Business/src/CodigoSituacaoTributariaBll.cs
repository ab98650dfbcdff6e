/*
 * Answers whether a tax code is one the program accepts, by membership in fixed lists of CSOSN and
 * CST codes and by a numeric range for CFOP. Extension methods apply these checks to document
 * items (Dfe), choosing the ICMS list from the issuer's tax regime and the CFOP band from the
 * document direction. They also check SPED conversion rows, where both the original and the
 * resulting code must pass. Codes held as strings are parsed with -1 as the fallback, which is in
 * no list, so unreadable text fails.
 */
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Linq;

namespace Lorlaren.Business
{
    public static class CodigoSituacaoTributariaBll
    {
        /// <summary>
        /// These are fixed sets checked with Contains; a value counts only if it is listed exactly.
        /// </summary>
        private static readonly int[] Csosn = { 101, 102, 103, 201, 202, 203, 300, 400, 500, 900 };
        private static readonly int[] CstIcms = { 0, 10, 20, 30, 40, 41, 50, 51, 60, 70, 90 };
        private static readonly int[] CstPis = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 49, 50, 51, 52, 53, 54, 55, 56, 60, 61, 62, 63, 64, 65, 66, 67, 70, 71, 72, 73, 74, 75, 98, 99 };
        private static readonly int[] CstCofins = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 49, 50, 51, 52, 53, 54, 55, 56, 60, 61, 62, 63, 64, 65, 66, 67, 70, 71, 72, 73, 74, 75, 98, 99 };
        private static readonly int[] CstIpi = { 0, 1, 2, 3, 4, 5, 49, 50, 51, 52, 53, 54, 55, 99 };


        public static bool IsCsosn(int _valor)
        {
            return Csosn.Contains(_valor);
        }
        public static bool IsCstICms(int _valor)
        {
            return CstIcms.Contains(_valor);
        }
        public static bool IsCsosnOuCstIcms(this int _valor)
        {
            return IsCsosn(_valor) || IsCstICms(_valor);
        }

        public static bool IsCstPis(this int _valor)
        {
            return CstPis.Contains(_valor);
        }

        public static bool IsCstCofins(this int _valor)
        {
            return CstCofins.Contains(_valor);
        }

        public static bool IsCstIpi(this int _valor)
        {
            return CstIpi.Contains(_valor);
        }

        public static bool IsCfop(this int _valor)
        {
            // For example, 5102 passes, while 1000, 4500 and 8000 fail; 4500 fails because it lies
            // in the band from 4000 to 5000 that IsBetween rejects.
            return _valor >= 1001 && !_valor.IsBetween(4000, 5000, true) && _valor <= 7999;
        }
        public static bool IsCstCorreto(this DfeItemIcms icms)
        {
            // Without an issuer either list is accepted. With one, the Simples Nacional regime
            // admits only CSOSN and any other regime admits only ICMS CST.
            if (icms.DfeItem.Dfe.Emitente == null) return IsCsosnOuCstIcms(icms.IcmsCstCsonsn.StrToIntDef(-1));
            return icms.DfeItem.Dfe.Emitente.RegimeTributario == RegimeTributario.SimplesNacional ? IsCsosn(icms.IcmsCstCsonsn.StrToIntDef(-1)) : IsCstICms(icms.IcmsCstCsonsn.StrToIntDef(-1));
        }
        public static bool IsCstCorreto(this DfeItemPis pis)
        {
            return IsCstPis(pis.Cst.StrToIntDef(-1));
        }
        public static bool IsCstCorreto(this DfeItemCofins cofins)
        {
            return IsCstPis(cofins.Cst.StrToIntDef(-1));
        }
        public static bool IsCstCorreto(this DfeItemIpi ipi)
        {
            // An empty IPI code counts as correct.
            return Funcoes.IsNull(ipi.Cst) || IsCstIpi(ipi.Cst.StrToIntDef(-1));
        }
        public static bool IsCfopCorreto(this DfeItem item)
        {
            // On an Entrada the code must be a valid CFOP below 4000, and on a Saida above 5000.
            // So 1102 on Entrada and 5102 on Saida pass, while 5102 on Entrada fails.
            return (IsCfop(item.Cfop) && item.Cfop < 4000 && item.Dfe.Tipo == DfeTipo.Entrada) || (item.Cfop > 5000 && item.Dfe.Tipo == DfeTipo.Saida);
        }
        public static bool IsConversaoValida(this TabelaSpedConversao conversao)
        {
            switch (conversao.Tipo)
            {
                case SpedConversaoTipo.Cfop:
                    return conversao.Original.HasValue && IsCfop(conversao.Original.Value)
                        && conversao.Resultado.HasValue && IsCfop(conversao.Resultado.Value);
                case SpedConversaoTipo.CstIcms:
                    return conversao.Original.HasValue && IsCsosnOuCstIcms(conversao.Original.Value)
                        && conversao.Resultado.HasValue && IsCsosnOuCstIcms(conversao.Resultado.Value);
                case SpedConversaoTipo.CstPis:
                    return conversao.Original.HasValue && IsCstPis(conversao.Original.Value)
                        && conversao.Resultado.HasValue && IsCstPis(conversao.Resultado.Value);
                case SpedConversaoTipo.CstCofins:
                    return conversao.Original.HasValue && IsCstCofins(conversao.Original.Value)
                        && conversao.Resultado.HasValue && IsCstCofins(conversao.Resultado.Value);
                case SpedConversaoTipo.CstIpi:
                    // For IPI either side may be empty; only the values present are checked.
                    return (!conversao.Original.HasValue || IsCstIpi(conversao.Original.Value))
                        && (!conversao.Resultado.HasValue || IsCstIpi(conversao.Resultado.Value));
                default:
                    // Any other conversion type is rejected with an exception instead of a false
                    // result.
                    throw new ArgumentException(string.Format("O tipo \"{0}\" não é está implementado na função IsConversaoValida(TabelaSpedConversao)", conversao.Tipo));
            }
        }
    }
}
