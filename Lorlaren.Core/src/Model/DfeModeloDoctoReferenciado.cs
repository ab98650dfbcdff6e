/*
 * NFe is 0 and CTe is 3 here, not DfeModelo's 55 and 57, so the two enums cannot share numbers.
 */
using System.ComponentModel;

namespace Lorlaren.Core.Model
{
    public enum DfeModeloDoctoReferenciado
    {
        [Description("NF-e")]	            NFe = 0,
        [Description("Nota Fiscal")]	    NotaFiscal = 1,
        [Description("Nota de Produtor")]   NotaProdutor = 2,
        [Description("CT-e")]	            CTe = 3,
        [Description("Cupom Fiscal (ECF)")] CupomFiscalECF = 4
    }
}
