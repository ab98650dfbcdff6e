// Stand-in for FastReport (the FastReport .NET report engine). Replaces FastReport.Export.ExportBase:
// writes the prepared report into a file format.
using System.Collections.Generic;
using System.IO;

namespace FastReport.Export
{
    public abstract class ExportBase
    {
        public bool ShowProgress { get; set; } = true;

        internal abstract void Write(IList<string> lines, Stream stream);
    }
}
