// Stand-in for the NF-e library (NFe.Classes.Protocolo, NFe.Classes.Servicos.*): the messages of the
// SEFAZ web services (authorization, receipt, consultation, events, number voiding, distribution by
// NSU) as the public NF-e 4.00 layout writes them.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Xml.Serialization;
using DFe.Classes.Entidades;
using DFe.Classes.Flags;

namespace NFe.Classes.Protocolo
{
    [XmlRoot("protNFe", Namespace = Ns.NFe)]
    public class protNFe
    {
        [XmlAttribute] public string versao { get; set; }
        public infProt infProt { get; set; }
    }

    public class infProt
    {
        [XmlAttribute] public string Id { get; set; }
        public TipoAmbiente tpAmb { get; set; }
        public string verAplic { get; set; }
        public string chNFe { get; set; }
        public DateTimeOffset dhRecbto { get; set; }
        public string nProt { get; set; }
        public string digVal { get; set; }
        public int cStat { get; set; }
        public string xMotivo { get; set; }
        public int? cMsg { get; set; }
        public string xMsg { get; set; }
    }
}

namespace NFe.Classes.Servicos.Tipos
{
    /// <summary>
    /// The library's enum also has services this stub leaves out, such as the service status query
    /// (NfeStatusServico), so this list covers only some of the library's web services.
    /// </summary>
    public enum ServicoNFe
    {
        NFeAutorizacao,
        NFeRetAutorizacao,
        NfeConsultaProtocolo,
        RecepcaoEvento,
        RecepcaoEventoManifestacaoDestinatario,
        NfeInutilizacao,
        NFeDistribuicaoDFe
    }

    public enum IndicadorSincronizacao { [XmlEnum("0")] Assincrono = 0, [XmlEnum("1")] Sincrono = 1 }

    /// <summary>Recipient's manifestation event code (tpEvento), passed as its number.</summary>
    public enum NFeTipoEvento
    {
    }
}

namespace NFe.Classes.Servicos.Enums
{
    public enum TipoEventoNFe
    {
        [XmlEnum("110110")] ECCe = 110110
    }
}

namespace NFe.Classes.Servicos.Autorizacao
{
    using Protocolo;
    using Tipos;

    [XmlRoot("enviNFe", Namespace = Ns.NFe)]
    public class enviNFe
    {
        [XmlAttribute] public string versao { get; set; }
        public string idLote { get; set; }
        public IndicadorSincronizacao indSinc { get; set; }
        public List<NFe> NFe { get; set; }
    }

    [XmlRoot("retEnviNFe", Namespace = Ns.NFe)]
    public class retEnviNFe
    {
        [XmlAttribute] public string versao { get; set; }
        public TipoAmbiente tpAmb { get; set; }
        public string verAplic { get; set; }
        public int cStat { get; set; }
        public string xMotivo { get; set; }
        public Estado cUF { get; set; }
        public DateTimeOffset dhRecbto { get; set; }
        public infRec infRec { get; set; }
        public protNFe protNFe { get; set; }
    }

    public class infRec
    {
        public string nRec { get; set; }
        public int tMed { get; set; }
    }

    [XmlRoot("consReciNFe", Namespace = Ns.NFe)]
    public class consReciNFe
    {
        [XmlAttribute] public string versao { get; set; }
        public TipoAmbiente tpAmb { get; set; }
        public string nRec { get; set; }
    }

    [XmlRoot("retConsReciNFe", Namespace = Ns.NFe)]
    public class retConsReciNFe
    {
        [XmlAttribute] public string versao { get; set; }
        public TipoAmbiente tpAmb { get; set; }
        public string verAplic { get; set; }
        public string nRec { get; set; }
        public int cStat { get; set; }
        public string xMotivo { get; set; }
        public Estado cUF { get; set; }
        public DateTimeOffset dhRecbto { get; set; }
        public List<protNFe> protNFe { get; set; }
    }
}

namespace NFe.Classes.Servicos.Consulta
{
    using Evento;
    using Protocolo;

    [XmlRoot("consSitNFe", Namespace = Ns.NFe)]
    public class consSitNFe
    {
        [XmlAttribute] public string versao { get; set; }
        public TipoAmbiente tpAmb { get; set; }
        public string xServ { get; set; } = "CONSULTAR";
        public string chNFe { get; set; }
    }

    [XmlRoot("retConsSitNFe", Namespace = Ns.NFe)]
    public class retConsSitNFe
    {
        [XmlAttribute] public string versao { get; set; }
        public TipoAmbiente tpAmb { get; set; }
        public string verAplic { get; set; }
        public int cStat { get; set; }
        public string xMotivo { get; set; }
        public Estado cUF { get; set; }
        public DateTimeOffset dhRecbto { get; set; }
        public string chNFe { get; set; }
        public protNFe protNFe { get; set; }
        public List<procEventoNFe> procEventoNFe { get; set; }
    }

    /// <summary>An event with the tax authority's answer.</summary>
    [XmlRoot("procEventoNFe", Namespace = Ns.NFe)]
    public class procEventoNFe
    {
        [XmlAttribute] public string versao { get; set; }
        public evento evento { get; set; }
        public retEvento retEvento { get; set; }
    }
}

namespace NFe.Classes.Servicos.Evento
{
    using Enums;

    [XmlRoot("envEvento", Namespace = Ns.NFe)]
    public class envEvento
    {
        [XmlAttribute] public string versao { get; set; }
        public int idLote { get; set; }
        public List<evento> evento { get; set; }
    }

    [XmlRoot("evento", Namespace = Ns.NFe)]
    public class evento
    {
        [XmlAttribute] public string versao { get; set; }
        public infEventoEnv infEvento { get; set; }
        public XmlElement Signature { get; set; }
    }

    public class infEventoEnv
    {
        [XmlAttribute] public string Id { get; set; }
        public Estado cOrgao { get; set; }
        public TipoAmbiente tpAmb { get; set; }
        public string CNPJ { get; set; }
        public string CPF { get; set; }
        public string chNFe { get; set; }
        public DateTimeOffset dhEvento { get; set; }
        public TipoEventoNFe tpEvento { get; set; }
        public int nSeqEvento { get; set; }
        public string verEvento { get; set; }
        public detEvento detEvento { get; set; }
    }

    public class detEvento
    {
        [XmlAttribute] public string versao { get; set; }
        public string descEvento { get; set; }
        public string nProt { get; set; }
        public string xJust { get; set; }
        public string xCorrecao { get; set; }
        public string xCondUso { get; set; }
    }

    [XmlRoot("retEnvEvento", Namespace = Ns.NFe)]
    public class retEnvEvento
    {
        [XmlAttribute] public string versao { get; set; }
        public int idLote { get; set; }
        public TipoAmbiente tpAmb { get; set; }
        public string verAplic { get; set; }
        public Estado cOrgao { get; set; }
        public int cStat { get; set; }
        public string xMotivo { get; set; }
        public List<retEvento> retEvento { get; set; }
    }

    [XmlRoot("retEvento", Namespace = Ns.NFe)]
    public class retEvento
    {
        [XmlAttribute] public string versao { get; set; }
        public infEventoRet infEvento { get; set; }
    }

    public class infEventoRet
    {
        [XmlAttribute] public string Id { get; set; }
        public TipoAmbiente tpAmb { get; set; }
        public string verAplic { get; set; }
        public Estado cOrgao { get; set; }
        public int cStat { get; set; }
        public string xMotivo { get; set; }
        public string chNFe { get; set; }
        public TipoEventoNFe? tpEvento { get; set; }
        public string xEvento { get; set; }
        public int? nSeqEvento { get; set; }
        public string CNPJDest { get; set; }
        public DateTimeOffset? dhRegEvento { get; set; }
        public string nProt { get; set; }
    }
}

namespace NFe.Classes.Servicos.Inutilizacao
{
    [XmlRoot("inutNFe", Namespace = Ns.NFe)]
    public class inutNFe
    {
        [XmlAttribute] public string versao { get; set; }
        public infInutEnv infInut { get; set; }
        public XmlElement Signature { get; set; }
    }

    public class infInutEnv
    {
        [XmlAttribute] public string Id { get; set; }
        public TipoAmbiente tpAmb { get; set; }
        public string xServ { get; set; } = "INUTILIZAR";
        public Estado cUF { get; set; }
        public int ano { get; set; }
        public string CNPJ { get; set; }
        public ModeloDocumento mod { get; set; }
        public int serie { get; set; }
        public int nNFIni { get; set; }
        public int nNFFin { get; set; }
        public string xJust { get; set; }
    }

    [XmlRoot("retInutNFe", Namespace = Ns.NFe)]
    public class retInutNFe
    {
        [XmlAttribute] public string versao { get; set; }
        public infInutRet infInut { get; set; }
    }

    public class infInutRet
    {
        [XmlAttribute] public string Id { get; set; }
        public TipoAmbiente tpAmb { get; set; }
        public string verAplic { get; set; }
        public int cStat { get; set; }
        public string xMotivo { get; set; }
        public Estado cUF { get; set; }
        public int? ano { get; set; }
        public string CNPJ { get; set; }
        public ModeloDocumento? mod { get; set; }
        public int? serie { get; set; }
        public int? nNFIni { get; set; }
        public int? nNFFin { get; set; }
        public DateTimeOffset? dhRecbto { get; set; }
        public string nProt { get; set; }
    }

    [XmlRoot("procInutNFe", Namespace = Ns.NFe)]
    public class procInutNFe
    {
        [XmlAttribute] public string versao { get; set; }
        public inutNFe inutNFe { get; set; }
        public retInutNFe retInutNFe { get; set; }
    }
}

namespace NFe.Classes.Servicos.DistribuicaoDFe
{
    [XmlRoot("distDFeInt", Namespace = Ns.NFe)]
    public class distDFeInt
    {
        [XmlAttribute] public string versao { get; set; }
        public TipoAmbiente tpAmb { get; set; }
        public Estado cUFAutor { get; set; }
        public string CNPJ { get; set; }
        public string CPF { get; set; }
        public distNSU distNSU { get; set; }
        public consNSU consNSU { get; set; }
        public consChNFe consChNFe { get; set; }
    }

    public class distNSU
    {
        public string ultNSU { get; set; }
    }

    public class consNSU
    {
        public string NSU { get; set; }
    }

    public class consChNFe
    {
        public string chNFe { get; set; }
    }

    [XmlRoot("retDistDFeInt", Namespace = Ns.NFe)]
    public class retDistDFeInt
    {
        [XmlAttribute] public string versao { get; set; }
        public TipoAmbiente tpAmb { get; set; }
        public string verAplic { get; set; }
        public int cStat { get; set; }
        public string xMotivo { get; set; }
        public DateTimeOffset dhResp { get; set; }
        public string ultNSU { get; set; }
        public string maxNSU { get; set; }
        [XmlArray, XmlArrayItem("docZip")]
        public List<DocZip> loteDistDFeInt { get; set; }
    }

    /// <summary>A distributed document: its NSU, its schema name and the document, gzip-compressed in base 64.</summary>
    public class DocZip
    {
        [XmlAttribute] public string NSU { get; set; }
        [XmlAttribute] public string schema { get; set; }
        [XmlText] public string Conteudo { get; set; }

        /// <summary>The document's XML, decompressed.</summary>
        [XmlIgnore]
        public byte[] XmlNfe
        {
            get
            {
                using (var entrada = new GZipStream(new MemoryStream(Convert.FromBase64String(Conteudo)), CompressionMode.Decompress))
                using (var saida = new MemoryStream())
                {
                    entrada.CopyTo(saida);
                    return saida.ToArray();
                }
            }
            set
            {
                using (var saida = new MemoryStream())
                {
                    using (var gzip = new GZipStream(saida, CompressionLevel.Optimal))
                        gzip.Write(value, 0, value.Length);
                    Conteudo = Convert.ToBase64String(saida.ToArray());
                }
            }
        }
    }

    /// <summary>Summary of an NF-e of interest (schema resNFe), sent before the full document is released.</summary>
    [XmlRoot("resNFe", Namespace = Ns.NFe)]
    public class resNFe
    {
        [XmlAttribute] public string versao { get; set; }
        public string chNFe { get; set; }
        public string CNPJ { get; set; }
        public string CPF { get; set; }
        public string xNome { get; set; }
        public string IE { get; set; }
        public DateTimeOffset dhEmi { get; set; }
        public int tpNF { get; set; }
        public decimal vNF { get; set; }
        public string digVal { get; set; }
        public DateTimeOffset dhRecbto { get; set; }
        public string nProt { get; set; }
        public int cSitNFe { get; set; }
    }
}
