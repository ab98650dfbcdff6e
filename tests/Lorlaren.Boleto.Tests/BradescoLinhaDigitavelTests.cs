using System.Collections.Generic;
using System.Threading.Tasks;
using BancosServer;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Boleto.Tests
{
    public sealed partial class BoletoApiTests
    {
        /// <summary>
        /// The Bradesco slip stores the bank's digitable line and the barcode BradescoBoletoApi
        /// builds: the barcode rebuilt from the line (bank and currency, check digit, factor and
        /// value, then the free field of the three first fields without their digits) is the stored one.
        /// </summary>
        [Fact]
        public async Task Bradesco_LinhaDigitavelGuardadaRefazOCodigoDeBarras()
        {
            var fatura = _db.NovaFatura(150.75m);
            await ContaApi(ServidorBancos.Bradesco).GerarBoletoApiAsync(new List<Fatura> { fatura });

            using var cx = new Conexao();
            var salvo = new FaturaBoletoDal(cx).Carregar(fatura);
            var l = salvo.LinhaDigitavel;
            Assert.Equal(salvo.CodigoBarras, l[..4] + l[32..] + l[4..9] + l[10..20] + l[21..31]);
        }
    }
}
