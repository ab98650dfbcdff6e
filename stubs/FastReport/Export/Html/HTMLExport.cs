// Stand-in for FastReport (the FastReport .NET report engine). Replaces FastReport.Export.Html.HTMLExport:
// the prepared lines as one preformatted HTML page.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace FastReport.Export.Html
{
    public class HTMLExport : ExportBase
    {
        internal override void Write(IList<string> lines, Stream stream)
        {
            var bytes = Encoding.UTF8.GetBytes("<html><body><pre>\n" + WebUtility.HtmlEncode(string.Join("\n", lines)) + "\n</pre></body></html>\n");
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
