// Stand-in for the NF-e library (NFe.Classes.Informacoes.Total, Transporte, Cobranca, Pagamento): the
// totals, transport, billing and payment groups of the public NF-e 4.00 layout.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using NFe.Classes.Informacoes.Identificacao.Tipos;

namespace NFe.Classes.Informacoes.Total
{
    public enum RegTribISSQN
    {
        [XmlEnum("1")] RTISSMicroempresaMunicipal = 1,
        [XmlEnum("2")] RTISSEstimativa = 2,
        [XmlEnum("3")] RTISSSociedadeProfissionais = 3,
        [XmlEnum("4")] RTISSCooperativa = 4,
        [XmlEnum("5")] RTISSMEI = 5,
        [XmlEnum("6")] RTISSMEEPP = 6
    }

    public class total
    {
        public ICMSTot ICMSTot { get; set; }
        public ISSQNtot ISSQNtot { get; set; }
        public retTrib retTrib { get; set; }
        public IBSCBSTot IBSCBSTot { get; set; }
        public decimal? vNFTot { get; set; }
    }

    public class ICMSTot
    {
        public decimal vBC { get; set; }
        public decimal vICMS { get; set; }
        public decimal? vICMSDeson { get; set; }
        public decimal? vFCPUFDest { get; set; }
        public decimal? vICMSUFDest { get; set; }
        public decimal? vICMSUFRemet { get; set; }
        public decimal? vFCP { get; set; }
        public decimal vBCST { get; set; }
        public decimal vST { get; set; }
        public decimal? vFCPST { get; set; }
        public decimal? vFCPSTRet { get; set; }
        public decimal vProd { get; set; }
        public decimal vFrete { get; set; }
        public decimal vSeg { get; set; }
        public decimal vDesc { get; set; }
        public decimal vII { get; set; }
        public decimal vIPI { get; set; }
        public decimal? vIPIDevol { get; set; }
        public decimal vPIS { get; set; }
        public decimal vCOFINS { get; set; }
        public decimal vOutro { get; set; }
        public decimal vNF { get; set; }
        public decimal? vTotTrib { get; set; }
    }

    public class ISSQNtot
    {
        public decimal? vServ { get; set; }
        public decimal? vBC { get; set; }
        public decimal? vISS { get; set; }
        public decimal? vPIS { get; set; }
        public decimal? vCOFINS { get; set; }
        public string dCompet { get; set; }
        public decimal? vDeducao { get; set; }
        public decimal? vOutro { get; set; }
        public decimal? vDescIncond { get; set; }
        public decimal? vDescCond { get; set; }
        public decimal? vISSRet { get; set; }
        public RegTribISSQN? cRegTrib { get; set; }
    }

    public class retTrib
    {
        public decimal? vRetPIS { get; set; }
        public decimal? vRetCOFINS { get; set; }
        public decimal? vRetCSLL { get; set; }
        public decimal? vBCIRRF { get; set; }
        public decimal? vIRRF { get; set; }
        public decimal? vBCRetPrev { get; set; }
        public decimal? vRetPrev { get; set; }
    }

    public class IBSCBSTot
    {
        public decimal vBCIBSCBS { get; set; }
        public gIBSTotal gIBS { get; set; }
        public gCBSTotal gCBS { get; set; }
        public gMonoTotal gMono { get; set; }
    }

    public class gIBSTotal
    {
        public gIBSUFTotal gIBSUF { get; set; }
        public gIBSMunTotal gIBSMun { get; set; }
        public decimal? vIBS { get; set; }
    }

    public class gIBSUFTotal
    {
        public decimal? vDif { get; set; }
        public decimal? vIBSUF { get; set; }
    }

    public class gIBSMunTotal
    {
        public decimal? vDif { get; set; }
        public decimal? vIBSMun { get; set; }
    }

    public class gCBSTotal
    {
        public decimal vDif { get; set; }
        public decimal vCBS { get; set; }
    }

    public class gMonoTotal
    {
        public decimal vIBSMono { get; set; }
        public decimal vCBSMono { get; set; }
        public decimal vIBSMonoReten { get; set; }
        public decimal vCBSMonoReten { get; set; }
        public decimal vIBSMonoRet { get; set; }
        public decimal vCBSMonoRet { get; set; }
    }
}

namespace NFe.Classes.Informacoes.Transporte
{
    public enum ModalidadeFrete
    {
        [XmlEnum("0")] mfContaEmitenteOumfContaRemetente = 0,
        [XmlEnum("1")] mfContaDestinatario = 1,
        [XmlEnum("2")] mfContaTerceiros = 2,
        [XmlEnum("3")] mfProprioContaRemente = 3,
        [XmlEnum("4")] mfProprioContaDestinatario = 4,
        [XmlEnum("9")] mfSemFrete = 9
    }

    public class transp
    {
        public ModalidadeFrete? modFrete { get; set; }
        public transporta transporta { get; set; }
        public veicTransp veicTransp { get; set; }
        public List<vol> vol { get; set; }
    }

    public class transporta
    {
        public string CNPJ { get; set; }
        public string CPF { get; set; }
        public string xNome { get; set; }
        public string IE { get; set; }
        public string xEnder { get; set; }
        public string xMun { get; set; }
        public string UF { get; set; }
    }

    public class veicTransp
    {
        public string placa { get; set; }
        public string UF { get; set; }
        public string RNTC { get; set; }
    }

    public class vol
    {
        public int? qVol { get; set; }
        public string esp { get; set; }
        public string marca { get; set; }
        public string nVol { get; set; }
        public decimal? pesoL { get; set; }
        public decimal? pesoB { get; set; }
        public List<lacres> lacres { get; set; }
    }

    public class lacres
    {
        public string nLacre { get; set; }
    }
}

namespace NFe.Classes.Informacoes.Cobranca
{
    public class cobr
    {
        public fat fat { get; set; }
        public List<dup> dup { get; set; }
    }

    public class fat
    {
        public string nFat { get; set; }
        public decimal? vOrig { get; set; }
        public decimal? vDesc { get; set; }
        public decimal? vLiq { get; set; }
    }

    public class dup
    {
        public string nDup { get; set; }
        public DateTime? dVenc { get; set; }
        public decimal vDup { get; set; }
    }

    /// <summary>Installment type named by a collection alias of the callers.</summary>
    public class Duplicata
    {
    }
}

namespace NFe.Classes.Informacoes.Pagamento
{
    /// <summary>
    /// This stub has no members for the layout's payment codes 16 to 19, which the library names.
    /// If a document carries one of those tPag codes, XmlSerializer cannot read it and throws
    /// InvalidOperationException.
    /// </summary>
    public enum FormaPagamento
    {
        [XmlEnum("01")] fpDinheiro = 1,
        [XmlEnum("02")] fpCheque = 2,
        [XmlEnum("03")] fpCartaoCredito = 3,
        [XmlEnum("04")] fpCartaoDebito = 4,
        [XmlEnum("05")] fpCreditoEmLoja = 5,
        [XmlEnum("10")] fpValeAlimentacao = 10,
        [XmlEnum("11")] fpValeRefeicao = 11,
        [XmlEnum("12")] fpValePresente = 12,
        [XmlEnum("13")] fpValeCombustivel = 13,
        [XmlEnum("14")] fpDuplicataMercantil = 14,
        [XmlEnum("15")] fpBoletoBancario = 15,
        [XmlEnum("90")] fpSemPagamento = 90,
        [XmlEnum("99")] fpOutro = 99
    }

    public enum BandeiraCartao
    {
        [XmlEnum("01")] bcVisa = 1,
        [XmlEnum("02")] bcMasterCard = 2,
        [XmlEnum("03")] bcAmericanExpress = 3,
        [XmlEnum("04")] bcSorocred = 4,
        [XmlEnum("05")] bcDinersClub = 5,
        [XmlEnum("06")] bcElo = 6,
        [XmlEnum("07")] bcHipercard = 7,
        [XmlEnum("08")] bcAura = 8,
        [XmlEnum("09")] bcCabal = 9,
        [XmlEnum("99")] bcOutros = 99
    }

    public enum TipoIntegracaoPagamento { [XmlEnum("1")] TipIntegradoAutomacao = 1, [XmlEnum("2")] TipNaoIntegrado = 2 }

    public class pag
    {
        /// <summary>Payment form of the group, from layouts before 4.00 (4.00 carries it in detPag).</summary>
        public FormaPagamento? tPag { get; set; }
        public List<detPag> detPag { get; set; }
        public decimal? vTroco { get; set; }
    }

    public class detPag
    {
        public IndicadorPagamentoDetalhePagamento? indPag { get; set; }
        public FormaPagamento tPag { get; set; }
        public string xPag { get; set; }
        public decimal vPag { get; set; }
        public card card { get; set; }
    }

    public class card
    {
        public TipoIntegracaoPagamento? tpIntegra { get; set; }
        public string CNPJ { get; set; }
        public BandeiraCartao? tBand { get; set; }
        public string cAut { get; set; }
    }
}
