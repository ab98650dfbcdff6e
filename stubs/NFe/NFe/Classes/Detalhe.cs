// Stand-in for the NF-e library (NFe.Classes.Informacoes.Detalhe.*): the item group (det/prod) of the
// public NF-e 4.00 layout with its specific-product, import and export groups.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using NFe.Classes.Informacoes.Detalhe.Tributacao;

namespace NFe.Classes.Informacoes.Detalhe
{
    public class det
    {
        [XmlAttribute] public int nItem { get; set; }
        public prod prod { get; set; }
        public imposto imposto { get; set; }
        public impostoDevol impostoDevol { get; set; }
        public string infAdProd { get; set; }
    }

    /// <summary>Item type named by a collection alias of the callers.</summary>
    public class Det
    {
    }

    public class prod
    {
        public string cProd { get; set; }
        public string cEAN { get; set; }
        public string xProd { get; set; }
        public string NCM { get; set; }
        public List<string> NVE { get; set; }
        public string CEST { get; set; }
        public indEscala? indEscala { get; set; }
        public string CNPJFab { get; set; }
        public string cBenef { get; set; }
        public string EXTIPI { get; set; }
        public int CFOP { get; set; }
        public string uCom { get; set; }
        public decimal qCom { get; set; }
        public decimal vUnCom { get; set; }
        public decimal vProd { get; set; }
        public string cEANTrib { get; set; }
        public string uTrib { get; set; }
        public decimal qTrib { get; set; }
        public decimal vUnTrib { get; set; }
        public decimal? vFrete { get; set; }
        public decimal? vSeg { get; set; }
        public decimal? vDesc { get; set; }
        public decimal? vOutro { get; set; }
        public IndicadorTotal indTot { get; set; }
        public List<DeclaracaoImportacao.DI> DI { get; set; }
        public List<Exportacao.detExport> detExport { get; set; }
        public string xPed { get; set; }
        public int? nItemPed { get; set; }
        public string nFCI { get; set; }
        public List<rastro> rastro { get; set; }
        public List<ProdEspecifico.ProdutoEspecifico> ProdutoEspecifico { get; set; }
        public string nRECOPI { get; set; }
    }

    /// <summary>
    /// Only N is declared, while the layout's indEscala also takes S. Reading S finds no [XmlEnum]
    /// code and no number, so the read falls to Enum.Parse and throws.
    /// </summary>
    public enum indEscala { [XmlEnum("N")] N }

    /// <summary>
    /// Only code 1 is declared, while the layout's indTot also takes 0, meaning the item value is
    /// not added to the total. A 0 read from XML becomes an undefined value. A prod left at its
    /// default indTot is written as 0.
    /// </summary>
    public enum IndicadorTotal { [XmlEnum("1")] ValorDoItemCompoeTotalNF = 1 }

    public class rastro
    {
        public string nLote { get; set; }
        public decimal qLote { get; set; }
        public DateTime dFab { get; set; }
        public DateTime dVal { get; set; }
        public string cAgreg { get; set; }
    }

    public class impostoDevol
    {
        public decimal pDevol { get; set; }
        public IPIDevolvido IPI { get; set; }
    }

    public class IPIDevolvido
    {
        public decimal vIPIDevol { get; set; }
    }

    public enum TipoTransporteInternacional
    {
        [XmlEnum("1")] Maritima = 1,
        [XmlEnum("2")] Fluvial = 2,
        [XmlEnum("3")] Lacustre = 3,
        [XmlEnum("4")] Aerea = 4,
        [XmlEnum("5")] Postal = 5,
        [XmlEnum("6")] Ferroviaria = 6,
        [XmlEnum("7")] Rodoviaria = 7,
        [XmlEnum("8")] CondutoRedeTransmissao = 8,
        [XmlEnum("9")] MeiosProprios = 9,
        [XmlEnum("10")] EntradaSaidaFicta = 10,
        [XmlEnum("11")] Courier = 11,
        [XmlEnum("12")] Handcarry = 12
    }

    public enum TipoIntermediacao { [XmlEnum("1")] ContaPropria = 1, [XmlEnum("2")] ContaeOrdem = 2, [XmlEnum("3")] PorEncomenda = 3 }

    public enum TipoArma { [XmlEnum("0")] UsoPermitido = 0, [XmlEnum("1")] UsoRestrito = 1 }

    public enum TipoOperacao
    {
        [XmlEnum("0")] Outros = 0,
        [XmlEnum("1")] VendaConcessionaria = 1,
        [XmlEnum("2")] FaturamentoDireto = 2,
        [XmlEnum("3")] VendaDireta = 3
    }

    public enum CondicaoVin { [XmlEnum("R")] Remarcado, [XmlEnum("N")] Normal }

    public enum CondicaoVeiculo { [XmlEnum("1")] Acabado = 1, [XmlEnum("2")] Inacabado = 2, [XmlEnum("3")] SemiAcabado = 3 }

    public enum TipoRestricao
    {
        [XmlEnum("0")] NaoHa = 0,
        [XmlEnum("1")] AlienacaoFiduciaria = 1,
        [XmlEnum("2")] ArrendamentoMercantil = 2,
        [XmlEnum("3")] ReservaDeDominio = 3,
        [XmlEnum("4")] PenhorDeVeiculos = 4,
        [XmlEnum("9")] Outras = 9
    }
}

namespace NFe.Classes.Informacoes.Detalhe.DeclaracaoImportacao
{
    public class DI
    {
        public string nDI { get; set; }
        public DateTime dDI { get; set; }
        public string xLocDesemb { get; set; }
        public string UFDesemb { get; set; }
        public DateTime dDesemb { get; set; }
        public TipoTransporteInternacional tpViaTransp { get; set; }
        public decimal? vAFRMM { get; set; }
        public TipoIntermediacao tpIntermedio { get; set; }
        public string CNPJ { get; set; }
        public string UFTerceiro { get; set; }
        public string cExportador { get; set; }
        public List<adi> adi { get; set; } = new List<adi>();
    }

    public class adi
    {
        public int nAdicao { get; set; }
        public int nSeqAdic { get; set; }
        public string cFabricante { get; set; }
        public decimal? vDescDI { get; set; }
        public string nDraw { get; set; }
    }
}

namespace NFe.Classes.Informacoes.Detalhe.Exportacao
{
    public class detExport
    {
        public string nDraw { get; set; }
        public exportInd exportInd { get; set; }
    }

    public class exportInd
    {
        public string nRE { get; set; }
        public string chNFe { get; set; }
        public decimal qExport { get; set; }
    }
}

namespace NFe.Classes.Informacoes.Detalhe.ProdEspecifico
{
    /// <summary>Specific product group; written under the name of its concrete class (veicProd, med, arma, comb).</summary>
    public abstract class ProdutoEspecifico
    {
    }

    public class veicProd : ProdutoEspecifico
    {
        public TipoOperacao tpOp { get; set; }
        public string chassi { get; set; }
        public string cCor { get; set; }
        public string xCor { get; set; }
        public string pot { get; set; }
        public string cilin { get; set; }
        public string pesoL { get; set; }
        public string pesoB { get; set; }
        public string nSerie { get; set; }
        public string tpComb { get; set; }
        public string nMotor { get; set; }
        public string CMT { get; set; }
        public string dist { get; set; }
        public int anoMod { get; set; }
        public int anoFab { get; set; }
        public string tpPint { get; set; }
        public string tpVeic { get; set; }
        public int espVeic { get; set; }
        public CondicaoVin VIN { get; set; }
        public CondicaoVeiculo condVeic { get; set; }
        public string cMod { get; set; }
        public string cCorDENATRAN { get; set; }
        public int lota { get; set; }
        public TipoRestricao tpRest { get; set; }
    }

    public class med : ProdutoEspecifico
    {
        public string cProdANVISA { get; set; }
        public string xMotivoIsencao { get; set; }
        public string nLote { get; set; }
        public decimal? qLote { get; set; }
        public DateTime? dFab { get; set; }
        public DateTime? dVal { get; set; }
        public decimal vPMC { get; set; }
    }

    public class arma : ProdutoEspecifico
    {
        public TipoArma tpArma { get; set; }
        public string nSerie { get; set; }
        public string nCano { get; set; }
        public string descr { get; set; }
    }

    public class comb : ProdutoEspecifico
    {
        public string cProdANP { get; set; }
        public string descANP { get; set; }
        public decimal? pGLP { get; set; }
        public decimal? pGNn { get; set; }
        public decimal? pGNi { get; set; }
        public decimal? vPart { get; set; }
        public decimal? pMixGN { get; set; }
        public string CODIF { get; set; }
        public decimal? qTemp { get; set; }
        public string UFCons { get; set; }
        public CIDE CIDE { get; set; }
        public encerrante encerrante { get; set; }
    }

    public class CIDE
    {
        public decimal qBCProd { get; set; }
        public decimal vAliqProd { get; set; }
        public decimal vCIDE { get; set; }
    }

    public class encerrante
    {
        public int nBico { get; set; }
        public int? nBomba { get; set; }
        public int nTanque { get; set; }
        public decimal vEncIni { get; set; }
        public decimal vEncFin { get; set; }
    }
}
