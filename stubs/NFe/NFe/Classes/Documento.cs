// Stand-in for the NF-e library (NFe.Classes.*): the NF-e / NFC-e document, its header groups and the
// authorized process (nfeProc). Element names follow the public NF-e 4.00 layout.
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using DFe.Classes.Entidades;
using DFe.Classes.Flags;
using DFe.Utils;

namespace NFe.Classes
{
    internal static class Ns
    {
        public const string NFe = "http://www.portalfiscal.inf.br/nfe";
    }

    [XmlRoot("NFe", Namespace = Ns.NFe)]
    public class NFe
    {
        public Informacoes.infNFe infNFe { get; set; }
        public infNFeSupl infNFeSupl { get; set; }
        public XmlElement Signature { get; set; }
    }

    public class infNFeSupl
    {
        public string qrCode { get; set; }
        public string urlChave { get; set; }
    }

    [XmlRoot("nfeProc", Namespace = Ns.NFe)]
    public class nfeProc
    {
        [XmlAttribute] public string versao { get; set; }
        public NFe NFe { get; set; }
        public Protocolo.protNFe protNFe { get; set; }

        /// <summary>Reads an nfeProc from its XML.</summary>
        public nfeProc CarregarDeXmlString(string xml)
        {
            return xml.XmlStringParaClasse<nfeProc>();
        }
    }

    /// <summary>Referenced document (named by a collection alias of the callers).</summary>
    public class NFeReferenciada
    {
    }
}

namespace NFe.Classes.Informacoes
{
    public class infNFe
    {
        [XmlAttribute] public string versao { get; set; }
        [XmlAttribute] public string Id { get; set; }
        public Identificacao.ide ide { get; set; }
        public Emitente.emit emit { get; set; }
        public Destinatario.dest dest { get; set; }
        public retirada retirada { get; set; }
        public entrega entrega { get; set; }
        public List<Detalhe.det> det { get; set; }
        public Total.total total { get; set; }
        public Transporte.transp transp { get; set; }
        public Cobranca.cobr cobr { get; set; }
        public List<Pagamento.pag> pag { get; set; }
        public Observacoes.infAdic infAdic { get; set; }
        public exporta exporta { get; set; }
        public compra compra { get; set; }
        public Shared.NFe.Classes.Informacoes.InfRespTec.infRespTec infRespTec { get; set; }
    }

    /// <summary>Pickup and delivery places share the same fields.</summary>
    public abstract class localEntregaRetirada
    {
        public string CNPJ { get; set; }
        public string CPF { get; set; }
        public string xNome { get; set; }
        public string xLgr { get; set; }
        public string nro { get; set; }
        public string xCpl { get; set; }
        public string xBairro { get; set; }
        public long cMun { get; set; }
        public string xMun { get; set; }
        public string UF { get; set; }
        public long? CEP { get; set; }
        public int? cPais { get; set; }
        public string xPais { get; set; }
        public string fone { get; set; }
        public string email { get; set; }
        public string IE { get; set; }
    }

    public class retirada : localEntregaRetirada { }

    public class entrega : localEntregaRetirada { }

    public class exporta
    {
        public string UFSaidaPais { get; set; }
        public string xLocExporta { get; set; }
        public string xLocDespacho { get; set; }
    }

    public class compra
    {
        public string xNEmp { get; set; }
        public string xPed { get; set; }
        public string xCont { get; set; }
    }
}

namespace NFe.Classes.Informacoes.Identificacao.Tipos
{
    public enum TipoNFe { [XmlEnum("0")] tnEntrada = 0, [XmlEnum("1")] tnSaida = 1 }

    public enum TipoEmissao
    {
        [XmlEnum("1")] teNormal = 1,
        [XmlEnum("2")] teFSIA = 2,
        [XmlEnum("3")] teSCAN = 3,
        [XmlEnum("4")] teEPEC = 4,
        [XmlEnum("5")] teFSDA = 5,
        [XmlEnum("6")] teSVCAN = 6,
        [XmlEnum("7")] teSVCRS = 7,
        [XmlEnum("9")] teOffLine = 9
    }

    public enum FinalidadeNFe
    {
        [XmlEnum("1")] fnNormal = 1,
        [XmlEnum("2")] fnComplementar = 2,
        [XmlEnum("3")] fnAjuste = 3,
        [XmlEnum("4")] fnDevolucao = 4
    }

    public enum ConsumidorFinal { [XmlEnum("0")] cfNao = 0, [XmlEnum("1")] cfConsumidorFinal = 1 }

    public enum PresencaComprador
    {
        [XmlEnum("0")] pcNao = 0,
        [XmlEnum("1")] pcPresencial = 1,
        [XmlEnum("2")] pcInternet = 2,
        [XmlEnum("3")] pcTeleatendimento = 3,
        [XmlEnum("4")] pcEntregaDomicilio = 4,
        [XmlEnum("5")] pcPresencialForaEstabelecimento = 5,
        [XmlEnum("9")] pcOutros = 9
    }

    public enum DestinoOperacao
    {
        [XmlEnum("1")] Interna = 1,
        [XmlEnum("2")] Interestadual = 2,
        [XmlEnum("3")] ExportaçãoOuComplementoDeICMS = 3
    }

    /// <summary>
    /// Only codes 2 and 4 are declared, while the layout's tpImp runs from 0 to 5. Other codes read
    /// from XML become undefined values, and they are written back as their numbers.
    /// </summary>
    public enum TipoImpressao { [XmlEnum("2")] tiPaisagem = 2, [XmlEnum("4")] tiNFCe = 4 }

    /// <summary>
    /// Only code 0 is declared, while the layout's procEmi takes 0 to 3. The default value of the
    /// enum is this member.
    /// </summary>
    public enum ProcessoEmissao { [XmlEnum("0")] peAplicativoContribuinte = 0 }

    public enum IndicadorPagamentoDetalhePagamento { [XmlEnum("0")] ipDetPgVista = 0, [XmlEnum("1")] ipDetPgPrazo = 1 }

    public enum refMod { [XmlEnum("01")] Item1 = 1, [XmlEnum("02")] Item2 = 2 }
}

namespace NFe.Classes.Informacoes.Identificacao
{
    using Tipos;

    public class ide
    {
        public Estado cUF { get; set; }
        public string cNF { get; set; }
        public string natOp { get; set; }
        /// <summary>Payment indicator of older layouts; not written when null.</summary>
        public int? indPag { get; set; }
        public ModeloDocumento mod { get; set; }
        public int serie { get; set; }
        public long nNF { get; set; }
        public DateTimeOffset dhEmi { get; set; }
        public DateTimeOffset? dhSaiEnt { get; set; }
        public TipoNFe tpNF { get; set; }
        public DestinoOperacao? idDest { get; set; }
        public long cMunFG { get; set; }
        public TipoImpressao tpImp { get; set; }
        public TipoEmissao tpEmis { get; set; }
        public int cDV { get; set; }
        public TipoAmbiente tpAmb { get; set; }
        public FinalidadeNFe finNFe { get; set; }
        public ConsumidorFinal? indFinal { get; set; }
        public PresencaComprador? indPres { get; set; }
        public ProcessoEmissao procEmi { get; set; }
        public string verProc { get; set; }
        /// <summary>Contingency time; DateTimeOffset.MinValue means none and is not written.</summary>
        public DateTimeOffset? dhCont { get; set; }
        public string xJust { get; set; }
        public List<NFref> NFref { get; set; }
    }

    public class NFref
    {
        public string refNFe { get; set; }
        public refNF refNF { get; set; }
        public refNFP refNFP { get; set; }
        public string refCTe { get; set; }
        public refECF refECF { get; set; }
    }

    public class refNF
    {
        public Estado cUF { get; set; }
        public string AAMM { get; set; }
        public string CNPJ { get; set; }
        public refMod mod { get; set; }
        public int serie { get; set; }
        public int nNF { get; set; }
    }

    public class refNFP
    {
        public Estado cUF { get; set; }
        public string AAMM { get; set; }
        public string CNPJ { get; set; }
        public string CPF { get; set; }
        public string IE { get; set; }
        public string mod { get; set; }
        public int serie { get; set; }
        public int nNF { get; set; }
    }

    public class refECF
    {
        public string mod { get; set; }
        public int nECF { get; set; }
        public int nCOO { get; set; }
    }
}

namespace NFe.Classes.Informacoes.Emitente
{
    /// <summary>
    /// Code 2 of the layout's CRT (Simples Nacional above the gross revenue sublimit) has no member
    /// here. A 2 read from XML becomes an undefined value, and it is written back as "2".
    /// </summary>
    public enum CRT { [XmlEnum("1")] SimplesNacional = 1, [XmlEnum("3")] RegimeNormal = 3 }

    public class emit
    {
        public string CNPJ { get; set; }
        public string CPF { get; set; }
        public string xNome { get; set; }
        public string xFant { get; set; }
        public enderEmit enderEmit { get; set; }
        public string IE { get; set; }
        public string IEST { get; set; }
        public string IM { get; set; }
        public string CNAE { get; set; }
        public CRT CRT { get; set; }
    }

    public class enderEmit
    {
        public string xLgr { get; set; }
        public string nro { get; set; }
        public string xCpl { get; set; }
        public string xBairro { get; set; }
        public long cMun { get; set; }
        public string xMun { get; set; }
        [XmlIgnore] public Estado UF { get; set; }
        /// <summary>UF as its letters ("SP"), the form written in the XML.</summary>
        [XmlElement("UF")]
        public string ProxyUF
        {
            get => UF.ToString();
            set => UF = (Estado)Enum.Parse(typeof(Estado), value);
        }
        public string CEP { get; set; }
        public int? cPais { get; set; }
        public string xPais { get; set; }
        public long? fone { get; set; }
    }
}

namespace NFe.Classes.Informacoes.Destinatario
{
    public enum indIEDest { [XmlEnum("1")] ContribuinteICMS = 1, [XmlEnum("2")] Isento = 2, [XmlEnum("9")] NaoContribuinte = 9 }

    public class dest
    {
        public dest() { }

        /// <summary>The 4.00 layout is the only one this stand-in writes, so the version only documents the caller's intent.</summary>
        public dest(VersaoServico versao) { }

        public string CNPJ { get; set; }
        public string CPF { get; set; }
        public string xNome { get; set; }
        public enderDest enderDest { get; set; }
        public indIEDest? indIEDest { get; set; }
        public string IE { get; set; }
        public string email { get; set; }
    }

    public class enderDest
    {
        public string xLgr { get; set; }
        public string nro { get; set; }
        public string xCpl { get; set; }
        public string xBairro { get; set; }
        public long cMun { get; set; }
        public string xMun { get; set; }
        public string UF { get; set; }
        public string CEP { get; set; }
        public int? cPais { get; set; }
        public string xPais { get; set; }
        public long? fone { get; set; }
    }
}

namespace NFe.Classes.Informacoes.Observacoes
{
    public class infAdic
    {
        public string infAdFisco { get; set; }
        public string infCpl { get; set; }
    }
}

namespace Shared.NFe.Classes.Informacoes.InfRespTec
{
    public class infRespTec
    {
        public string CNPJ { get; set; }
        public string xContato { get; set; }
        public string email { get; set; }
        public string fone { get; set; }
    }
}
