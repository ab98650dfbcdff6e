/*
 * Checks the PDFs that FuncoesDesktop builds by decoding their bytes as Latin-1 and searching for
 * PDF text operators of the form "(text) '". The boleto test checks how markup, styles, scripts,
 * entities and parentheses are handled; the paging test checks the page count and that each
 * cross-reference entry points at its object. A third test checks the temporary-path helper
 * against the file system.
 */
using Lorlaren.Business;
using Lorlaren.UI.Desktop.Shared;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Lorlaren.UI.Desktop.Tests
{
    public class FuncoesDesktopTests
    {
        /// <summary>
        /// A small boleto page: the style and script contents must not reach the PDF, entities such
        /// as &amp;aacute; and &amp;nbsp; must become characters, cells in a row must end up on one
        /// line, and the parentheses in "(A)" must be escaped.
        /// </summary>
        private const string Boleto =
            "<html><head><style>td { color: red; }</style><script>var x = '(nao)';</script></head><body>" +
            "<table><tr><td>Banco do Exemplo</td><td>237-2</td></tr>" +
            "<tr><td>Linha digit&aacute;vel</td><td>23790.12345 60000.000001 (A)</td></tr></table>" +
            "<p>Pag&aacute;vel em qualquer banco&nbsp;at&eacute; o vencimento</p>Sacado: Jo&atilde;o<br/>Valor: R$ 150,00</body></html>";

        [Fact]
        public void BoletoHtmlToPdf_escreve_o_texto_do_boleto_num_pdf()
        {
            byte[] pdf = FuncoesDesktop.BoletoHtmlToPdf(Encoding.UTF8.GetBytes(Boleto));
            // Latin-1 maps each byte to exactly one char, so string offsets equal byte offsets,
            // which the xref offsets below depend on.
            string texto = Encoding.Latin1.GetString(pdf);

            Assert.StartsWith("%PDF-1.4", texto);
            Assert.EndsWith("%%EOF\n", texto);
            Assert.Contains("(Banco do Exemplo  237-2) '", texto);
            // Cells in one row are joined with two spaces, and "(A)" appears as "\(A\)", as PDF
            // string syntax requires.
            Assert.Contains("(Linha digitável  23790.12345 60000.000001 \\(A\\)) '", texto);
            Assert.Contains("(Pagável em qualquer banco até o vencimento) '", texto);
            Assert.Contains("(Sacado: João) '", texto);
            Assert.Contains("(Valor: R$ 150,00) '", texto);
            Assert.DoesNotContain("color: red", texto);
            Assert.DoesNotContain("nao", texto);
        }

        [Fact]
        public void TextoParaPdf_reparte_as_linhas_em_paginas_e_aponta_cada_objeto_no_xref()
        {
            var linhas = Enumerable.Range(1, 200).Select(i => $"Linha {i}").ToList();
            byte[] pdf = FuncoesDesktop.TextoParaPdf(linhas);
            string texto = Encoding.Latin1.GetString(pdf);

            // The 200 lines must fill three pages, shown by "/Count 3" in the page tree.
            Assert.Contains("/Count 3", texto);
            Assert.Contains("(Linha 80) '", texto);
            Assert.Contains("(Linha 200) '", texto);

            // startxref gives the byte offset of the xref table, which must start exactly at that
            // offset.
            int inicioXref = int.Parse(Regex.Match(texto, @"startxref\n(\d+)").Groups[1].Value);
            Assert.StartsWith("xref", texto.Substring(inicioXref));
            var posicoes = Regex.Matches(texto.Substring(inicioXref), @"(\d{10}) 00000 n").Select(m => int.Parse(m.Groups[1].Value)).ToList();
            // The test expects nine in-use entries: three objects plus two per page for the three
            // pages. Each offset must land on "N 0 obj" with N counting up from 1.
            Assert.Equal(3 + 2 * 3, posicoes.Count);
            for (int i = 0; i < posicoes.Count; i++)
                Assert.StartsWith($"{i + 1} 0 obj", texto.Substring(posicoes[i]));
        }

        [Fact]
        public void GetNovoPathPdfEmail_da_um_arquivo_novo_na_pasta_temporaria_da_sessao()
        {
            // "Histórico/Logs" must give the file name "Histórico_Logs.pdf" and a blank title must
            // give "Documento.pdf". Each call must give its own folder under
            // Sessao.Current.Temp\Email; the folder must exist and the file must not yet exist.
            string primeiro = FuncoesDesktop.GetNovoPathPdfEmail("Histórico/Logs");
            string segundo = FuncoesDesktop.GetNovoPathPdfEmail("Histórico/Logs");

            Assert.StartsWith(Path.Combine(Sessao.Current.Temp, "Email"), primeiro);
            Assert.Equal("Histórico_Logs.pdf", Path.GetFileName(primeiro));
            Assert.True(Directory.Exists(Path.GetDirectoryName(primeiro)));
            Assert.False(File.Exists(primeiro));
            Assert.NotEqual(Path.GetDirectoryName(primeiro), Path.GetDirectoryName(segundo));
            Assert.Equal("Documento.pdf", Path.GetFileName(FuncoesDesktop.GetNovoPathPdfEmail("  ")));
        }
    }
}
