/*
 * Extension methods that pick the tables of a named sheet from a SourceCode by testing each table
 * header against a filter, and then flatten the chosen tables into code lines. The match test is a
 * predicate taking (filter, header), and ExactMatch is the default. GetTaggedCode copies header
 * properties onto each line. Grouping and both XML dumps build on its output. The XML writers
 * group lines by one property and number the lines within each group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

using Utl;

namespace ProcessCodeReader
{
    public static class SourceCodeExtension
    {
        /// <summary>
        /// The greedy .* between the lookarounds takes the text from the first "(" to the last ")",
        /// so "f(a(b))" yields "a(b)".
        /// </summary>
        private static Regex regexArg = new Regex(@"(?<=\().*(?=\))", RegexOptions.Compiled);

        public static Regex RegexArg => regexArg;

        /// <summary>
        /// A header passes only if no filter property mismatches. For a plain value the header must
        /// hold the same string. A filter value of "*" requires the header property to be
        /// non-empty, so {Type="*"} accepts Type="A" and rejects a missing or empty Type. A filter
        /// with no properties accepts every table.
        /// </summary>
        public static Func<IProvideSumoProperty<string>, IProvideSumoProperty<string>, bool> ExactMatch =
        (filter, tableHeader) =>
        {
            return !filter.PropertyNames.Any(pn => {
                var item = filter.GetProperty(pn);
                var tableProp = tableHeader.GetProperty(pn);
                return item == "*" ? string.IsNullOrEmpty(tableProp) : (item != tableProp);
            });
        };

        /// <summary>
        /// Passes when at least one filter property differs from the header, using string equality,
        /// so null and "" count as different. A filter with no properties accepts nothing.
        /// </summary>
        public static Func<IProvideSumoProperty<string>, IProvideSumoProperty<string>, bool> NotEqual =
        (filter, tableHeader) =>
        {
            return filter.PropertyNames.Any(pn => {
                var item = filter.GetProperty(pn);
                var tableProp = tableHeader.GetProperty(pn);
                return item != tableProp;
            });
        };

        /// <summary>
        /// Returns null for null or empty input. "Call( x )" gives "x". Input without parentheses
        /// comes back whole, only trimmed.
        /// </summary>
        public static string ExtractArgument(string source)
        {
            if (string.IsNullOrEmpty(source)) return null;
            var match = regexArg.Match(source);
            return (match.Success ? match.Value : source).Trim();
        }

        public static IList<SumoCode> GetFilteredCode<T>(this SourceCode source, string sheetName, IProvideSumoProperty<string> filter)
        {
            return source.GetFilteredCode<T>(sheetName, filter, ExactMatch);
        }

        public static IList<SumoCode> GetFilteredCode<T>(this SourceCode source, string sheetName, IProvideSumoProperty<string> filter, Func<IProvideSumoProperty<string>, IProvideSumoProperty<string>, bool> filterFn)
        {
            // Keeps table order and line order within each table, and is materialized with ToList.
            return source.GetTablesOf(sheetName).Where(t => filterFn(filter, t.Header)).SelectMany(t => t.GetCodeLines(), (t, cl) => cl).ToList();
        }

        public static IEnumerable<SumoCode> GetLightFilteredCode<T>(this SourceCode source, string sheetName, IProvideSumoProperty<string> filter, Func<IProvideSumoProperty<string>, IProvideSumoProperty<string>, bool> filterFn)
        {
            // Unlike GetFilteredCode, this is lazy, so the tables are filtered again on each
            // enumeration.
            return source.GetTablesOf(sheetName).Where(t => filterFn(filter, t.Header)).SelectMany(t => t.GetLightCodeLines(), (t, cl) => cl);
        }

        public static IList<SumoCode> GetTaggedCode<T>(this SourceCode source, string sheetName, IProvideSumoProperty<string> filter)
        {
            return source.GetTaggedCode<T>(sheetName, filter, ExactMatch);
        }

        public static IList<SumoCode> GetTaggedCode<T>(this SourceCode source, string sheetName, IProvideSumoProperty<string> filter, Func<IProvideSumoProperty<string>, IProvideSumoProperty<string>, bool> filterFn)
        {
            var result = new List<SumoCode>();
            foreach (var t in source.GetTablesOf(sheetName))
            {
                if (filterFn(filter, t.Header)){
                    foreach (var cl in t.GetCodeLines())
                    {
                        // Writes every header property onto the line itself, overwriting any
                        // same-named line property. The code line objects are changed in place.
                        foreach (var propName in t.Header.PropertyNames)
                            cl.SetProperty(propName, t.Header.GetProperty(propName));
                        result.Add(cl);
                    }
                }
            }
            return result;
        }

        public static GroupedList<SumoCode> GetGroupedCode<T>(this SourceCode source, string sheetName, string groupByProperty, IProvideSumoProperty<string> filter) where T : IProvideSumoProperty<string>, new()
        {
            // Lines whose group property is null are dropped. Groups keep the order in which their
            // keys first appear.
            var clGroups = source.GetTaggedCode<SumoCode>(sheetName, filter).GroupBy(cl => cl.GetProperty(groupByProperty)).Select(clGroup => new {key = clGroup.Key, CodeLines = clGroup}).Where(cl => cl.key != null);
            var gl = new GroupedList<SumoCode>();
            foreach (var item in clGroups)
                gl.AddRange(item.key, item.CodeLines);
            return gl;
        }

        /// <summary>
        /// Scan source for tables of a given sheet and filter them with filter using filterFn.
        /// </summary>
        public static IList<IProvideSumoProperty<string>> GetGroupHeaders(this SourceCode source, string sheetName, IProvideSumoProperty<string> filter, Func<IProvideSumoProperty<string>, IProvideSumoProperty<string>, bool> filterFn)
        {
            // Returns the matching headers themselves rather than their code lines.
            return source.GetTablesOf(sheetName).Where(t => filterFn(filter, t.Header)).Select(t => t.Header).ToList();
        }

        public static bool IsTag(this string source)
        {
            // Only names starting with '$' count as tags; null or empty is never a tag.
            return !string.IsNullOrEmpty(source) && (source[0] == '$');
        }

        public static void ToXml(this SourceCode source, string sheetName, string filterProperty, string filterValue, Func<IProvideSumoProperty<string>, IProvideSumoProperty<string>, bool> filterFn, string fileName)
        {
            var root = new XElement("Sheet");
            root.Add(new XAttribute("name", sheetName));
            var doc = new XDocument(new XComment("Dump of " + sheetName), root);
            // nazwa właściwości filtra

            CodeQueryFilter cf = new CodeQueryFilter();
            // The filter holds a single property/value pair, which is then matched by filterFn.
            cf.SetProperty(filterProperty, filterValue);
            var set = source.GetTaggedCode<SumoCode>(sheetName, cf, filterFn);
            LinesToXml(set, filterProperty, root);
            XmlWriterSettings ws = new XmlWriterSettings();
            ws.Indent = true;
            // XmlWriter.Create replaces any existing file, and disposing the writer flushes the
            // document.
            using (var wr = XmlWriter.Create(fileName, ws))
                doc.WriteTo(wr);
        }

        public static void ToXml(this IList<SumoCode> taggedSource, string filterProperty, string fileName)
        {
            var root = new XElement("root");
            var doc = new XDocument(new XComment("Listing"), root);
            LinesToXml(taggedSource, filterProperty, root);
            XmlWriterSettings ws = new XmlWriterSettings();
            ws.Indent = true;
            using (var wr = XmlWriter.Create(fileName, ws))
                doc.WriteTo(wr);
        }

        public static void LinesToXml(this IList<SumoCode> taggedSource, string filterProperty, XElement root)
        {
            // Groups by the same property that was used as the filter, so a single-value filter
            // usually gives one group.
            var lineGroup = taggedSource.GroupBy(cl => cl.GetProperty(filterProperty)).Select(clGroup => new { key = clGroup.Key, CodeLines = clGroup });
            foreach (var item in lineGroup)
            {
                var groupRoot = new XElement("group");
                // Lines without the property fall into a group named "1".
                groupRoot.Add(new XAttribute("name", item.key ?? "1"));
                root.Add(groupRoot);
                // Numbering restarts at 1 in each group.
                int lineId = 1;
                foreach (var cl in item.CodeLines)
                {
                    var lineRoot = new XElement("Code");
                    lineRoot.Add(new XAttribute("line", (lineId++).ToString()));
                    groupRoot.Add(lineRoot);
                    foreach (var propName in cl.PropertyNames)
                    {
                        // Tag properties (the '$' prefix) are left out of the XML.
                        if (!SourceCodeExtension.IsTag(propName))
                        {
                            // Non-word characters become underscores so the name can serve as an
                            // attribute name, for example "Unit Price" becomes "Unit_Price".
                            XAttribute xProp = new XAttribute(System.Text.RegularExpressions.Regex.Replace(propName, @"[^\w]", "_"), cl.GetProperty(propName));
                            lineRoot.Add(xProp);
                        }
                    }
                }
            }
        }
    }
}
