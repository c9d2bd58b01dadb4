/*
 * Builds SumoCode property bags and fetches tagged SumoCode entries from a SourceCode.
 * GetTaggedCode hands the generic lookup one shared static filter, whose "$name" property is set
 * to null, together with the SourceCodeExtension.NotEqual comparison. The three factory methods
 * each create a new SumoCode and fill fixed property keys, writing the optional keys only when
 * their arguments are non-null.
 */
using System.Collections.Generic;
using ProcessCodeReader;

namespace Sumo.Support.DataManipulation
{
    internal static class PCTSourceCodeExtension
    {
        /// <summary>
        /// Static field initializers run before the static constructor body even though _filter is
        /// declared below, so _filter already exists here.
        /// </summary>
        static PCTSourceCodeExtension()
        {
            _filter.SetProperty("$name", (string)null);
        }
        private static CodeQueryFilter _filter = new CodeQueryFilter();
        /// <summary>
        /// Copies the result into a new List, so callers can change it without affecting what the
        /// generic lookup returned.
        /// </summary>
        public static List<SumoCode> GetTaggedCode(this SourceCode source, string sheetName)
        {
            return new List<SumoCode>(source.GetTaggedCode<SumoCode>(sheetName, (Utl.IProvideSumoProperty<string>)_filter,
                                                  SourceCodeExtension.NotEqual));
        }

        /// <summary>
        /// Unit, $info, $name, Expression and Symbol are stored as given, even when null; Rule and
        /// $type are written only for non-null arguments.
        /// </summary>
        public static SumoCode CreateSumoCode(string symbol, string tablename,
                                              string expression, string codeloc,
                                              string unit,
                                              string rule = null, string type = null)
        {
            var ret = new SumoCode();
            ret.SetProperty("Unit", unit);
            ret.SetProperty("$info", codeloc);
            ret.SetProperty("$name", tablename);
            ret.SetProperty("Expression", expression);
            ret.SetProperty("Symbol", symbol);
            if (rule != null) ret.SetProperty("Rule", rule);
            if (type != null) ret.SetProperty("$type", type);
            return ret;
        }

        /// <summary>
        /// Marks the code as a parameter through "$role" = "par"; it gets no $name or $info, unlike
        /// CreateSumoCode.
        /// </summary>
        public static SumoCode CreateSumoParameter(string symbol, string defaultVal,
                                                   string unit, string rule = null)
        {
            var ret = new SumoCode();
            ret.SetProperty("Unit", unit);
            ret.SetProperty("Default", defaultVal);
            ret.SetProperty("Symbol", symbol);
            ret.SetProperty("$role", "par");
            if (rule != null) ret.SetProperty("Rule", rule);
            return ret;
        }

        public static SumoCode CreateSumoIfBlock(string op, string tablename,
                                                 string codeloc, string condition)
        {
            var ret = new SumoCode();
            ret.SetProperty("$type", "Partial if block");
            ret.SetProperty("Operator", op);
            // A null condition leaves the Condition key unset rather than storing null.
            if (condition != null)
                ret.SetProperty("Condition", condition);
            ret.SetProperty("$info", codeloc);
            ret.SetProperty("$name", tablename);
            return ret;
        }
    }
}
