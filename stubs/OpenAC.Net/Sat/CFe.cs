// Stand-in for OpenAC.Net.Sat: the CF-e SAT sale (CFe) and its cancellation (CFeCanc), written with the
// element names of the public CF-e SAT layout.
using System;
using System.Globalization;
using System.Xml.Serialization;
using OpenAC.Net.DFe.Core.Collection;
using OpenAC.Net.DFe.Core.Common;
using OpenAC.Net.DFe.Core.Document;

namespace OpenAC.Net.Sat
{
    public enum RegTrib { [XmlEnum("1")] SimplesNacional = 1, [XmlEnum("3")] RegimeNormal = 3 }

    public enum RegTribIssqn { [XmlEnum("1")] MicroempresaMunicipal = 1 }

    public enum RatIssqn { [XmlEnum("N")] NaoRatear }

    public enum IndRegra { [XmlEnum("A")] Arredondamento }

    public enum OrigemMercadoria
    {
        [XmlEnum("0")] Nacional = 0,
        [XmlEnum("1")] EstrangeiraImportacaoDireta = 1,
        [XmlEnum("2")] EstrangeiraAdquiridaMercadoInterno = 2,
        [XmlEnum("3")] NacionalConteudoImportacaoSuperior40 = 3,
        [XmlEnum("4")] NacionalProcessosBasicos = 4,
        [XmlEnum("5")] NacionalConteudoImportacaoInferior40 = 5,
        [XmlEnum("6")] EstrangeiraImportacaoDiretaSemSimilar = 6,
        [XmlEnum("7")] EstrangeiraAdquiridaMercadoInternoSemSimilar = 7,
        [XmlEnum("8")] NacionalConteudoImportacaoSuperior70 = 8
    }

    public enum CodigoMP
    {
        [XmlEnum("01")] Dinheiro = 1,
        [XmlEnum("02")] Cheque = 2,
        [XmlEnum("03")] Credito = 3,
        [XmlEnum("04")] Debito = 4,
        [XmlEnum("05")] CreditoLoja = 5,
        [XmlEnum("10")] Alimentacao = 10,
        [XmlEnum("11")] Refeicao = 11,
        [XmlEnum("12")] Presente = 12,
        [XmlEnum("13")] Combustivel = 13,
        [XmlEnum("99")] OutrasFinalidades = 99
    }

    [XmlRoot("CFe")]
    public class CFe : DFeDocument<CFe>
    {
        [XmlElement("infCFe")] public InfCFe InfCFe { get; set; } = new InfCFe();
    }

    public class InfCFe
    {
        [XmlAttribute("versao")] public string Versao { get; set; }
        [XmlAttribute("versaoDadosEnt")] public decimal VersaoDadosEnt { get; set; }
        [XmlAttribute("Id")] public string Id { get; set; }
        [XmlElement("ide")] public CFeIde Ide { get; set; } = new CFeIde();
        [XmlElement("emit")] public CFeEmit Emit { get; set; } = new CFeEmit();
        [XmlElement("dest")] public CFeDest Dest { get; set; } = new CFeDest();
        [XmlElement("det")] public DFeCollection<CFeDet> Det { get; set; } = new DFeCollection<CFeDet>();
        [XmlElement("total")] public CFeTotal Total { get; set; } = new CFeTotal();
        [XmlElement("pgto")] public CFePgto Pagto { get; set; } = new CFePgto();
        [XmlElement("infAdic")] public CFeInfAdic InfAdic { get; set; } = new CFeInfAdic();
    }

    public class CFeIde
    {
        [XmlElement("cUF")] public int CUF { get; set; }
        [XmlElement("cNF")] public string CNF { get; set; }
        [XmlElement("mod")] public int Mod { get; set; }
        [XmlElement("nserieSAT")] public int NSerieSAT { get; set; }
        [XmlElement("nCFe")] public int NCFe { get; set; }
        [XmlElement("dEmi")] public string DEmi { get; set; }
        [XmlElement("hEmi")] public string HEmi { get; set; }
        [XmlElement("cDV")] public int CDV { get; set; }
        [XmlElement("tpAmb")] public DFeTipoAmbiente? TpAmb { get; set; }
        [XmlElement("CNPJ")] public string CNPJ { get; set; }
        [XmlElement("signAC")] public string SignAC { get; set; }
        [XmlElement("assinaturaQRCODE")] public string AssinaturaQrcode { get; set; }
        [XmlElement("numeroCaixa")] public int NumeroCaixa { get; set; }

        /// <summary>Emission date and time given by the SAT (dEmi + hEmi); null before the sale is sent.</summary>
        [XmlIgnore]
        public DateTime? DhEmissao
        {
            get => string.IsNullOrEmpty(DEmi) ? (DateTime?)null
                : DateTime.ParseExact(DEmi + (HEmi ?? "000000"), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            set
            {
                DEmi = value?.ToString("yyyyMMdd");
                HEmi = value?.ToString("HHmmss");
            }
        }

        public bool ShouldSerializeCUF() => CUF > 0;
        public bool ShouldSerializeMod() => Mod > 0;
        public bool ShouldSerializeNSerieSAT() => NSerieSAT > 0;
        public bool ShouldSerializeNCFe() => NCFe > 0;
        public bool ShouldSerializeCDV() => !string.IsNullOrEmpty(DEmi);
        public bool ShouldSerializeTpAmb() => TpAmb.HasValue;
    }

    public class CFeEmit
    {
        [XmlElement("CNPJ")] public string CNPJ { get; set; }
        [XmlElement("xNome")] public string XNome { get; set; }
        [XmlElement("IE")] public string IE { get; set; }
        [XmlElement("cRegTrib")] public RegTrib CRegTrib { get; set; }
        [XmlElement("cRegTribISSQN")] public RegTribIssqn CRegTribISSQN { get; set; }
        [XmlElement("indRatISSQN")] public RatIssqn IndRatISSQN { get; set; }
    }

    public class CFeDest
    {
        [XmlElement("CNPJ")] public string CNPJ { get; set; }
        [XmlElement("CPF")] public string CPF { get; set; }
        [XmlElement("xNome")] public string Nome { get; set; }
    }

    public class CFeDet
    {
        [XmlAttribute("nItem")] public int NItem { get; set; }
        [XmlElement("prod")] public ProdutoSat Prod { get; set; } = new ProdutoSat();
        [XmlElement("imposto")] public ImpostoSat Imposto { get; set; } = new ImpostoSat();
    }

    public class ProdutoSat
    {
        [XmlElement("cProd")] public string CProd { get; set; }
        [XmlElement("cEAN")] public string CEAN { get; set; }
        [XmlElement("xProd")] public string XProd { get; set; }
        [XmlElement("NCM")] public string NCM { get; set; }
        [XmlElement("CFOP")] public string CFOP { get; set; }
        [XmlElement("uCom")] public string UCom { get; set; }
        [XmlElement("qCom")] public decimal QCom { get; set; }
        [XmlElement("vUnCom")] public decimal VUnCom { get; set; }
        [XmlElement("vProd")] public decimal VProd { get; set; }
        [XmlElement("indRegra")] public IndRegra IndRegra { get; set; }
        [XmlElement("vDesc")] public decimal VDesc { get; set; }
        [XmlElement("vOutro")] public decimal VOutro { get; set; }
        [XmlElement("vItem")] public decimal VItem { get; set; }
        [XmlElement("obsFiscoDet")] public DFeCollection<ProdObsFisco> ObsFiscoDet { get; set; }

        public bool ShouldSerializeVProd() => VProd > 0;
        public bool ShouldSerializeVItem() => VItem > 0;
    }

    public class ProdObsFisco
    {
        [XmlAttribute("xCampoDet")] public string XCampoDet { get; set; }
        [XmlElement("xTextoDet")] public string XTextoDet { get; set; }
    }

    /// <summary>
    /// Only ICMS, PIS and COFINS are mapped here. The CF-e SAT layout, which the library follows,
    /// also has the ISSQN, PISST and COFINSST groups, which this stub can neither write nor read.
    /// </summary>
    public class ImpostoSat
    {
        [XmlElement("vItem12741")] public decimal VItem12741 { get; set; }
        [XmlElement("ICMS")] public ImpostoIcms Imposto { get; set; }
        [XmlElement("PIS")] public ImpostoPIS Pis { get; set; }
        [XmlElement("COFINS")] public ImpostoCofins Cofins { get; set; }
    }

    public class ImpostoIcms
    {
        [XmlElement("ICMS00", typeof(ImpostoIcms00))]
        [XmlElement("ICMS40", typeof(ImpostoIcms40))]
        [XmlElement("ICMSSN102", typeof(ImpostoIcmsSn102))]
        [XmlElement("ICMSSN900", typeof(ImpostoIcmsSn900))]
        public ImpostoIcmsBase Icms { get; set; }
    }

    public abstract class ImpostoIcmsBase
    {
        [XmlElement("Orig")] public OrigemMercadoria Orig { get; set; }
    }

    public class ImpostoIcms00 : ImpostoIcmsBase
    {
        [XmlElement("CST")] public string Cst { get; set; }
        [XmlElement("pICMS")] public decimal PIcms { get; set; }
        [XmlElement("vICMS")] public decimal VIcms { get; set; }
    }

    public class ImpostoIcms40 : ImpostoIcmsBase
    {
        [XmlElement("CST")] public string Cst { get; set; }
    }

    public class ImpostoIcmsSn102 : ImpostoIcmsBase
    {
        [XmlElement("CSOSN")] public string Csosn { get; set; }
    }

    public class ImpostoIcmsSn900 : ImpostoIcmsBase
    {
        [XmlElement("CSOSN")] public string Csosn { get; set; }
        [XmlElement("pICMS")] public decimal PIcms { get; set; }
        [XmlElement("vICMS")] public decimal VIcms { get; set; }
    }

    public class ImpostoPIS
    {
        /// <summary>
        /// Only PISAliq, PISNT and PISSN are mapped. The layout's PISQtde and PISOutr groups, which
        /// the library supports, cannot be serialized by this stub.
        /// </summary>
        [XmlElement("PISAliq", typeof(ImpostoPisAliq))]
        [XmlElement("PISNT", typeof(ImpostoPisNt))]
        [XmlElement("PISSN", typeof(ImpostoPisSn))]
        public ImpostoPisBase Pis { get; set; }
    }

    public abstract class ImpostoPisBase
    {
        [XmlElement("CST")] public string Cst { get; set; }
    }

    public class ImpostoPisAliq : ImpostoPisBase
    {
        [XmlElement("vBC")] public decimal VBc { get; set; }
        [XmlElement("pPIS")] public decimal PPis { get; set; }
        [XmlElement("vPIS")] public decimal VPis { get; set; }
    }

    public class ImpostoPisNt : ImpostoPisBase { }

    public class ImpostoPisSn : ImpostoPisBase { }

    public class ImpostoCofins
    {
        /// <summary>
        /// Only COFINSAliq, COFINSNT and COFINSSN are mapped. The layout's COFINSQtde and
        /// COFINSOutr groups, which the library supports, cannot be serialized by this stub.
        /// </summary>
        [XmlElement("COFINSAliq", typeof(ImpostoCofinsAliq))]
        [XmlElement("COFINSNT", typeof(ImpostoCofinsNt))]
        [XmlElement("COFINSSN", typeof(ImpostoCofinsSn))]
        public ImpostoCofinsBase Cofins { get; set; }
    }

    public abstract class ImpostoCofinsBase
    {
        [XmlElement("CST")] public string Cst { get; set; }
    }

    public class ImpostoCofinsAliq : ImpostoCofinsBase
    {
        [XmlElement("vBC")] public decimal VBc { get; set; }
        [XmlElement("pCOFINS")] public decimal PCofins { get; set; }
        [XmlElement("vCOFINS")] public decimal VCofins { get; set; }
    }

    public class ImpostoCofinsNt : ImpostoCofinsBase { }

    public class ImpostoCofinsSn : ImpostoCofinsBase { }

    public class CFeTotal
    {
        [XmlElement("vCFe")] public decimal VCFe { get; set; }
        [XmlElement("vCFeLei12741")] public decimal VCFeLei12741 { get; set; }

        public bool ShouldSerializeVCFe() => VCFe > 0;
    }

    public class CFePgto
    {
        [XmlElement("MP")] public DFeCollection<CFePagto> Pagamentos { get; set; } = new DFeCollection<CFePagto>();
        [XmlElement("vTroco")] public decimal VTroco { get; set; }

        public bool ShouldSerializeVTroco() => VTroco > 0;
    }

    public class CFePagto
    {
        [XmlElement("cMP")] public CodigoMP CMp { get; set; }
        [XmlElement("vMP")] public decimal VMp { get; set; }
    }

    public class CFeInfAdic
    {
        [XmlElement("infCpl")] public string InfCpl { get; set; }
    }

    /// <summary>Cancellation of the last sale (CF-e de cancelamento).</summary>
    [XmlRoot("CFeCanc")]
    public class CFeCanc : DFeDocument<CFeCanc>
    {
        [XmlElement("infCFe")] public InfCFeCanc InfCFe { get; set; } = new InfCFeCanc();
    }

    public class InfCFeCanc
    {
        [XmlAttribute("Id")] public string Id { get; set; }
        [XmlAttribute("chCanc")] public string ChCanc { get; set; }
        [XmlElement("ide")] public CFeIde Ide { get; set; } = new CFeIde();
        [XmlElement("emit")] public CFeEmit Emit { get; set; } = new CFeEmit();
        [XmlElement("dest")] public CFeDest Dest { get; set; } = new CFeDest();
        [XmlElement("total")] public CFeTotal Total { get; set; } = new CFeTotal();
    }
}
