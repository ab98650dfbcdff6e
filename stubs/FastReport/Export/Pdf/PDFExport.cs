// Stand-in for FastReport (the FastReport .NET report engine). Replaces FastReport.Export.Pdf.PDFExport:
// a plain PDF 1.4 file, the prepared lines in Courier on A4 pages, with Creator and Author in its
// document information.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace FastReport.Export.Pdf
{
    public class PDFExport : ExportBase
    {
        private const int LinhasPorPagina = 72;
        private const int ColunasPorLinha = 100;

        public string Creator { get; set; } = string.Empty;

        public string Author { get; set; } = string.Empty;

        /// <summary>
        /// Write never reads TextInCurves, ShowPrintDialog, HideWindowUI or HideToolbar, so the
        /// file comes out the same whatever they hold. FastReport's PDF export uses them to draw
        /// text as curves and to set print and viewer options in the file.
        /// </summary>
        public bool TextInCurves { get; set; }

        public bool ShowPrintDialog { get; set; }

        public bool HideWindowUI { get; set; }

        public bool HideToolbar { get; set; }

        internal override void Write(IList<string> lines, Stream stream)
        {
            var wrapped = lines.SelectMany(l => Enumerable.Range(0, System.Math.Max(1, (l.Length + ColunasPorLinha - 1) / ColunasPorLinha))
                .Select(i => l.Substring(i * ColunasPorLinha, System.Math.Min(ColunasPorLinha, l.Length - i * ColunasPorLinha)))).ToList();
            var pages = Enumerable.Range(0, System.Math.Max(1, (wrapped.Count + LinhasPorPagina - 1) / LinhasPorPagina))
                .Select(p => wrapped.Skip(p * LinhasPorPagina).Take(LinhasPorPagina).ToList()).ToList();

            // Objects: 1 catalog, 2 pages, 3 font, 4 info, then a page and its content per page.
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                $"<< /Type /Pages /Kids [{string.Join(" ", pages.Select((_, i) => $"{5 + 2 * i} 0 R"))}] /Count {pages.Count} >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>",
                $"<< /Creator ({Escape(Creator)}) /Author ({Escape(Author)}) /Producer (FastReport stand-in) >>"
            };
            for (int i = 0; i < pages.Count; i++)
            {
                var content = new StringBuilder("BT /F1 8 Tf 11 TL 30 820 Td\n");
                foreach (var line in pages[i])
                    content.Append('(').Append(Escape(line)).Append(") '\n");
                content.Append("ET");
                objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {6 + 2 * i} 0 R >>");
                objects.Add($"<< /Length {Encoding.Latin1.GetByteCount(content.ToString())} >>\nstream\n{content}\nendstream");
            }

            var pdf = new MemoryStream();
            void Put(string text)
            {
                var bytes = Encoding.Latin1.GetBytes(text);
                pdf.Write(bytes, 0, bytes.Length);
            }
            Put("%PDF-1.4\n");
            var offsets = new List<long>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Position);
                Put($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            long xref = pdf.Position;
            Put($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets)
                Put($"{offset:D10} 00000 n \n");
            Put($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R /Info 4 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            pdf.Position = 0;
            pdf.CopyTo(stream);
        }

        private static string Escape(string text)
        {
            return (text ?? string.Empty).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
        }
    }
}
