// Stand-in for OpenAC.Net.Core and OpenAC.Net.DFe.Core: the extensions and the document base classes
// the program uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace OpenAC.Net.Core.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>True when the value equals one of the given values.</summary>
        public static bool IsIn(this object value, params object[] values)
        {
            return values.Any(v => Equals(value, v));
        }

        /// <summary>True for null, and for a string that is empty or white space.</summary>
        public static bool IsNull<T>(this T value)
        {
            return value == null || (value is string s && string.IsNullOrWhiteSpace(s));
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}

namespace OpenAC.Net.DFe.Core.Common
{
    public enum DFeTipoAmbiente
    {
        [XmlEnum("1")] Producao = 1,
        [XmlEnum("2")] Homologacao = 2
    }
}

namespace OpenAC.Net.DFe.Core.Collection
{
    public class DFeCollection<T> : List<T> where T : new()
    {
        /// <summary>Adds a new item and returns it.</summary>
        public T AddNew()
        {
            var item = new T();
            Add(item);
            return item;
        }
    }
}

namespace OpenAC.Net.DFe.Core.Document
{
    /// <summary>A fiscal document that reads and writes its own XML.</summary>
    public abstract class DFeDocument<TDocument> where TDocument : DFeDocument<TDocument>
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(TDocument));

        public static TDocument Load(Stream stream)
        {
            return (TDocument)Serializer.Deserialize(stream);
        }

        public static TDocument Load(string xml)
        {
            return Load(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
        }

        public string GetXml()
        {
            var sb = new StringBuilder();
            var ns = new XmlSerializerNamespaces();
            ns.Add(string.Empty, string.Empty);
            using (var w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
                Serializer.Serialize(w, this, ns);
            return sb.ToString();
        }
    }
}
