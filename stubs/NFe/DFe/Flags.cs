// Stand-in for the NF-e library (DFe.Classes.*): the shared enums of the fiscal documents, with the
// codes of the public NF-e layout.
using System.Xml.Serialization;

namespace DFe.Classes.Entidades
{
    /// <summary>UF, serialized as its IBGE code (cUF).</summary>
    public enum Estado
    {
        [XmlEnum("12")] AC = 12, [XmlEnum("27")] AL = 27, [XmlEnum("16")] AP = 16, [XmlEnum("13")] AM = 13,
        [XmlEnum("29")] BA = 29, [XmlEnum("23")] CE = 23, [XmlEnum("53")] DF = 53, [XmlEnum("32")] ES = 32,
        [XmlEnum("52")] GO = 52, [XmlEnum("21")] MA = 21, [XmlEnum("51")] MT = 51, [XmlEnum("50")] MS = 50,
        [XmlEnum("31")] MG = 31, [XmlEnum("15")] PA = 15, [XmlEnum("25")] PB = 25, [XmlEnum("41")] PR = 41,
        [XmlEnum("26")] PE = 26, [XmlEnum("22")] PI = 22, [XmlEnum("33")] RJ = 33, [XmlEnum("24")] RN = 24,
        [XmlEnum("43")] RS = 43, [XmlEnum("11")] RO = 11, [XmlEnum("14")] RR = 14, [XmlEnum("42")] SC = 42,
        [XmlEnum("35")] SP = 35, [XmlEnum("28")] SE = 28, [XmlEnum("17")] TO = 17, [XmlEnum("99")] EX = 99
    }
}

namespace DFe.Classes.Flags
{
    public enum TipoAmbiente
    {
        [XmlEnum("1")] Producao = 1,
        [XmlEnum("2")] Homologacao = 2
    }

    public enum ModeloDocumento
    {
        [XmlEnum("55")] NFe = 55,
        [XmlEnum("65")] NFCe = 65
    }

    public enum VersaoServico
    {
        [XmlEnum("4.00")] Versao400 = 400
    }
}

namespace DFe.Classes.Extensoes
{
    using DFe.Classes.Flags;

    public static class ExtVersaoServico
    {
        /// <summary>Layout version as written in the versao attributes, e.g. "4.00".</summary>
        public static string GetVersaoString(this VersaoServico versao)
        {
            return DFe.Utils.FuncoesXml.FormatarValor(versao);
        }
    }
}
