using BancosServer;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Xunit;

// The bank URLs are process-wide settings (environment variables): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BancosIntegracao.API.Tests
{
    /// <summary>
    /// Starts the banks' stand-in on 127.0.0.1 for each test and points the three banks' URL
    /// settings at it.
    /// </summary>
    public abstract class ContraServidorBancos : IAsyncLifetime
    {
        protected ServidorBancos Servidor;

        public async Task InitializeAsync()
        {
            Servidor = await ServidorBancos.IniciarAsync();
            foreach (var variavel in new[] { "LORLAREN_SICREDI_URL", "LORLAREN_SICOOB_URL", "LORLAREN_SICOOB_AUTH_URL", "LORLAREN_BRADESCO_URL" })
                Environment.SetEnvironmentVariable(variavel, Servidor.Url);
        }

        public async Task DisposeAsync() => await Servidor.DisposeAsync();

        /// <summary>A self-signed client certificate, as PKCS#12 bytes made in memory, and its password.</summary>
        protected static readonly byte[] Certificado = CriarCertificado(SenhaCertificado);
        protected const string SenhaCertificado = "senha";

        private static byte[] CriarCertificado(string senha)
        {
            using var rsa = RSA.Create(2048);
            var pedido = new CertificateRequest("CN=Lorlaren Teste", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var certificado = pedido.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            return certificado.Export(X509ContentType.Pfx, senha);
        }
    }
}
