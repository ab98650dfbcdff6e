namespace BancosIntegracao.API.Bradesco
{
    /// <summary>
    /// Credentials of one Bradesco account. The certificate (PKCS#12 bytes and its password) is
    /// optional; when given it is presented to the bank for mutual TLS.
    /// </summary>
    public class BradescoConfiguracoes
    {
        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public byte[] CertificadoBytes { get; set; }

        public string SenhaCertificado { get; set; }
    }
}
