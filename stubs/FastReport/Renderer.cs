// Stand-in for FastReport (the FastReport .NET report engine). Replaces the report engine's band
// rendering: each row of an enabled data source becomes "Property = value" lines, following nested
// objects and lists down to the nesting level given at registration.
using FastReport.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace FastReport
{
    internal static class Renderer
    {
        internal static void Render(DataSourceBase source, List<string> lines)
        {
            var rows = source.Data?.Cast<object>().ToList() ?? new List<object>();
            lines.Add($"DataSource {source.Name} ({rows.Count} rows)");
            for (int i = 0; i < rows.Count; i++)
            {
                lines.Add($"Row {i + 1}");
                RenderObject(rows[i], "  ", 0, source.MaxNestingLevel, new List<object>(), lines);
            }
        }

        private static void RenderObject(object obj, string prefix, int level, int maxLevel, List<object> path, List<string> lines)
        {
            if (obj == null || IsSimple(obj.GetType()))
            {
                lines.Add(prefix.TrimEnd('.') + " = " + Format(obj));
                return;
            }
            if (path.Any(p => ReferenceEquals(p, obj)))
                return;
            path.Add(obj);
            // Every readable public property of the row is printed, down to the nesting level,
            // whatever the loaded template shows. The FastReport engine prints only the data that
            // the template's bands and objects reference.
            foreach (var prop in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!prop.CanRead || prop.GetIndexParameters().Length > 0)
                    continue;
                object value;
                try
                {
                    value = prop.GetValue(obj);
                }
                catch (Exception)
                {
                    continue;
                }
                string name = prefix + prop.Name;
                if (value == null || IsSimple(value.GetType()))
                {
                    lines.Add($"{name} = {Format(value)}");
                }
                else if (value is byte[] bytes)
                {
                    lines.Add($"{name} = byte[{bytes.Length}]");
                }
                else if (value is IEnumerable list)
                {
                    var items = list.Cast<object>().ToList();
                    lines.Add($"{name}: {items.Count} items");
                    if (level < maxLevel)
                        for (int i = 0; i < items.Count; i++)
                            RenderObject(items[i], $"{name}[{i}].", level + 1, maxLevel, path, lines);
                }
                else if (level < maxLevel)
                {
                    RenderObject(value, name + ".", level + 1, maxLevel, path, lines);
                }
            }
            path.RemoveAt(path.Count - 1);
        }

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid);
        }

        /// <summary>
        /// Values are written with the invariant culture, so a reader gets the same text on any machine.
        /// </summary>
        internal static string Format(object value)
        {
            switch (value)
            {
                case null:
                    return string.Empty;
                case DateTime date:
                    return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                case DateTimeOffset date:
                    return date.ToString("yyyy-MM-dd HH:mm:ss zzz", CultureInfo.InvariantCulture);
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }
    }
}
