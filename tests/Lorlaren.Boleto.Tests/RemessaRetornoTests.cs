/*
 * Tests that run BoletoBll end to end against the database: they create an account and invoices
 * through the shared fixture and commit a remittance. They then read the fixed-width file field by
 * field and write it out with GerarArquivos. Last, they hand a hand-built bank return file to
 * TratarRetorno and check the stored invoice flags, interest and account movements. Each field is
 * addressed by the 1-based inclusive positions that bank layouts use, through Campo when reading
 * and Registro when building return records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Boleto.Tests
{
    /// <summary>
    /// Boletos by remittance file, as ContaRemessa_ViewModel and Fatura_ViewModel drive them:
    /// BoletoBll.GerarRemessa, GerarArquivos and TratarRetorno.
    /// </summary>
    [Collection("Database")]
    public sealed class RemessaRetornoTests
    {
        /// <summary>
        /// Shared by every test in the "Database" collection; it creates the accounts and invoices
        /// each test starts from.
        /// </summary>
        readonly DatabaseFixture _db;
        public RemessaRetornoTests(DatabaseFixture db) { _db = db; }

        /// <summary>
        /// Empty entries are dropped so the CRLF after the last record yields no blank line:
        /// "A\r\nB\r\n" gives ["A", "B"].
        /// </summary>
        static string[] Linhas(byte[] arquivo) => Encoding.Latin1.GetString(arquivo).Split("\r\n", StringSplitOptions.RemoveEmptyEntries);

        /// <summary>
        /// Positions are 1-based and inclusive, as in the layouts: Campo(l, 77, 87) reads the 11
        /// characters from index 76.
        /// </summary>
        static string Campo(string linha, int inicio, int fim) => linha.Substring(inicio - 1, fim - inicio + 1);

        /// <summary>A fixed-width record of a bank's return file.</summary>
        static string Registro(int tamanho, params (int Inicio, string Valor)[] campos)
        {
            // Starts as all spaces, so any position no field covers stays blank, and each value is
            // copied in at its 1-based start.
            var linha = new string(' ', tamanho).ToCharArray();
            foreach (var (inicio, valor) in campos)
                valor.CopyTo(0, linha, inicio - 1, valor.Length);
            return new string(linha);
        }

        /// <summary>
        /// Uses its own connection and commits before returning, so the new Conexao the test opens
        /// afterwards sees the remittance. Only the account's Id is passed on.
        /// </summary>
        ContaRemessa GerarRemessa(Conta conta, params Fatura[] faturas)
        {
            using var cx = new Conexao();
            cx.StartTransaction();
            var remessa = BoletoBll.GerarRemessa(new Conta { Id = conta.Id }, faturas.ToList(), cx);
            cx.Commit();
            return remessa;
        }

        /// <summary>
        /// Ends every record with CRLF, the last one included, in Latin-1, and returns the path
        /// TratarRetorno is given.
        /// </summary>
        static string Retorno(string pasta, string nome, IEnumerable<string> linhas)
        {
            var path = Path.Combine(pasta, nome);
            File.WriteAllText(path, string.Join("\r\n", linhas) + "\r\n", Encoding.Latin1);
            return path;
        }

        [Fact]
        public void Bradesco400_EmiteORegistraNaRemessaEOBancoLiquidaPeloRetorno()
        {
            var conta = _db.NovaConta(237, c =>
            {
                c.AgenciaNumero = "1234"; c.ContaNumero = "0012345"; c.ContaDigito = "6"; c.Carteira = "09"; c.Cedente = "4567890";
                c.LayoutBoleto = LayoutRemessa.Cnab400; c.Sequencial = 7; c.Multa = 2; c.Mora = 3; c.DiasProtesto = 5;
            });
            var fatura = _db.NovaFatura(100);
            var semBoleto = _db.NovaFatura(80);

            var remessa = GerarRemessa(conta, fatura);

            // The remittance takes the account's sequential 7, and the stored account moves on to
            // 8.
            Assert.Equal(7, remessa.Sequencia);
            using var cx = new Conexao();
            Assert.Equal(8, new ContaDal(cx).Carregar(conta.Id, CargaBusca.Completa).Sequencial);
            var linhas = Linhas(remessa.Arquivo);
            // Header, one detail for the only invoice passed in (semBoleto is left out), and
            // trailer.
            Assert.Equal(3, linhas.Length);
            Assert.All(linhas, l => Assert.Equal(400, l.Length));
            Assert.StartsWith("01REMESSA01COBRANCA", linhas[0]);
            Assert.Equal("237BRADESCO", Campo(linhas[0], 77, 87));
            // Positions 111-117 hold the remittance sequence, 7, padded to seven digits.
            Assert.Equal("0000007", Campo(linhas[0], 111, 117));
            var detalhe = linhas[1];
            Assert.Equal(fatura.Id.ToString().PadRight(25), Campo(detalhe, 38, 62));
            // Fine of 2%, nosso número = the invoice's Id, value 100,00, protest after 5 days, interest of 0,10 a day.
            Assert.Equal("20200", Campo(detalhe, 66, 70));
            Assert.Equal(fatura.Id.ToString().PadLeft(11, '0'), Campo(detalhe, 71, 81));
            // Due date as ddMMyy, then the value in cents over 13 digits: 100,00 gives
            // 0000000010000.
            Assert.Equal(fatura.Vencimento.ToString("ddMMyy") + "0000000010000", Campo(detalhe, 121, 139));
            Assert.Equal("0605", Campo(detalhe, 157, 160));
            Assert.Equal("0000000000010", Campo(detalhe, 161, 173));
            // The same fourteen digits that the Sicredi segment Q carries at positions 20-33, with
            // two characters before them.
            Assert.Equal("0222333444000181", Campo(detalhe, 219, 234));
            Assert.StartsWith("9", linhas[2]);

            var boleto = Assert.Single(remessa.Boletos);
            Assert.Equal(fatura.Id.ToString(), boleto.Documento);
            // The stored slip is HTML. It shows the bank code with its digit and the fine text.
            var html = Encoding.UTF8.GetString(new FaturaBoletoDal(cx).Carregar(fatura).Arquivo);
            Assert.Contains("<body style=\"width: 21cm;\">", html);
            Assert.Contains("237-2", html);
            Assert.Contains("Cobrar Multa de", html);
            // This stored flag is what makes FaturaJaEmitidaNoBancoNaoEntraEmOutraRemessa refuse a
            // second remittance.
            Assert.True(new FaturaDal(cx).Carregar(fatura.Id).BoletoEmitido);

            var pasta = Directory.CreateTempSubdirectory().FullName;
            BoletoBll.GerarArquivos(remessa, pasta);
            // The remittance is written as remessa{Sequencia}.rem with exactly the generated
            // bytes.
            Assert.Equal(remessa.Arquivo, File.ReadAllBytes(Path.Combine(pasta, "remessa7.rem")));

            // The bank pays 101,50 for the first (1,50 of interest) and reports the other, which had no boleto.
            var hoje = DateTime.Today.ToString("ddMMyy");
            // Header, a detail for the invoice that has a boleto, a detail for semBoleto, and a
            // trailer; positions 395-400 number the records 1 to 4. The paid value at 254 is
            // 101,50 against a face value of 100,00.
            var retorno = Retorno(pasta, "retorno.ret", new[]
            {
                Registro(400, (1, "02RETORNO01COBRANCA"), (77, "237BRADESCO"), (395, "000001")),
                Registro(400, (1, "1"), (25, "012340012345"), (38, fatura.Id.ToString()), (71, fatura.Id.ToString().PadLeft(11, '0')), (109, "06" + hoje),
                    (147, fatura.Vencimento.ToString("ddMMyy") + "0000000010000"), (176, "0000000000250"), (254, "0000000010150"), (296, hoje), (395, "000002")),
                Registro(400, (1, "1"), (38, semBoleto.Id.ToString()), (109, "06" + hoje), (153, "0000000008000"), (254, "0000000008000"), (395, "000003")),
                Registro(400, (1, "9"), (395, "000004"))
            });
            // Filled in by TratarRetorno with a status line for each file.
            string resposta = null;
            var retornos = BoletoBll.TratarRetorno(conta, new[] { retorno }, ref resposta);

            Assert.Equal("retorno.ret: processado com sucesso", resposta);
            // A return file is deleted once it has been processed.
            Assert.False(File.Exists(retorno));
            // The report's warning comes from the detail for semBoleto.
            Assert.Contains("Boleto não estava marcado como emitido", Assert.Single(retornos).Relatorio);
            var paga = new FaturaDal(cx).Carregar(fatura.Id);
            Assert.True(paga.Baixado);
            // 101,50 paid minus 100,00 face value.
            Assert.Equal(1.50m, paga.Juros);
            Assert.False(new FaturaDal(cx).Carregar(semBoleto.Id).Baixado);
            // A single movement for the whole amount paid, interest included.
            var movimento = Assert.Single(new ContaMovimentacaoDal(cx).Listar(conta: conta));
            Assert.Equal(101.50m, movimento.Valor);
        }

        /// <summary>
        /// The caller's copy of the invoice still reads "not emitted" after its first remittance;
        /// the stored flag refuses a second slip.
        /// </summary>
        [Fact]
        public void FaturaJaEmitidaNoBancoNaoEntraEmOutraRemessa()
        {
            var conta = _db.NovaConta(237, c => { c.AgenciaNumero = "1234"; c.ContaNumero = "0012345"; c.ContaDigito = "6"; c.Carteira = "09"; c.Cedente = "4567890"; c.LayoutBoleto = LayoutRemessa.Cnab400; });
            var fatura = _db.NovaFatura(100);
            GerarRemessa(conta, fatura);

            // The same caller object is passed again; the second attempt fails with an
            // ArgumentException.
            Assert.StartsWith("Existem faturas com boleto já emitido", Assert.Throws<ArgumentException>(() => GerarRemessa(conta, fatura)).Message);
        }

        [Fact]
        public void Sicredi240_RemessaComSegmentosPQRENossoNumeroDeCincoDigitosERetornoQueLiquida()
        {
            var conta = _db.NovaConta(748, c =>
            {
                c.AgenciaNumero = "0100"; c.CodigoOperacao = "02"; c.Cedente = "12345"; c.ContaNumero = "98765"; c.Carteira = "1";
                c.LayoutBoleto = LayoutRemessa.Cnab240; c.Sequencial = 1; c.Multa = 2;
            });
            var fatura = _db.NovaFatura(250.40m, 15);

            var remessa = GerarRemessa(conta, fatura);

            var linhas = Linhas(remessa.Arquivo);
            Assert.All(linhas, l => Assert.Equal(240, l.Length));
            // Position 8 (index 7) holds the record type, and for details position 14 holds the
            // segment letter. The file therefore reads: file header, batch header, segments P, Q
            // and R, batch trailer, file trailer.
            Assert.Equal(new[] { "0", "1", "3P", "3Q", "3R", "5", "9" }, linhas.Select(l => l[7] == '3' ? "3" + l[13] : l[7].ToString()));
            Assert.All(linhas, l => Assert.StartsWith("748", l));
            var p = linhas[2];
            // Sicredi keeps the last five digits of the Id, after the year and generation byte 2.
            Assert.Equal(DateTime.Today.ToString("yy") + "2" + (fatura.Id % 100000).ToString("00000"), Campo(p, 38, 45));
            // Due date as ddMMyyyy, then cents over 15 digits: 250,40 gives 000000000025040.
            Assert.Equal(fatura.Vencimento.ToString("ddMMyyyy") + "000000000025040", Campo(p, 78, 100));
            Assert.Equal(fatura.Id.ToString().PadRight(25), Campo(p, 196, 220));
            Assert.Equal("22333444000181", Campo(linhas[3], 20, 33));
            // The batch trailer counts the batch's 5 records: batch header, P, Q, R and batch
            // trailer.
            Assert.Equal("000005", Campo(linhas[5], 18, 23));
            // The file trailer counts all 7 records.
            Assert.Equal("000007", Campo(linhas[6], 24, 29));

            var pasta = Directory.CreateTempSubdirectory().FullName;
            BoletoBll.GerarArquivos(remessa, pasta);
            // The file name starts with the Cedente, 12345, and it is the only file in the folder.
            Assert.Equal(remessa.Arquivo, File.ReadAllBytes(Assert.Single(Directory.GetFiles(pasta, "12345*"))));

            var hoje = DateTime.Today.ToString("ddMMyyyy");
            // Segment T copies positions 38-57 of the remittance's segment P, so it names the same
            // nosso número. Segment U reports 250,40 paid, with today as both dates.
            var retorno = Retorno(pasta, "retorno.ret", new[]
            {
                Registro(240, (1, "74800000"), (144, hoje)),
                Registro(240, (1, "74800013"), (9, "00001T 06"), (38, Campo(p, 38, 57)), (82, "000000000025040"), (106, fatura.Id.ToString()), (149, "CONSTRUTORA PAGADORA")),
                Registro(240, (1, "74800013"), (9, "00002U 06"), (78, "000000000025040000000000025040"), (138, hoje + hoje)),
                Registro(240, (1, "74800015")),
                Registro(240, (1, "74899999"))
            });
            string resposta = null;
            BoletoBll.TratarRetorno(conta, new[] { retorno }, ref resposta);

            Assert.Equal("retorno.ret: processado com sucesso", resposta);
            using var cx = new Conexao();
            Assert.True(new FaturaDal(cx).Carregar(fatura.Id).Baixado);
            // Paid equals the face value, so the movement is exactly 250,40.
            Assert.Equal(250.40m, Assert.Single(new ContaMovimentacaoDal(cx).Listar(conta: conta)).Valor);
        }
    }
}
