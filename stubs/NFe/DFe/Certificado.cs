// Stand-in for the NF-e library (DFe.Utils, DFe.Utils.Assinatura): the company's certificate, the
// access key and the XML digital signature (XMLDSig, RSA-SHA1, enveloped + C14N, as the public NF-e
// layout asks).
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using DFe.Classes.Entidades;
using DFe.Classes.Flags;

namespace DFe.Utils
{
    public enum TipoCertificado
    {
        /// <summary>PFX bytes with their password.</summary>
        A1ByteArray,
        /// <summary>Card or token: found in the user's store by serial number.</summary>
        A3
    }

    public sealed class ConfiguracaoCertificado
    {
        public TipoCertificado TipoCertificado { get; set; }
        public bool ManterDadosEmCache { get; set; }
        public string Serial { get; set; }
        public byte[] ArrayBytesArquivo { get; set; }
        public string Senha { get; set; }
    }

    public sealed class DadosChaveFiscal
    {
        public DadosChaveFiscal(string chave, byte digitoVerificador)
        {
            Chave = chave;
            DigitoVerificador = digitoVerificador;
        }

        /// <summary>Id of the document: "NFe" followed by the 44 digits of the access key.</summary>
        public string Chave { get; }
        public byte DigitoVerificador { get; }
    }

    public static class ChaveFiscal
    {
        /// <summary>
        /// Access key of the public layout: cUF(2) AAMM(4) CNPJ(14) mod(2) serie(3) nNF(9) tpEmis(1) cNF(8) cDV(1),
        /// the check digit being modulo 11 with weights 2..9 from the right.
        /// </summary>
        public static DadosChaveFiscal ObterChave(Estado ufEmitente, DateTimeOffset dataEmissao, string cnpjCpf, ModeloDocumento modelo,
            int serie, long numero, int tipoEmissao, int codigoNumerico)
        {
            var documento = new string((cnpjCpf ?? string.Empty).Where(char.IsDigit).ToArray()).PadLeft(14, '0');
            var chave = $"{(int)ufEmitente:00}{dataEmissao:yyMM}{documento}{(int)modelo:00}{serie:000}{numero:000000000}{tipoEmissao:0}{codigoNumerico:00000000}";
            var dv = CalcularDigito(chave);
            return new DadosChaveFiscal("NFe" + chave + dv, dv);
        }

        public static byte CalcularDigito(string chave43)
        {
            int soma = 0, peso = 2;
            for (var i = chave43.Length - 1; i >= 0; i--)
            {
                soma += (chave43[i] - '0') * peso;
                peso = peso == 9 ? 2 : peso + 1;
            }
            var resto = soma % 11;
            return (byte)(resto < 2 ? 0 : 11 - resto);
        }
    }
}

namespace DFe.Utils.Assinatura
{
    public static class CertificadoDigital
    {
        /// <summary>
        /// Loads the configured certificate: from the PFX bytes (A1ByteArray) or from the current user's
        /// store by serial number (A3, a card or token). The caller disposes it.
        /// </summary>
        public static X509Certificate2 ObterCertificado(this ConfiguracaoCertificado configuracao)
        {
            if (configuracao.TipoCertificado == TipoCertificado.A1ByteArray)
            {
                if (configuracao.ArrayBytesArquivo == null || configuracao.ArrayBytesArquivo.Length == 0)
                    throw new ArgumentException("Arquivo do certificado digital não informado");
                return X509CertificateLoader.LoadPkcs12(configuracao.ArrayBytesArquivo, configuracao.Senha, X509KeyStorageFlags.Exportable);
            }

            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                var encontrados = store.Certificates.Find(X509FindType.FindBySerialNumber, configuracao.Serial ?? string.Empty, false);
                if (encontrados.Count == 0)
                    throw new ArgumentException($"Certificado digital de série \"{configuracao.Serial}\" não localizado");
                return encontrados[0];
            }
        }
    }

    public static class AssinaturaDigital
    {
        /// <summary>
        /// Signs the element whose Id is <paramref name="id"/> inside <paramref name="xml"/> and returns the
        /// Signature element, to be placed after the signed element.
        /// </summary>
        public static XmlElement Assinar(string xml, string id, X509Certificate2 certificado)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(xml);
            var chave = certificado.GetRSAPrivateKey() ?? throw new ArgumentException("O certificado digital não possui chave privada");
            var assinatura = new SignedXml(doc) { SigningKey = chave };
            assinatura.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
            assinatura.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl;
            var referencia = new Reference("#" + id) { DigestMethod = SignedXml.XmlDsigSHA1Url };
            referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            referencia.AddTransform(new XmlDsigC14NTransform());
            assinatura.AddReference(referencia);
            var keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(certificado));
            assinatura.KeyInfo = keyInfo;
            assinatura.ComputeSignature();
            return assinatura.GetXml();
        }

        /// <summary>
        /// Checks a Signature element against the document that holds it, with the certificate the signature
        /// carries. Returns that certificate, or null when the signature does not match.
        /// </summary>
        public static X509Certificate2 Verificar(XmlDocument documento, XmlElement signature)
        {
            var assinatura = new SignedXml(documento);
            assinatura.LoadXml(signature);
            var certificado = assinatura.KeyInfo.OfType<KeyInfoX509Data>().SelectMany(d => d.Certificates.Cast<X509Certificate2>()).FirstOrDefault();
            return certificado != null && assinatura.CheckSignature(certificado, true) ? certificado : null;
        }
    }
}
