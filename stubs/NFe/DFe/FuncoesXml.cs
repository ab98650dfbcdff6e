// Stand-in for the NF-e library (DFe.Utils.FuncoesXml): turns the document classes into the XML of
// the public NF-e / CT-e layout and back. Element names are the property names (or the name given by
// [XmlElement]); a property whose declared type is abstract is written under the name of the concrete
// class it holds (ICMS00, PISAliq, comb...); null values are left out.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace DFe.Utils
{
    /// <summary>Number format of an enum whose values are written as numbers (e.g. "000" for a 3-digit code).</summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public sealed class FormatoNumeroAttribute : Attribute
    {
        public FormatoNumeroAttribute(string formato) { Formato = formato; }
        public string Formato { get; }
    }

    public static class FuncoesXml
    {
        private static readonly ConcurrentDictionary<Type, PropertyInfo[]> _propriedades = new ConcurrentDictionary<Type, PropertyInfo[]>();

        public static string ClasseParaXmlString<T>(this T objeto)
        {
            var tipo = objeto.GetType();
            var raiz = tipo.GetCustomAttribute<XmlRootAttribute>();
            var ns = raiz?.Namespace ?? string.Empty;
            var sb = new StringBuilder();
            using (var w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                EscreverElemento(w, raiz?.ElementName ?? tipo.Name, ns, objeto);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reads the first element of the XML named as T's root (the document itself, or the message inside a
        /// SOAP envelope). The flag is accepted for the callers' signature and changes nothing: unknown elements
        /// are always skipped.
        /// </summary>
        public static T XmlStringParaClasse<T>(this string input, bool ignorarElementosDesconhecidos = false) where T : class
        {
            return (T)LerObjeto(Localizar(input, typeof(T)), typeof(T));
        }

        /// <summary>The element of the XML named as the root of the type: the document itself or the first one inside it.</summary>
        internal static XmlElement Localizar(string xml, Type tipo)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(xml);
            var nome = tipo.GetCustomAttribute<XmlRootAttribute>()?.ElementName ?? tipo.Name;
            return doc.DocumentElement.LocalName == nome ? doc.DocumentElement
                : doc.DocumentElement.GetElementsByTagName("*").OfType<XmlElement>().FirstOrDefault(e => e.LocalName == nome)
                  ?? throw new ArgumentException($"O xml não contém o elemento <{nome}>");
        }

        #region Escrita

        private static void EscreverElemento(XmlWriter w, string nome, string ns, object valor)
        {
            if (valor is XmlNode no)
            {
                no.WriteTo(w);
                return;
            }
            if (IsSimples(valor.GetType()))
            {
                var texto = FormatarValor(valor);
                if (texto != null)
                    w.WriteElementString(nome, ns, texto);
                return;
            }

            w.WriteStartElement(nome, ns);
            var props = Propriedades(valor.GetType());
            foreach (var p in props.Where(x => x.GetCustomAttribute<XmlAttributeAttribute>() != null))
            {
                var v = p.GetValue(valor);
                var texto = v == null ? null : v as string ?? FormatarValor(v);
                if (texto != null)
                    w.WriteAttributeString(p.GetCustomAttribute<XmlAttributeAttribute>().AttributeName is string a && a.Length > 0 ? a : p.Name, texto);
            }
            foreach (var p in props.Where(x => x.GetCustomAttribute<XmlAttributeAttribute>() == null))
            {
                var v = p.GetValue(valor);
                if (v == null)
                    continue;
                if (p.GetCustomAttribute<XmlTextAttribute>() != null)
                {
                    w.WriteString(v as string ?? FormatarValor(v));
                    continue;
                }
                var nomeFilho = NomeElemento(p);
                if (v is string s)
                    w.WriteElementString(nomeFilho, ns, s);
                else if (v is IEnumerable lista && !(v is XmlNode))
                {
                    // [XmlArray] lists are written inside a wrapper element named by the property.
                    var envolvida = p.GetCustomAttribute<XmlArrayAttribute>() != null;
                    var nomeItem = envolvida ? p.GetCustomAttribute<XmlArrayItemAttribute>()?.ElementName : nomeFilho;
                    if (envolvida)
                        w.WriteStartElement(nomeFilho, ns);
                    foreach (var item in lista)
                        if (item != null)
                            EscreverElemento(w, TipoItem(p.PropertyType).IsAbstract || nomeItem == null ? NomeTipo(item.GetType()) : nomeItem, ns, item);
                    if (envolvida)
                        w.WriteEndElement();
                }
                else
                    EscreverElemento(w, p.PropertyType.IsAbstract ? NomeTipo(v.GetType()) : nomeFilho, ns, v);
            }
            w.WriteEndElement();
        }

        /// <summary>
        /// Text of a simple value as the layout writes it. Decimals keep at least two places ("10.50"), dates
        /// with time carry their offset, plain dates are yyyy-MM-dd, enums use their [XmlEnum] code. A
        /// MinValue date stands for "not informed" and gives null.
        /// </summary>
        public static string FormatarValor(object valor)
        {
            switch (valor)
            {
                case null: return null;
                case string s: return s;
                case decimal d: return d.ToString("0.00##########", CultureInfo.InvariantCulture);
                case DateTimeOffset dto: return dto == DateTimeOffset.MinValue ? null : dto.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);
                case DateTime dt: return dt == DateTime.MinValue ? null : dt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                case bool b: return b ? "true" : "false";
                case Enum e:
                    var campo = e.GetType().GetField(e.ToString());
                    var codigo = campo?.GetCustomAttribute<XmlEnumAttribute>()?.Name;
                    if (codigo != null)
                        return codigo;
                    // A value with no [XmlEnum] code is written as its number here, padded by a
                    // FormatoNumero format if the enum has one. This includes a declared member
                    // and a value outside the members, such as IndicadorTotal 0, which gives "0".
                    // XmlSerializer writes a declared member without [XmlEnum] by its name, and it
                    // throws on a value that is not a declared member.
                    var numero = Convert.ToInt64(e);
                    var formato = e.GetType().GetCustomAttribute<FormatoNumeroAttribute>()?.Formato;
                    return numero.ToString(formato, CultureInfo.InvariantCulture);
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return valor.ToString();
            }
        }

        #endregion

        #region Leitura

        private static object LerObjeto(XmlElement e, Type tipo)
        {
            var obj = Activator.CreateInstance(tipo, true);
            var props = Propriedades(tipo);
            foreach (var p in props)
            {
                var attr = p.GetCustomAttribute<XmlAttributeAttribute>();
                if (attr != null)
                {
                    var nome = string.IsNullOrEmpty(attr.AttributeName) ? p.Name : attr.AttributeName;
                    if (e.HasAttribute(nome))
                        p.SetValue(obj, LerValor(e.GetAttribute(nome), p.PropertyType));
                }
                else if (p.GetCustomAttribute<XmlTextAttribute>() != null)
                    p.SetValue(obj, LerValor(e.InnerText, p.PropertyType));
            }

            foreach (var filho in e.ChildNodes.OfType<XmlElement>())
            {
                var p = props.FirstOrDefault(x => x.GetCustomAttribute<XmlAttributeAttribute>() == null && NomeElemento(x) == filho.LocalName)
                        ?? props.FirstOrDefault(x => TipoItem(x.PropertyType).IsAbstract && Subtipo(TipoItem(x.PropertyType), filho.LocalName) != null);
                if (p == null)
                    continue;

                var tipoProp = p.PropertyType;
                if (typeof(XmlNode).IsAssignableFrom(tipoProp))
                {
                    p.SetValue(obj, filho);
                }
                else if (tipoProp != typeof(string) && typeof(IEnumerable).IsAssignableFrom(tipoProp))
                {
                    var lista = (IList)p.GetValue(obj);
                    if (lista == null)
                    {
                        lista = (IList)Activator.CreateInstance(tipoProp);
                        p.SetValue(obj, lista);
                    }
                    var tipoItem = TipoItem(tipoProp);
                    var itens = p.GetCustomAttribute<XmlArrayAttribute>() != null ? filho.ChildNodes.OfType<XmlElement>() : new[] { filho };
                    foreach (var item in itens)
                        lista.Add(LerFilho(item, tipoItem.IsAbstract ? Subtipo(tipoItem, item.LocalName) : tipoItem));
                }
                else
                {
                    p.SetValue(obj, LerFilho(filho, tipoProp.IsAbstract ? Subtipo(tipoProp, filho.LocalName) : tipoProp));
                }
            }
            return obj;
        }

        private static object LerFilho(XmlElement e, Type tipo)
        {
            return IsSimples(tipo) ? LerValor(e.InnerText, tipo) : LerObjeto(e, tipo);
        }

        private static object LerValor(string texto, Type tipo)
        {
            var t = Nullable.GetUnderlyingType(tipo) ?? tipo;
            if (t == typeof(string)) return texto;
            if (string.IsNullOrWhiteSpace(texto)) return null;
            texto = texto.Trim();
            if (t == typeof(decimal)) return decimal.Parse(texto, NumberStyles.Number, CultureInfo.InvariantCulture);
            if (t == typeof(DateTimeOffset)) return DateTimeOffset.Parse(texto, CultureInfo.InvariantCulture);
            if (t == typeof(DateTime)) return DateTime.Parse(texto, CultureInfo.InvariantCulture);
            // Only "1" or "true" in any case gives true. Every other text gives false without
            // error. XmlSerializer accepts just true, false, 1 and 0, and it throws on anything
            // else, such as "TRUE".
            if (t == typeof(bool)) return texto == "1" || texto.Equals("true", StringComparison.OrdinalIgnoreCase);
            if (t.IsEnum)
            {
                foreach (var campo in t.GetFields(BindingFlags.Public | BindingFlags.Static))
                    if (campo.GetCustomAttribute<XmlEnumAttribute>()?.Name == texto)
                        return campo.GetValue(null);
                // A number that matches no [XmlEnum] code still becomes an enum value, even when
                // no member has it: "5" for TipoArma gives an undefined 5. XmlSerializer rejects
                // text that matches no member.
                if (long.TryParse(texto, NumberStyles.Integer, CultureInfo.InvariantCulture, out var numero))
                    return Enum.ToObject(t, numero);
                return Enum.Parse(t, texto);
            }
            return Convert.ChangeType(texto, t, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Tipos

        private static PropertyInfo[] Propriedades(Type tipo)
        {
            return _propriedades.GetOrAdd(tipo, t =>
            {
                var cadeia = new Stack<Type>();
                for (var x = t; x != null && x != typeof(object); x = x.BaseType)
                    cadeia.Push(x);
                return cadeia.SelectMany(x => x.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.GetCustomAttribute<XmlIgnoreAttribute>() == null)
                    .ToArray();
            });
        }

        private static string NomeElemento(PropertyInfo p)
        {
            var nome = p.GetCustomAttribute<XmlElementAttribute>()?.ElementName;
            return string.IsNullOrEmpty(nome) ? p.Name : nome;
        }

        private static string NomeTipo(Type tipo)
        {
            var nome = tipo.GetCustomAttribute<XmlTypeAttribute>()?.TypeName;
            return string.IsNullOrEmpty(nome) ? tipo.Name : nome;
        }

        private static Type TipoItem(Type tipo)
        {
            if (tipo == typeof(string) || !typeof(IEnumerable).IsAssignableFrom(tipo) || typeof(XmlNode).IsAssignableFrom(tipo))
                return tipo;
            return tipo.IsArray ? tipo.GetElementType() : tipo.GetGenericArguments().FirstOrDefault() ?? typeof(object);
        }

        private static Type Subtipo(Type baseTipo, string nome)
        {
            // Any concrete subclass in the base type's assembly whose type name matches is taken.
            // XmlSerializer knows only the derived types declared through [XmlInclude] or through
            // a type given in [XmlElement] or [XmlArrayItem].
            return baseTipo.Assembly.GetTypes().FirstOrDefault(t => !t.IsAbstract && baseTipo.IsAssignableFrom(t) && NomeTipo(t) == nome);
        }

        private static bool IsSimples(Type tipo)
        {
            var t = Nullable.GetUnderlyingType(tipo) ?? tipo;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(DateTimeOffset);
        }

        #endregion
    }
}
