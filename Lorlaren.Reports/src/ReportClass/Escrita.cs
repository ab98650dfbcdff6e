/*
 * Writes values cell by cell into an Excel workbook built with ClosedXML, sending every write to
 * one current worksheet. Iniciar must run first because it creates the workbook and picks or adds
 * its first sheet; before that, the other methods hit a null reference. IsCabecalho and Zebra are
 * read on each write, so callers can toggle them between rows. Callers then call Finalizar, Salvar
 * and Dispose, which the finalizer also runs.
 */
using ClosedXML.Excel;
using System;
using System.Linq;

namespace Lorlaren.Reports.ReportClass
{
    class Escrita : IDisposable
    {
        private XLWorkbook Arquivo { get; set; }
        private IXLWorksheet PlanilhaAtual { get; set; }

        public bool IsCabecalho { get; set; }

        public bool Zebra { get; set; }

        public Escrita()
        {
            IsCabecalho = false;
            Zebra = false;
        }

        ~Escrita()
        {
            Dispose();
        }

        /// <summary>
        /// Does nothing once Arquivo is null, so the explicit call and the later finalizer call do
        /// not dispose the workbook twice.
        /// </summary>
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

            PlanilhaAtual = Arquivo.Worksheets.FirstOrDefault();

            if (PlanilhaAtual == null)
            {
                PlanilhaAtual = Arquivo.AddWorksheet();
            }
        }

        public void SelecionarWorksheet(string nome)
        {
            PlanilhaAtual = PlanilhaAtual.Workbook.Worksheet(nome);
        }

        public void RenomearWorksheet(string nome)
        {
            PlanilhaAtual.Name = nome;
        }

        public void Escrever(int linha, int coluna, object value)
        {
            PlanilhaAtual.Cell(linha, coluna).Value = value;

            if (IsCabecalho)
            {
                PlanilhaAtual.Cell(linha, coluna).Style.Font.Bold = true;
                PlanilhaAtual.Cell(linha, coluna).Style.Fill.BackgroundColor = XLColor.LightGray;
                PlanilhaAtual.Cell(linha, coluna).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                PlanilhaAtual.Cell(linha, coluna).Style.Border.BottomBorder = XLBorderStyleValues.Thin;
            }

            PlanilhaAtual.Cell(linha, coluna).Style.Fill.BackgroundColor = Zebra ? XLColor.White : XLColor.WhiteSmoke;
        }

        public void Finalizar()
        {
            // Adds a thin bottom border along the last used row, for columns starting at 1 while
            // below the last used column number.
            var limit = PlanilhaAtual.LastRowUsed().RowNumber();

            for (int coluna = 1; coluna < PlanilhaAtual.LastColumnUsed().ColumnNumber(); coluna++)
            {
                PlanilhaAtual.Cell(limit, coluna).Style.Border.BottomBorder = XLBorderStyleValues.Thin;
            }
        }

        public void Salvar(string path)
        {
            Arquivo.SaveAs(path);
        }
    }
}
