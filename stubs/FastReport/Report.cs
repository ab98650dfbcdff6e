// Stand-in for FastReport (the FastReport .NET report engine). Replaces FastReport.Report: it keeps
// the registered data sources and the parameters a template declares, and renders them as plain
// text lines (prepared file, PDF export, printing to a spool file).
using FastReport.Data;
using FastReport.Export;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace FastReport
{
    public class Report : IDisposable
    {
        private readonly List<DataSourceBase> _dataSources = new List<DataSourceBase>();
        private readonly List<KeyValuePair<string, object>> _parameters = new List<KeyValuePair<string, object>>();
        private List<string> _prepared;

        public string ReportName { get; private set; } = string.Empty;

        public PrintSettings PrintSettings { get; } = new PrintSettings();

        public bool IsPrepared => _prepared != null;

        public void RegisterData(IEnumerable data, string name)
        {
            RegisterData(data, name, 1);
        }

        /// <summary>
        /// Registering a name again replaces its data. A new source starts disabled.
        /// </summary>
        public void RegisterData(IEnumerable data, string name, int maxNestingLevel)
        {
            _dataSources.RemoveAll(d => d.Name == name);
            _dataSources.Add(new DataSourceBase(name, data, maxNestingLevel));
        }

        /// <summary>
        /// Null when no source of that name was registered.
        /// </summary>
        public DataSourceBase GetDataSource(string name)
        {
            return _dataSources.FirstOrDefault(d => d.Name == name);
        }

        public void Load(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
            {
                Load(stream);
            }
            if (ReportName.Length == 0)
                ReportName = Path.GetFileNameWithoutExtension(fileName);
        }

        /// <summary>
        /// Reads a template (.frx XML). The registered data stays; the parameters become the ones the
        /// template declares, and the data sources it names are enabled.
        /// </summary>
        public void Load(Stream stream)
        {
            var doc = XDocument.Load(stream);
            ReportName = (string)doc.Root.Attribute("ReportName") ?? string.Empty;
            _parameters.Clear();
            foreach (var par in doc.Descendants("Parameter"))
                _parameters.Add(new KeyValuePair<string, object>((string)par.Attribute("Name"), (string)par.Attribute("Value")));
            foreach (var ds in doc.Descendants("BusinessObjectDataSource"))
            {
                var source = GetDataSource((string)ds.Attribute("ReferenceName") ?? (string)ds.Attribute("Name"));
                if (source != null)
                    source.Enabled = true;
            }
            _prepared = null;
        }

        /// <summary>
        /// Sets a parameter the loaded template declares; other names are ignored.
        /// </summary>
        public void SetParameterValue(string name, object value)
        {
            int i = _parameters.FindIndex(p => p.Key == name);
            if (i >= 0)
                _parameters[i] = new KeyValuePair<string, object>(name, value);
        }

        public void Prepare()
        {
            var lines = new List<string> { "Report " + ReportName };
            foreach (var par in _parameters)
                lines.Add($"Parameter {par.Key} = {Renderer.Format(par.Value)}");
            foreach (var ds in _dataSources.Where(d => d.Enabled))
                Renderer.Render(ds, lines);
            _prepared = lines;
        }

        public void SavePrepared(string fileName)
        {
            File.WriteAllLines(fileName, Prepared());
        }

        public void Export(ExportBase export, string fileName)
        {
            using (var stream = File.Create(fileName))
            {
                Export(export, stream);
            }
        }

        public void Export(ExportBase export, Stream stream)
        {
            export.Write(Prepared(), stream);
        }

        /// <summary>
        /// Sends the prepared pages to PrintSettings.Printer: here a text file in the printer's spool
        /// folder under the temp path (FastReport.Print/&lt;printer or "default"&gt;).
        /// </summary>
        public void Print()
        {
            string printer = string.IsNullOrWhiteSpace(PrintSettings.Printer) ? "default" : string.Concat(PrintSettings.Printer.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            string folder = Path.Combine(Path.GetTempPath(), "FastReport.Print", printer);
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, $"{DateTime.Now:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}.txt"), Prepared());
        }

        /// <summary>
        /// The report designer is a window of the real package; this stand-in has none.
        /// </summary>
        public void Design(bool modal)
        {
            throw new NotSupportedException("The report designer is not part of the FastReport stand-in.");
        }

        private List<string> Prepared()
        {
            if (_prepared == null)
                Prepare();
            return _prepared;
        }

        public void Dispose()
        {
            _dataSources.Clear();
            _prepared = null;
        }
    }

    public class PrintSettings
    {
        public bool ShowDialog { get; set; } = true;

        public string Printer { get; set; } = string.Empty;
    }
}
