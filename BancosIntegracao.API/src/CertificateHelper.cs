using System.Security.Cryptography.X509Certificates;

namespace BancosIntegracao.API
{
    /// <summary>
    /// Loads the client certificate (PKCS#12 bytes with its password) used for mutual TLS.
    /// </summary>
    public static class CertificateHelper
    {
        public static X509Certificate2 LoadCertificateFromBytes(byte[] certificado, string senha, X509KeyStorageFlags flags)
        {
            return X509CertificateLoader.LoadPkcs12(certificado, senha, flags);
        }
    }
}
