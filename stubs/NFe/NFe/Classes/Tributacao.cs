// Stand-in for the NF-e library (NFe.Classes.Informacoes.Detalhe.Tributacao.*): the tax groups of an
// item (ICMS, IPI, II, ISSQN, PIS, COFINS, ICMS for the destination UF, IBS/CBS) with the codes of the
// public NF-e 4.00 layout.
using System.Xml.Serialization;
using DFe.Utils;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Federal;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Municipal;

namespace NFe.Classes.Informacoes.Detalhe.Tributacao
{
    public class imposto
    {
        public decimal? vTotTrib { get; set; }
        public ICMS ICMS { get; set; }
        public IPI IPI { get; set; }
        public II II { get; set; }
        public ISSQN ISSQN { get; set; }
        public PIS PIS { get; set; }
        public PISST PISST { get; set; }
        public COFINS COFINS { get; set; }
        public COFINSST COFINSST { get; set; }
        public ICMSUFDest ICMSUFDest { get; set; }
        public IBSCBS IBSCBS { get; set; }
    }

    /// <summary>ICMS group; holds one concrete ICMS group (ICMS00, ICMSSN102...).</summary>
    public class ICMS
    {
        /// <summary>
        /// The property carries no XmlElement mapping for the concrete groups in this stub. The
        /// library names each group on it (ICMS00, ICMSSN102 and the others) for XmlSerializer.
        /// Without that mapping, a plain XmlSerializer throws on any concrete group it is given
        /// here.
        /// </summary>
        public ICMSBasico TipoICMS { get; set; }
    }

    [FormatoNumero("000")]
    public enum CSTIBSCBS
    {
    }

    public class IBSCBS
    {
        public CSTIBSCBS CST { get; set; }
        public string cClassTrib { get; set; }
        public int? indDoacao { get; set; }
        public gIBSCBS gIBSCBS { get; set; }
        public gIBSCBSMono gIBSCBSMono { get; set; }
    }

    public class gIBSCBS
    {
        public decimal vBC { get; set; }
        public gIBSUF gIBSUF { get; set; }
        public gIBSMun gIBSMun { get; set; }
        public decimal? vIBS { get; set; }
        public gCBS gCBS { get; set; }
    }

    public class gIBSUF
    {
        public decimal? pIBSUF { get; set; }
        public gDif gDif { get; set; }
        public gRed gRed { get; set; }
        public decimal? vIBSUF { get; set; }
    }

    public class gIBSMun
    {
        public decimal? pIBSMun { get; set; }
        public gDif gDif { get; set; }
        public gRed gRed { get; set; }
        public decimal? vIBSMun { get; set; }
    }

    public class gCBS
    {
        public decimal? pCBS { get; set; }
        public gDif gDif { get; set; }
        public gRed gRed { get; set; }
        public decimal? vCBS { get; set; }
    }

    public class gDif
    {
        public decimal? pDif { get; set; }
        public decimal? vDif { get; set; }
    }

    public class gRed
    {
        public decimal? pRedAliq { get; set; }
        public decimal? pAliqEfet { get; set; }
    }

    public class gIBSCBSMono
    {
        public gMonoPadrao gMonoPadrao { get; set; }
        public gMonoReten gMonoReten { get; set; }
        public gMonoRet gMonoRet { get; set; }
        public decimal? vTotIBSMonoItem { get; set; }
        public decimal? vTotCBSMonoItem { get; set; }
    }

    public class gMonoPadrao
    {
        public decimal? qBCMono { get; set; }
        public decimal? adRemIBS { get; set; }
        public decimal? adRemCBS { get; set; }
        public decimal? vIBSMono { get; set; }
        public decimal? vCBSMono { get; set; }
    }

    public class gMonoReten
    {
        public decimal qBCMonoReten { get; set; }
        public decimal adRemIBSReten { get; set; }
        public decimal vIBSMonoReten { get; set; }
        public decimal adRemCBSReten { get; set; }
        public decimal vCBSMonoReten { get; set; }
    }

    public class gMonoRet
    {
        public decimal qBCMonoRet { get; set; }
        public decimal adRemIBSRet { get; set; }
        public decimal vIBSMonoRet { get; set; }
        public decimal adRemCBSRet { get; set; }
        public decimal vCBSMonoRet { get; set; }
    }
}

namespace NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos
{
    public enum OrigemMercadoria
    {
        [XmlEnum("0")] OmNacional = 0,
        [XmlEnum("1")] OmEstrangeiraImportacaoDireta = 1,
        [XmlEnum("2")] OmEstrangeiraAdquiridaBrasil = 2,
        [XmlEnum("3")] OmNacionalConteudoImportacaoSuperior40 = 3,
        [XmlEnum("4")] OmNacionalProcessosBasicos = 4,
        [XmlEnum("5")] OmNacionalConteudoImportacaoInferiorIgual40 = 5,
        [XmlEnum("6")] OmEstrangeiraImportacaoDiretaSemSimilar = 6,
        [XmlEnum("7")] OmEstrangeiraAdquiridaBrasilSemSimilar = 7,
        [XmlEnum("8")] OmNacionalConteudoImportacaoSuperior70 = 8
    }

    /// <summary>
    /// ICMS CST. The partition groups (10/90), the ST passed on (41) and the single-phase fuel group (61)
    /// carry the same code as the plain ones; the plain code comes first so reading "10" gives Cst10.
    /// </summary>
    public enum Csticms
    {
        [XmlEnum("00")] Cst00 = 0,
        [XmlEnum("10")] Cst10 = 10,
        [XmlEnum("10")] CstPart10 = 1010,
        [XmlEnum("20")] Cst20 = 20,
        [XmlEnum("30")] Cst30 = 30,
        [XmlEnum("40")] Cst40 = 40,
        [XmlEnum("41")] Cst41 = 41,
        [XmlEnum("41")] CstRep41 = 1041,
        [XmlEnum("50")] Cst50 = 50,
        [XmlEnum("51")] Cst51 = 51,
        [XmlEnum("60")] Cst60 = 60,
        [XmlEnum("61")] Cst61 = 61,
        [XmlEnum("70")] Cst70 = 70,
        [XmlEnum("90")] Cst90 = 90,
        [XmlEnum("90")] CstPart90 = 1090
    }

    public enum Csosnicms
    {
        [XmlEnum("101")] Csosn101 = 101, [XmlEnum("102")] Csosn102 = 102, [XmlEnum("103")] Csosn103 = 103,
        [XmlEnum("201")] Csosn201 = 201, [XmlEnum("202")] Csosn202 = 202, [XmlEnum("203")] Csosn203 = 203,
        [XmlEnum("300")] Csosn300 = 300, [XmlEnum("400")] Csosn400 = 400, [XmlEnum("500")] Csosn500 = 500,
        [XmlEnum("900")] Csosn900 = 900
    }

    public enum DeterminacaoBaseIcms
    {
        [XmlEnum("0")] DbiMargemValorAgregado = 0,
        [XmlEnum("1")] DbiPauta = 1,
        [XmlEnum("2")] DbiPrecoTabelado = 2,
        [XmlEnum("3")] DbiValorOperacao = 3
    }

    public enum DeterminacaoBaseIcmsSt
    {
        [XmlEnum("0")] DbisPrecoTabelado = 0,
        [XmlEnum("1")] DbisListaNegativa = 1,
        [XmlEnum("2")] DbisListaPositiva = 2,
        [XmlEnum("3")] DbisListaNeutra = 3,
        [XmlEnum("4")] DbisMargemValorAgregado = 4,
        [XmlEnum("5")] DbisPauta = 5,
        [XmlEnum("6")] DbisValordaOperacao = 6
    }

    public enum MotivoDesoneracaoIcms
    {
        [XmlEnum("1")] MdiTaxi = 1,
        [XmlEnum("2")] MdiDeficienteFisico = 2,
        [XmlEnum("3")] MdiProdutorAgropecuario = 3,
        [XmlEnum("4")] MdiFrotistaLocadora = 4,
        [XmlEnum("5")] MdiDiplomaticoConsular = 5,
        [XmlEnum("6")] MdiAmazoniaLivreComercio = 6,
        [XmlEnum("7")] MdiSuframa = 7,
        [XmlEnum("8")] MdiVendaOrgaosPublicos = 8,
        [XmlEnum("9")] MdiOutros = 9,
        [XmlEnum("10")] MdiDeficienteCondutor = 10,
        [XmlEnum("11")] MdiDeficienteNaoCondutor = 11,
        [XmlEnum("16")] MdiOlimpiadaRio2016 = 16,
        [XmlEnum("90")] MdiSolicitadoPeloFisco = 90
    }
}

namespace NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual
{
    /// <summary>A concrete ICMS group, written under its class name.</summary>
    public abstract class ICMSBasico
    {
        public OrigemMercadoria orig { get; set; }
    }

    public class ICMS00 : ICMSBasico
    {
        public Csticms CST { get; set; }
        public DeterminacaoBaseIcms modBC { get; set; }
        public decimal vBC { get; set; }
        public decimal pICMS { get; set; }
        public decimal vICMS { get; set; }
        public decimal? pFCP { get; set; }
        public decimal? vFCP { get; set; }
    }

    public class ICMS10 : ICMSBasico
    {
        public Csticms CST { get; set; }
        public DeterminacaoBaseIcms modBC { get; set; }
        public decimal vBC { get; set; }
        public decimal pICMS { get; set; }
        public decimal vICMS { get; set; }
        public decimal? vBCFCP { get; set; }
        public decimal? pFCP { get; set; }
        public decimal? vFCP { get; set; }
        public DeterminacaoBaseIcmsSt modBCST { get; set; }
        public decimal? pMVAST { get; set; }
        public decimal? pRedBCST { get; set; }
        public decimal vBCST { get; set; }
        public decimal pICMSST { get; set; }
        public decimal vICMSST { get; set; }
        public decimal? vBCFCPST { get; set; }
        public decimal? pFCPST { get; set; }
        public decimal? vFCPST { get; set; }
    }

    public class ICMS20 : ICMSBasico
    {
        public Csticms CST { get; set; }
        public DeterminacaoBaseIcms modBC { get; set; }
        public decimal pRedBC { get; set; }
        public decimal vBC { get; set; }
        public decimal pICMS { get; set; }
        public decimal vICMS { get; set; }
        public decimal? vBCFCP { get; set; }
        public decimal? pFCP { get; set; }
        public decimal? vFCP { get; set; }
        public decimal? vICMSDeson { get; set; }
        public MotivoDesoneracaoIcms? motDesICMS { get; set; }
    }

    public class ICMS30 : ICMSBasico
    {
        public Csticms CST { get; set; }
        public DeterminacaoBaseIcmsSt modBCST { get; set; }
        public decimal? pMVAST { get; set; }
        public decimal? pRedBCST { get; set; }
        public decimal vBCST { get; set; }
        public decimal pICMSST { get; set; }
        public decimal vICMSST { get; set; }
        public decimal? vBCFCPST { get; set; }
        public decimal? pFCPST { get; set; }
        public decimal? vFCPST { get; set; }
        public decimal? vICMSDeson { get; set; }
        public MotivoDesoneracaoIcms? motDesICMS { get; set; }
    }

    public class ICMS40 : ICMSBasico
    {
        public Csticms CST { get; set; }
        public decimal? vICMSDeson { get; set; }
        public MotivoDesoneracaoIcms? motDesICMS { get; set; }
    }

    public class ICMS51 : ICMSBasico
    {
        public Csticms CST { get; set; }
        public DeterminacaoBaseIcms? modBC { get; set; }
        public decimal? pRedBC { get; set; }
        public decimal? vBC { get; set; }
        public decimal? pICMS { get; set; }
        public decimal? vICMSOp { get; set; }
        public decimal? pDif { get; set; }
        public decimal? vICMSDif { get; set; }
        public decimal? vICMS { get; set; }
        public decimal? vBCFCP { get; set; }
        public decimal? pFCP { get; set; }
        public decimal? vFCP { get; set; }
    }

    public class ICMS60 : ICMSBasico
    {
        public Csticms CST { get; set; }
        public decimal? vBCSTRet { get; set; }
        public decimal? pST { get; set; }
        public decimal? vICMSSubstituto { get; set; }
        public decimal? vICMSSTRet { get; set; }
        public decimal? vBCFCPSTRet { get; set; }
        public decimal? pFCPSTRet { get; set; }
        public decimal? vFCPSTRet { get; set; }
        public decimal? pRedBCEfet { get; set; }
        public decimal? vBCEfet { get; set; }
        public decimal? pICMSEfet { get; set; }
        public decimal? vICMSEfet { get; set; }
    }

    public class ICMS70 : ICMSBasico
    {
        public Csticms CST { get; set; }
        public DeterminacaoBaseIcms modBC { get; set; }
        public decimal pRedBC { get; set; }
        public decimal vBC { get; set; }
        public decimal pICMS { get; set; }
        public decimal vICMS { get; set; }
        public decimal? vBCFCP { get; set; }
        public decimal? pFCP { get; set; }
        public decimal? vFCP { get; set; }
        public DeterminacaoBaseIcmsSt modBCST { get; set; }
        public decimal? pMVAST { get; set; }
        public decimal? pRedBCST { get; set; }
        public decimal vBCST { get; set; }
        public decimal pICMSST { get; set; }
        public decimal vICMSST { get; set; }
        public decimal? vBCFCPST { get; set; }
        public decimal? pFCPST { get; set; }
        public decimal? vFCPST { get; set; }
        public decimal? vICMSDeson { get; set; }
        public MotivoDesoneracaoIcms? motDesICMS { get; set; }
    }

    public class ICMS90 : ICMSBasico
    {
        public Csticms CST { get; set; }
        public DeterminacaoBaseIcms? modBC { get; set; }
        public decimal? vBC { get; set; }
        public decimal? pRedBC { get; set; }
        public decimal? pICMS { get; set; }
        public decimal? vICMS { get; set; }
        public decimal? vBCFCP { get; set; }
        public decimal? pFCP { get; set; }
        public decimal? vFCP { get; set; }
        public DeterminacaoBaseIcmsSt? modBCST { get; set; }
        public decimal? pMVAST { get; set; }
        public decimal? pRedBCST { get; set; }
        public decimal? vBCST { get; set; }
        public decimal? pICMSST { get; set; }
        public decimal? vICMSST { get; set; }
        public decimal? vBCFCPST { get; set; }
        public decimal? pFCPST { get; set; }
        public decimal? vFCPST { get; set; }
        public decimal? vICMSDeson { get; set; }
        public MotivoDesoneracaoIcms? motDesICMS { get; set; }
    }

    public class ICMSSN101 : ICMSBasico
    {
        public Csosnicms CSOSN { get; set; }
        public decimal pCredSN { get; set; }
        public decimal vCredICMSSN { get; set; }
    }

    public class ICMSSN102 : ICMSBasico
    {
        public Csosnicms CSOSN { get; set; }
    }

    public class ICMSSN201 : ICMSBasico
    {
        public Csosnicms CSOSN { get; set; }
        public DeterminacaoBaseIcmsSt modBCST { get; set; }
        public decimal? pMVAST { get; set; }
        public decimal? pRedBCST { get; set; }
        public decimal vBCST { get; set; }
        public decimal pICMSST { get; set; }
        public decimal vICMSST { get; set; }
        public decimal? vBCFCPST { get; set; }
        public decimal? pFCPST { get; set; }
        public decimal? vFCPST { get; set; }
        public decimal pCredSN { get; set; }
        public decimal vCredICMSSN { get; set; }
    }

    public class ICMSSN202 : ICMSBasico
    {
        public Csosnicms CSOSN { get; set; }
        public DeterminacaoBaseIcmsSt modBCST { get; set; }
        public decimal? pMVAST { get; set; }
        public decimal? pRedBCST { get; set; }
        public decimal vBCST { get; set; }
        public decimal pICMSST { get; set; }
        public decimal vICMSST { get; set; }
        public decimal? vBCFCPST { get; set; }
        public decimal? pFCPST { get; set; }
        public decimal? vFCPST { get; set; }
    }

    public class ICMSSN500 : ICMSBasico
    {
        public Csosnicms CSOSN { get; set; }
        public decimal? vBCSTRet { get; set; }
        public decimal? pST { get; set; }
        public decimal? vICMSSubstituto { get; set; }
        public decimal? vICMSSTRet { get; set; }
        public decimal? vBCFCPSTRet { get; set; }
        public decimal? pFCPSTRet { get; set; }
        public decimal? vFCPSTRet { get; set; }
        public decimal? pRedBCEfet { get; set; }
        public decimal? vBCEfet { get; set; }
        public decimal? pICMSEfet { get; set; }
        public decimal? vICMSEfet { get; set; }
    }

    public class ICMSSN900 : ICMSBasico
    {
        public Csosnicms CSOSN { get; set; }
        public DeterminacaoBaseIcms? modBC { get; set; }
        public decimal? vBC { get; set; }
        public decimal? pRedBC { get; set; }
        public decimal? pICMS { get; set; }
        public decimal? vICMS { get; set; }
        public DeterminacaoBaseIcmsSt? modBCST { get; set; }
        public decimal? pMVAST { get; set; }
        public decimal? pRedBCST { get; set; }
        public decimal? vBCST { get; set; }
        public decimal? pICMSST { get; set; }
        public decimal? vICMSST { get; set; }
        public decimal? vBCFCPST { get; set; }
        public decimal? pFCPST { get; set; }
        public decimal? vFCPST { get; set; }
        public decimal? pCredSN { get; set; }
        public decimal? vCredICMSSN { get; set; }
    }

    /// <summary>ICMS shared with the destination UF (interstate sale to a final consumer).</summary>
    public class ICMSUFDest
    {
        public decimal vBCUFDest { get; set; }
        public decimal? vBCFCPUFDest { get; set; }
        public decimal? pFCPUFDest { get; set; }
        public decimal pICMSUFDest { get; set; }
        public decimal pICMSInter { get; set; }
        public decimal pICMSInterPart { get; set; }
        public decimal? vFCPUFDest { get; set; }
        public decimal vICMSUFDest { get; set; }
        public decimal vICMSUFRemet { get; set; }
    }
}

namespace NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos
{
    public enum CSTIPI
    {
        [XmlEnum("00")] ipi00 = 0, [XmlEnum("01")] ipi01 = 1, [XmlEnum("02")] ipi02 = 2, [XmlEnum("03")] ipi03 = 3,
        [XmlEnum("04")] ipi04 = 4, [XmlEnum("05")] ipi05 = 5, [XmlEnum("49")] ipi49 = 49, [XmlEnum("50")] ipi50 = 50,
        [XmlEnum("51")] ipi51 = 51, [XmlEnum("52")] ipi52 = 52, [XmlEnum("53")] ipi53 = 53, [XmlEnum("54")] ipi54 = 54,
        [XmlEnum("55")] ipi55 = 55, [XmlEnum("99")] ipi99 = 99
    }

    public enum CSTPIS
    {
        [XmlEnum("01")] Pis01 = 1, [XmlEnum("02")] Pis02 = 2, [XmlEnum("03")] Pis03 = 3, [XmlEnum("04")] Pis04 = 4,
        [XmlEnum("05")] Pis05 = 5, [XmlEnum("06")] Pis06 = 6, [XmlEnum("07")] Pis07 = 7, [XmlEnum("08")] Pis08 = 8,
        [XmlEnum("09")] Pis09 = 9, [XmlEnum("49")] Pis49 = 49, [XmlEnum("50")] Pis50 = 50, [XmlEnum("51")] Pis51 = 51,
        [XmlEnum("52")] Pis52 = 52, [XmlEnum("53")] Pis53 = 53, [XmlEnum("54")] Pis54 = 54, [XmlEnum("55")] Pis55 = 55,
        [XmlEnum("56")] Pis56 = 56, [XmlEnum("60")] Pis60 = 60, [XmlEnum("61")] Pis61 = 61, [XmlEnum("62")] Pis62 = 62,
        [XmlEnum("63")] Pis63 = 63, [XmlEnum("64")] Pis64 = 64, [XmlEnum("65")] Pis65 = 65, [XmlEnum("66")] Pis66 = 66,
        [XmlEnum("67")] Pis67 = 67, [XmlEnum("70")] Pis70 = 70, [XmlEnum("71")] Pis71 = 71, [XmlEnum("72")] Pis72 = 72,
        [XmlEnum("73")] Pis73 = 73, [XmlEnum("74")] Pis74 = 74, [XmlEnum("75")] Pis75 = 75, [XmlEnum("98")] Pis98 = 98,
        [XmlEnum("99")] Pis99 = 99
    }

    public enum CSTCOFINS
    {
        [XmlEnum("01")] Cofins01 = 1, [XmlEnum("02")] Cofins02 = 2, [XmlEnum("03")] Cofins03 = 3, [XmlEnum("04")] Cofins04 = 4,
        [XmlEnum("05")] Cofins05 = 5, [XmlEnum("06")] Cofins06 = 6, [XmlEnum("07")] Cofins07 = 7, [XmlEnum("08")] Cofins08 = 8,
        [XmlEnum("09")] Cofins09 = 9, [XmlEnum("49")] Cofins49 = 49, [XmlEnum("50")] Cofins50 = 50, [XmlEnum("51")] Cofins51 = 51,
        [XmlEnum("52")] Cofins52 = 52, [XmlEnum("53")] Cofins53 = 53, [XmlEnum("54")] Cofins54 = 54, [XmlEnum("55")] Cofins55 = 55,
        [XmlEnum("56")] Cofins56 = 56, [XmlEnum("60")] Cofins60 = 60, [XmlEnum("61")] Cofins61 = 61, [XmlEnum("62")] Cofins62 = 62,
        [XmlEnum("63")] Cofins63 = 63, [XmlEnum("64")] Cofins64 = 64, [XmlEnum("65")] Cofins65 = 65, [XmlEnum("66")] Cofins66 = 66,
        [XmlEnum("67")] Cofins67 = 67, [XmlEnum("70")] Cofins70 = 70, [XmlEnum("71")] Cofins71 = 71, [XmlEnum("72")] Cofins72 = 72,
        [XmlEnum("73")] Cofins73 = 73, [XmlEnum("74")] Cofins74 = 74, [XmlEnum("75")] Cofins75 = 75, [XmlEnum("98")] Cofins98 = 98,
        [XmlEnum("99")] Cofins99 = 99
    }
}

namespace NFe.Classes.Informacoes.Detalhe.Tributacao.Federal
{
    using Tipos;

    public class IPI
    {
        public string clEnq { get; set; }
        public string CNPJProd { get; set; }
        public string cSelo { get; set; }
        public int? qSelo { get; set; }
        public int cEnq { get; set; }
        public IPIBasico TipoIPI { get; set; }
    }

    public abstract class IPIBasico
    {
        public CSTIPI CST { get; set; }
    }

    public class IPITrib : IPIBasico
    {
        public decimal? vBC { get; set; }
        public decimal? pIPI { get; set; }
        public decimal? qUnid { get; set; }
        public decimal? vUnid { get; set; }
        public decimal? vIPI { get; set; }
    }

    public class IPINT : IPIBasico
    {
    }

    public class II
    {
        public decimal vBC { get; set; }
        public decimal vDespAdu { get; set; }
        public decimal vII { get; set; }
        public decimal vIOF { get; set; }
    }

    public class PIS
    {
        public PISBasico TipoPIS { get; set; }
    }

    public abstract class PISBasico
    {
        public CSTPIS CST { get; set; }
    }

    public class PISAliq : PISBasico
    {
        public decimal vBC { get; set; }
        public decimal pPIS { get; set; }
        public decimal vPIS { get; set; }
    }

    public class PISQtde : PISBasico
    {
        public decimal qBCProd { get; set; }
        public decimal vAliqProd { get; set; }
        public decimal vPIS { get; set; }
    }

    public class PISNT : PISBasico
    {
    }

    public class PISOutr : PISBasico
    {
        public decimal? vBC { get; set; }
        public decimal? pPIS { get; set; }
        public decimal? qBCProd { get; set; }
        public decimal? vAliqProd { get; set; }
        public decimal vPIS { get; set; }
    }

    public class PISST
    {
        public decimal? vBC { get; set; }
        public decimal? pPIS { get; set; }
        public decimal? qBCProd { get; set; }
        public decimal? vAliqProd { get; set; }
        public decimal? vPIS { get; set; }
    }

    public class COFINS
    {
        public COFINSBasico TipoCOFINS { get; set; }
    }

    public abstract class COFINSBasico
    {
        public CSTCOFINS CST { get; set; }
    }

    public class COFINSAliq : COFINSBasico
    {
        public decimal vBC { get; set; }
        public decimal pCOFINS { get; set; }
        public decimal vCOFINS { get; set; }
    }

    public class COFINSQtde : COFINSBasico
    {
        public decimal qBCProd { get; set; }
        public decimal vAliqProd { get; set; }
        public decimal vCOFINS { get; set; }
    }

    public class COFINSNT : COFINSBasico
    {
    }

    public class COFINSOutr : COFINSBasico
    {
        public decimal? vBC { get; set; }
        public decimal? pCOFINS { get; set; }
        public decimal? qBCProd { get; set; }
        public decimal? vAliqProd { get; set; }
        public decimal vCOFINS { get; set; }
    }

    public class COFINSST
    {
        public decimal? vBC { get; set; }
        public decimal? pCOFINS { get; set; }
        public decimal? qBCProd { get; set; }
        public decimal? vAliqProd { get; set; }
        public decimal? vCOFINS { get; set; }
    }
}

namespace NFe.Classes.Informacoes.Detalhe.Tributacao.Municipal
{
    public enum IndicadorISS
    {
        [XmlEnum("1")] iiExigivel = 1,
        [XmlEnum("2")] iiNaoIncidencia = 2,
        [XmlEnum("3")] iiIsencao = 3,
        [XmlEnum("4")] iiExportacao = 4,
        [XmlEnum("5")] iiImunidade = 5,
        [XmlEnum("6")] iiExigibilidadeSuspensaDecisaoJudicial = 6,
        [XmlEnum("7")] iiExigibilidadeSuspensaProcessoAdministrativo = 7
    }

    public enum indIncentivo { [XmlEnum("1")] iiSim = 1, [XmlEnum("2")] iiNao = 2 }

    public class ISSQN
    {
        public decimal vBC { get; set; }
        public decimal vAliq { get; set; }
        public decimal vISSQN { get; set; }
        public long cMunFG { get; set; }
        public string cListServ { get; set; }
        public decimal? vDeducao { get; set; }
        public decimal? vOutro { get; set; }
        public decimal? vDescIncond { get; set; }
        public decimal? vDescCond { get; set; }
        public decimal? vISSRet { get; set; }
        public IndicadorISS? indISS { get; set; }
        public string cServico { get; set; }
        public long? cMun { get; set; }
        public int? cPais { get; set; }
        public string nProcesso { get; set; }
        public indIncentivo? indIncentivo { get; set; }
    }
}
