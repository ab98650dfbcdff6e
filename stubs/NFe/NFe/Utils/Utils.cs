// Stand-in for the NF-e library (NFe.Utils.*): service configuration, signing of the NF-e, the NFC-e
// QR code, schema validation and the flattened views of the tax groups.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using DFe.Classes.Entidades;
using DFe.Classes.Flags;
using DFe.Utils;
using NFe.Classes.Informacoes.Identificacao.Tipos;

namespace NFe.Utils
{
    public sealed class ConfiguracaoServico
    {
        private static ConfiguracaoServico _instancia;
        private VersaoServico _versaoLayout = VersaoServico.Versao400;

        public ConfiguracaoServico()
        {
            _instancia = this;
        }

        /// <summary>Forgets the configuration in use by the process (the last one created).</summary>
        public static void LimparIntancia()
        {
            _instancia = null;
        }

        public ConfiguracaoCertificado Certificado { get; set; } = new ConfiguracaoCertificado();
        public TipoAmbiente tpAmb { get; set; } = TipoAmbiente.Homologacao;
        public Estado cUF { get; set; }
        public TipoEmissao tpEmis { get; set; } = TipoEmissao.teNormal;
        public ModeloDocumento ModeloDocumento { get; set; } = ModeloDocumento.NFe;
        public bool RemoverAcentos { get; set; }
        public bool SalvarXmlServicos { get; set; }
        public SecurityProtocolType ProtocoloDeSeguranca { get; set; } = SecurityProtocolType.Tls12;
        public string DiretorioSchemas { get; set; }
        public string DiretorioSalvarXml { get; set; }
        /// <summary>Web service timeout, in milliseconds.</summary>
        public int TimeOut { get; set; } = 30000;
        public bool ValidarCertificadoDoServidor { get; set; } = true;
        public bool ValidarSchemas { get; set; }
        /// <summary>When set, choosing VersaoLayout also sets the version of each service.</summary>
        public bool DefineVersaoServicosAutomaticamente { get; set; }
        public VersaoServico VersaoNFeAutorizacao { get; set; } = VersaoServico.Versao400;

        public VersaoServico VersaoLayout
        {
            get => _versaoLayout;
            set
            {
                _versaoLayout = value;
                if (DefineVersaoServicosAutomaticamente)
                    VersaoNFeAutorizacao = value;
            }
        }
    }
}

namespace NFe.Utils.NFe
{
    using DFe.Utils.Assinatura;

    public static class ExtNFe
    {
        /// <summary>
        /// Signs infNFe with the certificate and keeps the Signature in the document. The check digit of ide
        /// (cDV) is taken from the access key in infNFe.Id before signing.
        /// </summary>
        public static global::NFe.Classes.NFe Assina(this global::NFe.Classes.NFe nfe, ConfiguracaoServico configuracao, X509Certificate2 certificado)
        {
            var id = nfe.infNFe.Id ?? throw new ArgumentException("A chave de acesso (infNFe.Id) não foi informada");
            nfe.infNFe.ide.cDV = id[id.Length - 1] - '0';
            nfe.Signature = null;
            nfe.Signature = AssinaturaDigital.Assinar(nfe.ClasseParaXmlString(), id, certificado);
            return nfe;
        }
    }
}

namespace NFe.Utils.InformacoesSuplementares
{
    using global::NFe.Classes;

    public enum VersaoQrCode { QrCodeVersao2 = 2 }

    public enum TipoUrlConsultaPublica { UrlQrCode, UrlConsulta }

    public static class ExtinfNFeSupl
    {
        /// <summary>
        /// Address of the NFC-e consultation pages. LORLAREN_SEFAZ_URL, when set, replaces the SEFAZ address
        /// (as for the web services); otherwise the UF's public address.
        /// </summary>
        public static string ObterUrl(this infNFeSupl supl, TipoAmbiente ambiente, Estado uf, TipoUrlConsultaPublica tipo, VersaoServico versaoServico, VersaoQrCode versaoQrCode)
        {
            // The LORLAREN_SEFAZ_URL override is read only by this stub; the library takes the
            // consultation address from its own table of UFs.
            var servidor = Environment.GetEnvironmentVariable("LORLAREN_SEFAZ_URL");
            if (!string.IsNullOrWhiteSpace(servidor))
                return servidor.TrimEnd('/') + (tipo == TipoUrlConsultaPublica.UrlQrCode ? "/nfce/qrcode" : "/nfce/consulta");

            var homologacao = ambiente == TipoAmbiente.Homologacao;
            // Only SP and RS have addresses here, and any other UF throws NotSupportedException,
            // whereas the library also lists the other UFs.
            switch (uf)
            {
                case Estado.SP:
                    var host = homologacao ? "https://www.homologacao.nfce.fazenda.sp.gov.br" : "https://www.nfce.fazenda.sp.gov.br";
                    return tipo == TipoUrlConsultaPublica.UrlQrCode ? host + "/NFCeConsultaPublica/Paginas/ConsultaQRCode.aspx" : host + "/consulta";
                case Estado.RS:
                    return tipo == TipoUrlConsultaPublica.UrlQrCode ? "https://www.sefaz.rs.gov.br/NFCE/NFCE-COM.aspx" : "www.sefaz.rs.gov.br/nfce/consulta";
            }
            throw new NotSupportedException($"Endereço de consulta da NFC-e não cadastrado para a UF {uf}");
        }

        /// <summary>
        /// QR code of the NFC-e, version 2: URL?p=key|2|tpAmb|idCSC|hash when issued online, and
        /// key|2|tpAmb|day|vNF|digVal|idCSC|hash in offline contingency, the hash being the SHA-1 (hex) of the
        /// parameters followed by the CSC.
        /// </summary>
        public static string ObterUrlQrCode(this infNFeSupl supl, global::NFe.Classes.NFe nfe, VersaoQrCode versao, string cscId, string csc)
        {
            var inf = nfe.infNFe;
            var chave = new string(inf.Id.Where(char.IsDigit).ToArray());
            var idCsc = int.Parse(cscId).ToString();
            var ambiente = (int)inf.ide.tpAmb;
            string parametros;
            if (inf.ide.tpEmis == TipoEmissao.teOffLine)
            {
                var digest = nfe.Signature?.GetElementsByTagName("DigestValue").Cast<XmlNode>().FirstOrDefault()?.InnerText ?? string.Empty;
                var digVal = Convert.ToHexString(Encoding.UTF8.GetBytes(digest));
                parametros = $"{chave}|{(int)versao}|{ambiente}|{inf.ide.dhEmi:dd}|{FuncoesXml.FormatarValor(inf.total.ICMSTot.vNF)}|{digVal}|{idCsc}";
            }
            else
            {
                parametros = $"{chave}|{(int)versao}|{ambiente}|{idCsc}";
            }
            var hash = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(parametros + csc)));
            var url = ObterUrl(supl, inf.ide.tpAmb, inf.emit.enderEmit.UF, TipoUrlConsultaPublica.UrlQrCode, VersaoServico.Versao400, versao);
            return $"{url}?p={parametros}|{hash}";
        }
    }
}

namespace NFe.Utils.Validacao
{
    using global::NFe.Classes.Servicos.Tipos;

    public static class Validador
    {
        /// <summary>
        /// Validates the XML against the schema of the service in the schema folder (nfe_v4.00.xsd for one NF-e,
        /// enviNFe_v4.00.xsd for a lot). All errors found are thrown together.
        /// </summary>
        public static void Valida(ServicoNFe servico, VersaoServico versao, string xml, bool loteNFe, string pastaSchemas)
        {
            // This stub validates only NFeAutorizacao and throws NotSupportedException for every
            // other ServicoNFe, while the library also validates its other services against their
            // schemas.
            if (servico != ServicoNFe.NFeAutorizacao)
                throw new NotSupportedException($"Validação do serviço {servico} não implementada");

            var arquivo = Path.Combine(pastaSchemas ?? string.Empty, $"{(loteNFe ? "enviNFe" : "nfe")}_v{FuncoesXml.FormatarValor(versao)}.xsd");
            if (!File.Exists(arquivo))
                throw new FileNotFoundException($"Schema \"{arquivo}\" não localizado", arquivo);

            var erros = new List<string>();
            var configuracao = new XmlReaderSettings { ValidationType = ValidationType.Schema };
            configuracao.Schemas.Add(null, arquivo);
            configuracao.ValidationEventHandler += (s, e) => erros.Add(e.Message);
            using (var leitor = XmlReader.Create(new StringReader(xml), configuracao))
                while (leitor.Read()) { }

            if (erros.Any())
                throw new XmlSchemaValidationException(string.Join(Environment.NewLine, erros));
        }
    }
}

namespace NFe.Utils.Tributacao
{
    /// <summary>Copies the fields of a concrete tax group onto a flattened view; fields the group lacks stay empty.</summary>
    public abstract class GrupoGeral
    {
        protected GrupoGeral(object grupo)
        {
            if (grupo == null)
                return;
            foreach (var destino in GetType().GetProperties().Where(p => p.CanWrite))
            {
                var origem = grupo.GetType().GetProperty(destino.Name);
                var valor = origem?.GetValue(grupo);
                if (valor == null)
                    continue;
                var tipo = Nullable.GetUnderlyingType(destino.PropertyType) ?? destino.PropertyType;
                if (tipo.IsAssignableFrom(valor.GetType()))
                    destino.SetValue(this, valor);
            }
        }
    }
}

namespace NFe.Utils.Tributacao.Estadual
{
    using global::NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual;
    using global::NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos;

    public sealed class ICMSGeral : GrupoGeral
    {
        public ICMSGeral(ICMSBasico icms) : base(icms) { }

        public OrigemMercadoria orig { get; set; }
        public Csticms CST { get; set; }
        public Csosnicms CSOSN { get; set; }
        public DeterminacaoBaseIcms modBC { get; set; }
        public decimal pRedBC { get; set; }
        public decimal vBC { get; set; }
        public decimal pICMS { get; set; }
        public decimal vICMS { get; set; }
        public decimal pCredSN { get; set; }
        public decimal vCredICMSSN { get; set; }
        public decimal? pDif { get; set; }
        public decimal? vICMSDif { get; set; }
        public MotivoDesoneracaoIcms? motDesICMS { get; set; }
        public decimal? vICMSDeson { get; set; }
        public decimal? vICMSSubstituto { get; set; }
        public DeterminacaoBaseIcmsSt modBCST { get; set; }
        public decimal? pMVAST { get; set; }
        public decimal? pRedBCST { get; set; }
        public decimal vBCST { get; set; }
        public decimal pICMSST { get; set; }
        public decimal vICMSST { get; set; }
        public decimal? vBCSTRet { get; set; }
        public decimal? vICMSSTRet { get; set; }
        public decimal? vBCFCP { get; set; }
        public decimal? pFCP { get; set; }
        public decimal? vFCP { get; set; }
        public decimal? vBCFCPST { get; set; }
        public decimal? pFCPST { get; set; }
        public decimal? vFCPST { get; set; }
        public decimal? pST { get; set; }
        public decimal? vBCFCPSTRet { get; set; }
        public decimal? pFCPSTRet { get; set; }
        public decimal? vFCPSTRet { get; set; }
    }
}

namespace NFe.Utils.Tributacao.Federal
{
    using global::NFe.Classes.Informacoes.Detalhe.Tributacao.Federal;
    using global::NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos;

    public sealed class IPIGeral : GrupoGeral
    {
        public IPIGeral(IPIBasico ipi) : base(ipi) { }

        public CSTIPI CST { get; set; }
        public decimal? vBC { get; set; }
        public decimal? pIPI { get; set; }
        public decimal? qUnid { get; set; }
        public decimal? vUnid { get; set; }
        public decimal? vIPI { get; set; }
    }

    public sealed class PISGeral : GrupoGeral
    {
        public PISGeral(PISBasico pis) : base(pis) { }

        public CSTPIS CST { get; set; }
        public decimal? vBC { get; set; }
        public decimal? pPIS { get; set; }
        public decimal? qBCProd { get; set; }
        public decimal? vAliqProd { get; set; }
        public decimal? vPIS { get; set; }
    }

    public sealed class COFINSGeral : GrupoGeral
    {
        public COFINSGeral(COFINSBasico cofins) : base(cofins) { }

        public CSTCOFINS CST { get; set; }
        public decimal? vBC { get; set; }
        public decimal? pCOFINS { get; set; }
        public decimal? qBCProd { get; set; }
        public decimal? vAliqProd { get; set; }
        public decimal? vCOFINS { get; set; }
    }
}
