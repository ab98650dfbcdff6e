// Stand-in for the NF-e/CT-e library (CTe.Classes.*): the CT-e fields the program reads when it imports
// a transport document (cteProc or bare CTe), named as in the public CT-e layout.
using System;
using System.Xml;
using System.Xml.Serialization;

namespace CTe.Classes
{
    [XmlRoot("cteProc", Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class cteProc
    {
        [XmlAttribute] public string versao { get; set; }
        public CTe CTe { get; set; }
    }

    [XmlRoot("CTe", Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class CTe
    {
        public Informacoes.infCte infCte { get; set; }
        public XmlElement Signature { get; set; }
    }
}

namespace CTe.Classes.Informacoes
{
    /// <summary>
    /// Only the groups the import reads are here. The library's infCte also holds the sender,
    /// receiver, cargo and other groups, and their XML is skipped when read here.
    /// </summary>
    public class infCte
    {
        [XmlAttribute] public string versao { get; set; }
        [XmlAttribute] public string Id { get; set; }
        public ide ide { get; set; }
        public emit emit { get; set; }
        public vPrest vPrest { get; set; }
        public imp imp { get; set; }
    }

    public class ide
    {
        public int CFOP { get; set; }
        public int serie { get; set; }
        public long nCT { get; set; }
        public DateTimeOffset dhEmi { get; set; }
    }

    public class emit
    {
        public string CNPJ { get; set; }
        public string IE { get; set; }
        public string xNome { get; set; }
        public string xFant { get; set; }
        public enderEmit enderEmit { get; set; }
    }

    public class enderEmit
    {
        public string xLgr { get; set; }
        public string nro { get; set; }
        public string xCpl { get; set; }
        public string xBairro { get; set; }
        public long cMun { get; set; }
        public string xMun { get; set; }
        public long? CEP { get; set; }
        /// <summary>UF letters ("SP"), written as the UF element.</summary>
        [XmlElement("UF")] public string ProxyUF { get; set; }
        public string fone { get; set; }
    }

    public class vPrest
    {
        public decimal vTPrest { get; set; }
        public decimal vRec { get; set; }
    }

    public class imp
    {
        public Impostos.ICMS.ICMS ICMS { get; set; }
    }
}

namespace CTe.Classes.Informacoes.Tipos
{
    public enum CST { [XmlEnum("40")] ICMS40 = 40, [XmlEnum("41")] ICMS41 = 41, [XmlEnum("51")] ICMS51 = 51 }
}

namespace CTe.Classes.Informacoes.Impostos.ICMS
{
    /// <summary>ICMS group of the CT-e; holds one concrete group, written under its class name.</summary>
    public class ICMS
    {
        public ICMSBasico TipoICMS { get; set; }
    }

    public abstract class ICMSBasico { }

    public class ICMS00 : ICMSBasico
    {
        public decimal vBC { get; set; }
        public decimal pICMS { get; set; }
        public decimal vICMS { get; set; }
    }

    public class ICMS20 : ICMSBasico
    {
        public decimal pRedBC { get; set; }
        public decimal vBC { get; set; }
        public decimal pICMS { get; set; }
        public decimal vICMS { get; set; }
    }

    public class ICMS45 : ICMSBasico
    {
        public Tipos.CST CST { get; set; }
    }

    public class ICMS60 : ICMSBasico { }

    public class ICMS90 : ICMSBasico
    {
        public decimal vBC { get; set; }
        public decimal pICMS { get; set; }
        public decimal vICMS { get; set; }
    }

    public class ICMSSN : ICMSBasico { }
}
