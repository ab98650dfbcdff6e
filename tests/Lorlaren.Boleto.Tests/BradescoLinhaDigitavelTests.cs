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
        /// The agency starts with 0, so the negotiation number goes out one digit shorter; the
        /// query still finds the slip.
        /// </summary>
        [Fact]
        public async Task Bradesco_LinhaDigitavelGuardadaRefazOCodigoDeBarras()
        {
            var fatura = _db.NovaFatura(150.75m);
            var conta = ContaApi(ServidorBancos.Bradesco);
            conta.AgenciaNumero = "0512";
            using var cx = new Conexao();
            new ContaDal(cx).Salvar(conta);
            await conta.GerarBoletoApiAsync(new List<Fatura> { fatura });

            var salvo = new FaturaBoletoDal(cx).Carregar(fatura);
            var l = salvo.LinhaDigitavel;
            Assert.Equal(salvo.CodigoBarras, l[..4] + l[32..] + l[4..9] + l[10..20] + l[21..31]);
            Assert.Contains("O titulo encontra-se em aberto.", await conta.ConsultarNossoNumeroAsync(salvo));
        }
    }
}
