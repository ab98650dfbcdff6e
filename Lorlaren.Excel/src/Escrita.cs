/*
 * Builds an Excel workbook in memory with ClosedXML and writes styled values into one current
 * worksheet. Iniciar must run first, since every other method works through the workbook or sheet
 * it creates. Escrever reads IsCabecalho and Zebra on each call, so the caller toggles them
 * between writes to switch between header style and alternating row fills. Finalizar closes the
 * table with a bottom border, and Salvar writes the workbook to disk.
 */
using ClosedXML.Excel;

using System;
using System.Linq;

namespace Lorlaren.Excel
{
    public sealed class Escrita : IDisposable
    {
        #region Atributes
        XLWorkbook Arquivo { get; set; }

        IXLWorksheet PlanilhaAtual { get; set; }
        #endregion
        public bool IsCabecalho { get; set; }
        public bool Zebra { get; set; }
        public Escrita()
        {
            IsCabecalho = false;
            Zebra = false;
        }
        ~Escrita()
        {
            // Dispose checks for a null workbook, so running it here after an explicit Dispose
            // does nothing more.
            Dispose();
        }

        public void Dispose()
        {
            if (Arquivo != null)
            {
                PlanilhaAtual = null;
                Arquivo.Dispose();
                Arquivo = null;
            }
        }

        public void Iniciar()
        {
            Arquivo = new XLWorkbook();
            // FirstOrDefault gives null when the new workbook has no sheet; one is then added, so
            // PlanilhaAtual is set after Iniciar.
            PlanilhaAtual = Arquivo.Worksheets.FirstOrDefault();
            if (PlanilhaAtual == null)
            {
                PlanilhaAtual = Arquivo.AddWorksheet();
            }
        }

        public void SelecionarWorksheet(string nome)
        {
            // The lookup goes through the current sheet's workbook, so it needs a sheet from
            // Iniciar.
            PlanilhaAtual = PlanilhaAtual.Workbook.Worksheet(nome);
        }

        public void RenomearWorksheet(string nome)
        {
            PlanilhaAtual.Name = nome;
        }

        public void Escrever(int linha, int coluna, object value)
        {
            PlanilhaAtual.Cell(linha, coluna).Value = value;

            // A header cell becomes bold, light gray, centered, with a thin bottom border. Any
            // other cell only gets a fill: White when Zebra is true, WhiteSmoke when false.
            if (IsCabecalho)
            {
                PlanilhaAtual.Cell(linha, coluna).Style.Font.Bold = true;
                PlanilhaAtual.Cell(linha, coluna).Style.Fill.BackgroundColor = XLColor.LightGray;
                PlanilhaAtual.Cell(linha, coluna).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                PlanilhaAtual.Cell(linha, coluna).Style.Border.BottomBorder = XLBorderStyleValues.Thin;
            }
            else
            PlanilhaAtual.Cell(linha, coluna).Style.Fill.BackgroundColor = Zebra ? XLColor.White : XLColor.WhiteSmoke;
        }

        public void Finalizar()
        {
            // The bottom border runs from column 1 to the last used column on the last used row.
            int ultLinha = PlanilhaAtual.LastRowUsed().RowNumber();

            for (int i = 1; i <= PlanilhaAtual.LastColumnUsed().ColumnNumber(); i++)
            {
                PlanilhaAtual.Cell(ultLinha, i).Style.Border.BottomBorder = XLBorderStyleValues.Thin;
            }
        }
        public void Salvar(string path)
        {
            Arquivo.SaveAs(path);
        }
    }
}
