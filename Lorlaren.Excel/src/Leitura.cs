/*
 * Loads a CSV file or the first worksheet of an Excel file into an in-memory jagged array. Ler
 * then reads from it by zero-based row and column. Carregar picks the reader by extension,
 * ignoring case: ".csv" is split line by line on DelimitadorCsv, and any other extension is opened
 * with ClosedXML. TotalLinhas and TotalColunas are reset on each load. The constructor loads at
 * once with the default ';'; to use another delimiter, set it and call Carregar again.
 */
using ClosedXML.Excel;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lorlaren.Excel
{
    public sealed class Leitura : IDisposable
    {
        #region Atributes
        object[][] ArquivoArray { get; set; }
        #endregion

        #region AttributeCancas
        public char DelimitadorCsv { get; set; } = ';';
        public int TotalColunas { get; set; }
        public int TotalLinhas { get; set; }
        #endregion Atributes

        public Leitura(string _file)
        {
            Carregar(_file);
        }

        public void Dispose()
        {
        }

        public void Carregar(string _file)
        {
            Dispose();
            FileInfo info = new FileInfo(_file);

            if (info.Extension.ToLower() == ".csv")
            {
                using (var reader = new StreamReader(_file))
                {
                    var lstLines = new List<object[]>();
                    TotalLinhas = 0;
                    TotalColunas = 0;

                    while (!reader.EndOfStream)
                    {
                        // A line with no delimiter yields one field, so an empty line becomes a
                        // row holding one empty string.
                        object[] line = reader.ReadLine().Split(DelimitadorCsv);
                        lstLines.Add(line);
                        // Each line overwrites TotalColunas, so it ends as the field count of the
                        // last line. For example, "a;b;c" then "d;e" give 2. Each row keeps its
                        // own length.
                        TotalColunas = line.Length;
                    }

                    TotalLinhas = lstLines.Count;

                    ArquivoArray = lstLines.ToArray();
                }
            }
            else
            {
                using (FileStream fs = File.Open(_file, FileMode.Open, FileAccess.Read))
                {
                    using (XLWorkbook arquivo = new XLWorkbook(fs))
                    {
                        var lstLines = new List<object[]>();

                        IXLWorksheet planilhaAtual = arquivo.Worksheets.FirstOrDefault();
                        var cells = planilhaAtual.Cells().ToList();

                        // An empty sheet gives 0 for both counts and an empty array. The counts
                        // start at row and column 1, so leading blank rows and columns come back
                        // as empty strings.
                        TotalLinhas = planilhaAtual.LastRowUsed()?.RowNumber() ?? 0;
                        TotalColunas = planilhaAtual.LastColumnUsed()?.ColumnNumber() ?? 0;

                        for (int r = 0; r < TotalLinhas; r++)
                        {
                            // Excel positions are 1-based and the array is 0-based, hence r + 1
                            // and c + 1. Values are stored as text, the same as CSV fields.
                            object[] row = new string[TotalColunas];
                            for (int c = 0; c < TotalColunas; c++)
                            {
                                row[c] = planilhaAtual.Cell(r + 1, c + 1).Value.ToString();
                            }
                            lstLines.Add(row);
                        }
                        ArquivoArray = lstLines.ToArray();
                    }
                }
            }
        }

        public object Ler(int linha, int coluna)
        {
            // Ler(0, 0) returns cell A1, or the first field of the first CSV line.
            return ArquivoArray[linha][coluna];
        }
    }
}
