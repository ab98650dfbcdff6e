/*
 * Writes a one-row stock movement sheet with Escrita and reads the file back with Leitura, then
 * checks each cell against the saved movement. The test creates a product with an entry of 12
 * through the shared database fixture and lists the last day's movements with CargaBusca.Grade. It
 * writes them in the export's column order. Escrita takes 1-based rows and columns while Leitura
 * takes 0-based ones, so the header written at column 5 is read back with Ler(0, 4).
 */
using System;
using System.IO;
using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Excel;
using Xunit;

namespace Lorlaren.Business.Tests
{
    /// <summary>
    /// The stock movement export (EstoqueMovimentacao_ViewModel.ExportarExcelCommand writes it with
    /// Escrita, in this layout) read back with Leitura.
    /// </summary>
    [Collection("Database")]
    public sealed class ExcelTests
    {
        readonly DatabaseFixture _db;
        public ExcelTests(DatabaseFixture db) { _db = db; }

        [Fact]
        public void Escrita_ExportacaoDeMovimentacoes_LeituraDevolveCadaCelula()
        {
            using var cx = new Conexao();
            var produto = _db.NovoProduto(cx);
            _db.Entrada(cx, produto, 12);
            var movs = new EstoqueMovimentacaoDal(cx).Listar(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1), produto: produto, carga: CargaBusca.Grade);
            // Assert.Single fails unless the product's entry is the only movement in the window,
            // so the sheet has exactly one data row.
            var mov = Assert.Single(movs);
            // A GUID name in the temp folder keeps runs from sharing a file, and the finally block
            // deletes it even when an assertion fails.
            var arquivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
            try
            {
                using (var ex = new Escrita())
                {
                    ex.Iniciar();
                    ex.RenomearWorksheet("Estoque-Movimentação");
                    ex.IsCabecalho = true;
                    var cabecalho = new[] { "# ID", "Data/Hora", "Usuário", "Produto", "Depósito", "Lote", "Origem", "Estoque", "Reservado" };
                    for (int c = 0; c < cabecalho.Length; c++)
                        ex.Escrever(1, c + 1, cabecalho[c]);
                    ex.IsCabecalho = false;
                    var linha = 2;
                    foreach (var m in movs)
                    {
                        ex.Escrever(linha, 1, m.Id);
                        ex.Escrever(linha, 2, m.Inclusao);
                        ex.Escrever(linha, 3, m.Usuario.Nome);
                        ex.Escrever(linha, 4, m.Produto.Nome);
                        ex.Escrever(linha, 5, m.Deposito?.Nome);
                        ex.Escrever(linha, 6, m.Lote);
                        ex.Escrever(linha, 7, m.Origem);
                        ex.Escrever(linha, 8, m.Estoque);
                        ex.Escrever(linha, 9, m.Reservado);
                        // Zebra flips after each data row, so consecutive rows alternate it as the
                        // export does.
                        ex.Zebra = !ex.Zebra;
                        linha++;
                    }
                    ex.Finalizar();
                    ex.Salvar(arquivo);
                }

                using var leitura = new Leitura(arquivo);
                // Two rows means the header plus the one movement, and nine columns match the
                // header array.
                Assert.Equal(2, leitura.TotalLinhas);
                Assert.Equal(9, leitura.TotalColunas);
                Assert.Equal("Depósito", leitura.Ler(0, 4));
                Assert.Equal(mov.Id.ToString(), leitura.Ler(1, 0));
                // Dates and numbers come back as text in the current culture, so they are parsed
                // with it, and the time is compared within one second rather than exactly.
                var dataHora = DateTime.Parse((string)leitura.Ler(1, 1), System.Globalization.CultureInfo.CurrentCulture);
                Assert.True(Math.Abs((dataHora - mov.Inclusao.DateTime).TotalSeconds) < 1);
                Assert.Equal(_db.Usuario.Nome, leitura.Ler(1, 2));
                Assert.Equal(produto.Nome, leitura.Ler(1, 3));
                Assert.Equal(_db.Deposito.Nome, leitura.Ler(1, 4));
                // The movement has no lot, and its empty cell reads back as an empty string.
                Assert.Equal("", leitura.Ler(1, 5));
                Assert.Equal("Teste", leitura.Ler(1, 6));
                Assert.Equal(12m, decimal.Parse((string)leitura.Ler(1, 7), System.Globalization.CultureInfo.CurrentCulture));
                Assert.Equal(0m, decimal.Parse((string)leitura.Ler(1, 8), System.Globalization.CultureInfo.CurrentCulture));
            }
            finally
            {
                File.Delete(arquivo);
            }
        }
    }
}
