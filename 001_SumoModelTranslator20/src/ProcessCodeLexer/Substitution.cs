/*
 * Merges code items from a source into a target list by matching Symbol. Unmatched items are
 * cloned in, and for matched ones only the named properties are overwritten. The grouped form does
 * the same per group name and clones whole groups that the target lacks. Targets are changed in
 * place.
 */
using ProcessCodeReader;
using System.Collections.Generic;
using System.Linq;
using Utl;

namespace ProcessCodeLexer
{
    public static class Substitution
    {
        public static void MatchPropertyBySymbol<T>(IEnumerable<T> source, IList<T> target,
            params string[] propertyNames)
            where T : IProvideSumoProperty<string>, IClone<T>
        {
            foreach (T sh in source)
            {
                // A duplicate Symbol in the source matches the clone added for its first
                // occurrence, so the later item's named properties win.
                T shadow = target.FirstOrDefault(t => t.GetProperty("Symbol") == sh.GetProperty("Symbol"));
                if (shadow == null)
                    target.Add(shadow = sh.Clone());
                else
                    foreach (string propertyName in propertyNames)
                        shadow.SetProperty(propertyName, sh.GetProperty(propertyName));
            }
        }

        public static void MatchGroupedPropertyBySymbol<T>(GroupedList<T> source, GroupedList<T> target,
            params string[] propertyNames)
            where T : IProvideSumoProperty<string>, IClone<T>
        {
            foreach (var groupName in source.GroupNames)
            {
                var shadows = source.GetRange(groupName);
                var list = target.GetRange(groupName);
                if (list == null)
                    target.AddRange(groupName, shadows.Select(sh => sh.Clone()));
                else
                    MatchPropertyBySymbol(shadows, list, propertyNames);
            }
        }
    }
}
