// Stand-in for FastReport (the FastReport .NET report engine). Replaces FastReport.Data.DataSourceBase:
// one registered business-object data source.
using System.Collections;

namespace FastReport.Data
{
    public class DataSourceBase
    {
        internal DataSourceBase(string name, IEnumerable data, int maxNestingLevel)
        {
            Name = name;
            Data = data;
            MaxNestingLevel = maxNestingLevel;
        }

        public string Name { get; }

        public bool Enabled { get; set; }

        internal IEnumerable Data { get; }

        internal int MaxNestingLevel { get; }
    }
}
