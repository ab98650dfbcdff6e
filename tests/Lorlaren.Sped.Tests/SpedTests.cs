/*
 * Generates the SPED Fiscal and SPED Contribuições files for January 2020 from the shared
 * DatabaseFixture data and checks them line by line. Each test writes to a fresh temp path through
 * Gerar and reads it back with Ler. It picks registers with Registros and fields with Campo, and
 * compares exact expected lines whose values trace back to the fixture's documents. ConferirTotais
 * then checks the counts in block 9 and every X990. The two flag tests regenerate a file with
 * ZerarIpiEntradas or IgnorarEntradas set and check only the fields those flags change.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Lorlaren.Tools;
using Xunit;

namespace Lorlaren.Sped.Tests
{
    /// <summary>
    /// The two files as Escrituracao_ViewModel asks for them, from the month stored by the fixture.
    /// </summary>
    [Collection("Database")]
    public sealed class SpedTests
    {
        readonly DatabaseFixture _db;
        public SpedTests(DatabaseFixture db) { _db = db; }

        /// <summary>
        /// Read as Latin-1 and split on CRLF; RemoveEmptyEntries drops the empty piece after the
        /// final line break, so the array holds register lines only.
        /// </summary>
        static string[] Ler(string path) => File.ReadAllText(path, Encoding.Latin1).Split("\r\n", StringSplitOptions.RemoveEmptyEntries);

        /// <summary>
        /// Matching the code between pipes keeps a search for "C10" from picking up "|C100|" lines.
        /// </summary>
        static string[] Registros(string[] linhas, string reg) => linhas.Where(l => l.StartsWith("|" + reg + "|")).ToArray();

        /// <summary>
        /// Index 0 is the empty text before the leading pipe, so for "|C100|1|0|" field 1 is "C100"
        /// and field 2 is "1".
        /// </summary>
        static string Campo(string linha, int campo) => linha.Split('|')[campo];

        /// <summary>Bloco 9 counts every register and the file's lines; each X990 counts its block.</summary>
        static void ConferirTotais(string[] linhas)
        {
            // A 30-line file must end with |9999|30|, and the line before it must be 9990 holding
            // the number of lines whose register starts with 9.
            Assert.Equal("|9999|" + linhas.Length + "|", linhas.Last());
            var bloco9 = linhas.Count(l => l.StartsWith("|9"));
            Assert.Equal("|9990|" + bloco9 + "|", linhas[^2]);
            // Each distinct register needs a 9900 line with its own count. Each block closer other
            // than 9990, such as C990, must equal the number of lines whose register starts with
            // its letter, the closer itself included.
            foreach (var reg in linhas.Select(l => Campo(l, 1)).Distinct())
                Assert.Contains("|9900|" + reg + "|" + linhas.Count(l => Campo(l, 1) == reg) + "|", linhas);
            foreach (var fim in linhas.Where(l => Campo(l, 1).EndsWith("990") && Campo(l, 1) != "9990"))
            {
                var letra = Campo(fim, 1)[0];
                Assert.Equal(int.Parse(Campo(fim, 2)), linhas.Count(l => Campo(l, 1)[0] == letra));
            }
        }

        string Gerar(Action<string> gerar)
        {
            // A new GUID name per call keeps the files of different tests apart; the file stays on
            // disk afterwards.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            gerar(path);
            return path;
        }

        [Fact]
        public void SpedFiscal_GeraOArquivoDoMesComVendasCompraEApuracao()
        {
            string conteudo = null;
            var path = Gerar(p =>
            {
                // No inventory date is given; with that setting the test expects H001 to read
                // |H001|1|.
                var sped = new SpedFiscal { DataInicial = DatabaseFixture.Inicio, DataFinal = DatabaseFixture.Fim, DataInventario = null };
                sped.GerarArquivo(p);
                conteudo = sped.Conteudo;
            });
            var linhas = Ler(path);
            // Conteudo must equal the file's non-empty lines joined with Environment.NewLine.
            Assert.Equal(string.Join(Environment.NewLine, linhas), conteudo);

            Assert.Equal($"|0000|015|0|01012020|31012020|{_db.Empresa.RazaoSocial.RemoverAcentos(true)}|45997418000153||SP|110042490114|3550308|||A|1|", linhas[0]);
            Assert.Contains($"|0150|22333444000181|{_db.Cliente.RazaoSocial.RemoverAcentos(true)}|1058|22333444000181||111222333444|3550308||Avenida Um|1||Industrial|", linhas);
            // Three participants: the client, the supplier and the carrier; the NFC-e has no
            // person.
            Assert.Equal(3, Registros(linhas, "0150").Length);
            // The item's ICMS rate is the one of its tax table for the sale's nature in the company's state.
            var reg0200 = Assert.Single(Registros(linhas, "0200"));
            Assert.StartsWith($"|0200|{_db.Produto.Id}|{_db.Produto.Nome}|7891000315507||GL|07|32091010||32||18,00|", reg0200);
            Assert.Contains("|0190|GL|Galao|", linhas);

            var c100 = Registros(linhas, "C100");
            Assert.Equal(3, c100.Length);
            // Sale: 140,00 with ICMS base 100,00 and ICMS 18,00, PIS 0,91, COFINS 4,20. NFC-e:
            // 40,00 with ICMS 7,20, PIS 0,26, COFINS 1,20. Purchase: 210,00 with goods 200,00,
            // ICMS 24,00, IPI 10,00, PIS 1,30, COFINS 6,00.
            Assert.Contains($"|C100|1|0|22333444000181|55|00|1|101|{_db.Venda.ChaveAcesso}|10012020|10012020|140,00|0|0,00|0,00|140,00|9|0,00|0,00|0,00|100,00|18,00|0,00|0,00|0,00|0,91|4,20|0,00|0,00|", c100);
            Assert.Contains($"|C100|1|0||65|00|1|7|{_db.Cupom.ChaveAcesso}|15012020|15012020|40,00|0|0,00|0,00|40,00|9|0,00|0,00|0,00|40,00|7,20|0,00|0,00|0,00|0,26|1,20|0,00|0,00|", c100);
            Assert.Contains($"|C100|0|1|33444555000191|55|00|1|5501|{_db.Compra.ChaveAcesso}|05012020|05012020|210,00|0|0,00|0,00|200,00|9|0,00|0,00|0,00|200,00|24,00|0,00|0,00|10,00|1,30|6,00|0,00|0,00|", c100);
            // Only the purchase lists its items, with the CFOP and PIS CST of the conversion table.
            var c170 = Assert.Single(Registros(linhas, "C170"));
            Assert.StartsWith($"|C170|1|{_db.Produto.Id}||10,00000|GL|200,00|0,00|0|000|1102|{_db.Compra.NaturezaOperacao.Id}|200,00|12,00|24,00|0,00|0,00|0,00||50||200,00|5,00|10,00|50|200,00|0,6500|||1,30|01|200,00|3,0000|||6,00|", c170);
            Assert.Contains($"|0400|{_db.Compra.NaturezaOperacao.Id}|{_db.Compra.NaturezaOperacao.Nome}|", linhas);
            // Both sides are ordered, so the four C190 totals are checked whatever order the
            // generator writes them in.
            Assert.Equal(new[]
            {
                "|C190|000|5102|18,00|100,00|100,00|18,00|0,00|0,00|0,00|0,00||",
                "|C190|060|5405|0,00|40,00|0,00|0,00|0,00|0,00|0,00|0,00||",
                "|C190|000|5102|18,00|40,00|40,00|7,20|0,00|0,00|0,00|0,00||",
                "|C190|000|1102|12,00|210,00|200,00|24,00|0,00|0,00|0,00|10,00||"
            }.OrderBy(l => l), Registros(linhas, "C190").OrderBy(l => l));
            Assert.StartsWith($"|D100|0|1|44555666000103|57|00|1||880|{_db.Conhecimento.ChaveAcesso}|06012020|06012020|", Assert.Single(Registros(linhas, "D100")));

            // Debits 18,00 + 7,20 of sales against the credits of the purchase (24,00) and its freight (4,80).
            Assert.Equal("|E110|25,20|0,00|0,00|0,00|28,80|0,00|0,00|0,00|0,00|0,00|0,00|0,00|3,60|0,00|", Assert.Single(Registros(linhas, "E110")));
            Assert.Equal("|E116|000|0,00|20022020|046-2|||||012020|", Assert.Single(Registros(linhas, "E116")));
            Assert.Equal(new[] { "|E200|MG|01012020|31012020|", "|E200|SP|01012020|31012020|" }, Registros(linhas, "E200").OrderBy(l => l));
            Assert.Equal("|H001|1|", Assert.Single(Registros(linhas, "H001")));
            ConferirTotais(linhas);
        }

        [Fact]
        public void SpedFiscal_ZerarIpiEntradas_ZeraOIpiDaCompra()
        {
            var sped = new SpedFiscal { DataInicial = DatabaseFixture.Inicio, DataFinal = DatabaseFixture.Fim, DataInventario = null, ZerarIpiEntradas = true };
            var linhas = Ler(Gerar(sped.GerarArquivo));

            // Field 8 of C100 is the document number, so this picks purchase 5501; field 25 is
            // where the full-month test expects its IPI of 10,00.
            var compra = Registros(linhas, "C100").Single(l => Campo(l, 8) == "5501");
            Assert.Equal("0,00", Campo(compra, 25));
            // Split indices 22 to 24 of C170 are the IPI base, rate and value, which are 200,00,
            // 5,00 and 10,00 without the flag.
            Assert.Equal(new[] { "0,00", "0,00", "0,00" }, Registros(linhas, "C170").Single().Split('|').Skip(22).Take(3));
            // The last value of the purchase's C190 is 10,00 without the flag.
            Assert.EndsWith("|0,00||", Registros(linhas, "C190").Single(l => Campo(l, 3) == "1102"));
        }

        [Fact]
        public void SpedContribuicoes_GeraOArquivoDoMesComServicosNotasEApuracao()
        {
            string conteudo = null;
            var path = Gerar(p =>
            {
                var sped = new SpedContribuicoes { DataInicial = DatabaseFixture.Inicio, DataFinal = DatabaseFixture.Fim };
                sped.GerarArquivo(p);
                conteudo = sped.Conteudo;
            });
            var linhas = Ler(path);
            Assert.Equal(string.Join(Environment.NewLine, linhas), conteudo);

            Assert.Equal($"|0000|006|0|||01012020|31012020|{_db.Empresa.RazaoSocial.RemoverAcentos(true)}|45997418000153|SP|3550308||00|1|", linhas[0]);
            Assert.Equal("|0110|2|1|1|9|", Assert.Single(Registros(linhas, "0110")));
            // 0140 takes RazaoSocial as stored and keeps the dots of the state registration,
            // unlike SPED Fiscal's 0000.
            Assert.Contains($"|0140|{_db.Empresa.Id}|{_db.Empresa.RazaoSocial}|45997418000153|SP|110.042.490.114|3550308|||", linhas);

            Assert.Contains("|A010|45997418000153|", linhas);
            // The fixture's service expense: 200,00 with PIS 3,30, COFINS 15,20 and ISS 10,00,
            // keyed by the supplier's id rather than its CNPJ.
            Assert.Equal($"|A100|0|1|{_db.Fornecedor.Id}|00|A||3030||20012020|20012020|200,00||0,00|200,00|3,30|200,00|15,20|0,00|0,00|10,00|", Assert.Single(Registros(linhas, "A100")));
            Assert.Equal("|A170|1|||200,00|0,00||0||200,00|1,6500|3,30||200,00|7,6000|15,20|||", Assert.Single(Registros(linhas, "A170")));

            Assert.Equal("|C010|45997418000153|2|", Assert.Single(Registros(linhas, "C010")));
            var c100 = Registros(linhas, "C100");
            Assert.Equal(3, c100.Length);
            Assert.Contains(c100, l => l.StartsWith($"|C100|1|0|{_db.Cliente.Id}|55|00|1|101|"));
            Assert.Contains(c100, l => l.StartsWith($"|C100|0|1|{_db.Fornecedor.Id}|55|00|1|5501|"));
            var c170 = Registros(linhas, "C170");
            // Three C170 lines: the sale's two items and the purchase's one.
            Assert.Equal(3, c170.Length);
            Assert.Contains(c170, l => l.StartsWith($"|C170|1|{_db.Produto.Id}||10,00000|GL|200,00|0,00|0|000|1102|") && l.Contains("|50|200,00|0,6500|||1,30|"));
            // The NFC-e is summed per CFOP and CST instead of listing its item.
            Assert.StartsWith("|C175|5102|40,00|0,00|01|40,00|0,6500|0,000|0,0000|0,26|01|40,00|3,0000|0,000|0,0000|1,20|", Assert.Single(Registros(linhas, "C175")));

            // PIS and COFINS of every item listed in C170 (sales 100 + 40 and purchase 200).
            Assert.Equal("|M200|0,00|0,00|0,00|0,00|0,00|0,00|0,00|2,21|0,00|0,00|2,21|2,21|", Assert.Single(Registros(linhas, "M200")));
            Assert.Equal("|M205|12|810902|2,21|", Assert.Single(Registros(linhas, "M205")));
            // 0,65% of the base 340,00 is 2,21, the PIS due carried into M200.
            Assert.Equal("|M210|51|340,00|340,00|0,00|0,00||0,6500|||2,21|0,00|0,00|0,00|0,00|2,21|", Assert.Single(Registros(linhas, "M210")));
            Assert.Equal("|M600|0,00|0,00|0,00|0,00|0,00|0,00|0,00|10,20|0,00|0,00|10,20|10,20|", Assert.Single(Registros(linhas, "M600")));
            // 3% of 340,00 is 10,20, the COFINS due in M600.
            Assert.Equal("|M610|51|340,00|340,00||||3,0000|||10,20|0,00|0,00|0,00|0,00|10,20|", Assert.Single(Registros(linhas, "M610")));
            // Here the CT-e is keyed by the carrier's id, and its access key field is empty.
            Assert.StartsWith("|D100||1|" + _db.Transportadora.Id + "|57|00|1||880||06012020|06012020|", Assert.Single(Registros(linhas, "D100")));
            ConferirTotais(linhas);
        }

        [Fact]
        public void SpedContribuicoes_IgnorarEntradas_DeixaACompraForaDoBlocoCEDaApuracao()
        {
            var sped = new SpedContribuicoes { DataInicial = DatabaseFixture.Inicio, DataFinal = DatabaseFixture.Fim, IgnorarEntradas = true };
            var linhas = Ler(Gerar(sped.GerarArquivo));

            // Field 8 is the document number; purchase 5501 must be absent.
            Assert.DoesNotContain(Registros(linhas, "C100"), l => Campo(l, 8) == "5501");
            // With entries ignored, the base drops to the sales' 100,00 + 40,00 = 140,00, and PIS
            // to 0,65% of it, 0,91.
            Assert.Equal("|M210|51|140,00|140,00|0,00|0,00||0,6500|||0,91|0,00|0,00|0,00|0,00|0,91|", Assert.Single(Registros(linhas, "M210")));
            ConferirTotais(linhas);
        }
    }
}
