/*
 * Resolves model ids against text and regroups code lines by their model reference. ModelIdFrom
 * and GetModelSyntaxSubstrings both pick the first id in ModelIds order that fits the source, the
 * former by its pattern and the latter by plain containment of the id. RenameModelIdGroups
 * rewrites each line's $info model reference to the matching source's Name and rebuilds the groups
 * keyed by that $info text.
 */
using System.Collections.Generic;
using System.Linq;
using ProcessCodeReader;
using Utl;

namespace ProcessCodeLexer {
    public static class ExpansionSourceExtension {

        public static string ModelIdFrom (this ExpansionSource model, string source) {
            foreach(var id in model.ModelIds) {
                if (Expandable.IsExpandable (source, model.GetModelPattern (id))) return id;
            }
            return null;
        }

        public static IList<Expandable.ModelSyntax> GetModelSyntaxSubstrings (this ExpansionSource xps, string source) {
            foreach(var id in xps.ModelIds) {              
                if (source.Contains(id)) return Expandable.GetModelSyntaxExpandables (source, xps.GetModelPattern (id));
            }
            return Empty<Expandable.ModelSyntax>.Elements;
        }

        /// <summary>
        /// Works on clones and returns a new GroupedList keyed by the rewritten $info instead of
        /// the original group names, with lines inside a group keyed by Symbol. An input with no
        /// groups is returned as is.
        /// </summary>
        public static GroupedList<SumoCode> RenameModelIdGroups (this ExpansionSource xps, GroupedList<SumoCode> groupedCode) {
            if (groupedCode.GroupCount == 0) return groupedCode;
            var renamed = new Dictionary<string, Dictionary<string, SumoCode>>();
            foreach (var group in groupedCode.GroupNames) {
                foreach (var item in groupedCode.GetRange (group)) {
                    var info = item.GetProperty("$info");
                    var model = SourceCodeExtension.RegexArg.Match(info).Value;
                    var clone = item.Clone();
                    var src = xps.Get(model);

                    var key = clone.GetProperty("Symbol");
                    // A line whose model resolves replaces any earlier line with the same $info
                    // and Symbol; an unresolved one is kept only if no line holds that key yet.
                    if (src != null) {
                        info = SourceCodeExtension.RegexArg.Replace(info, src.Name);
                        clone.SetProperty("$info", info);
                        if (!renamed.Keys.Contains(info) || renamed[info] == null) renamed[info] = new Dictionary<string, SumoCode>();
                        renamed[info][key] = clone;
                    } else {
                        if (!renamed.Keys.Contains(info) || renamed[info] == null) renamed[info] = new Dictionary<string, SumoCode>();
                        if (!renamed[info].Keys.Contains(key)) renamed[info][key] = clone;
                    }
                }
            }
            var xgroup = new GroupedList<SumoCode>();
            foreach (var key in renamed.Keys) {
                xgroup.AddRange(key, renamed[key].Values.Select(cl => cl));
            }
            return xgroup;
        }
    }
}
