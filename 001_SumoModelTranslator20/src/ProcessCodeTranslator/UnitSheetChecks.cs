/*
 * Validates the Default column of Unit sheet rows and throws a GUI-friendly exception for the
 * first row that breaks a rule. One check requires every row to have a non-empty Default. The
 * other, applied to each group of a grouped list separately, requires every Default to parse as a
 * boolean and exactly one per group to be true.
 */
using System.Collections.Generic;
using ProcessCodeReader;
using Utl;

namespace ProcessCodeTranslator
{
    internal static class UnitSheetChecks
    {
        /// <summary>
        /// Stops at the first row whose Default is null or empty, reporting its symbol, type and
        /// row.
        /// </summary>
        internal static void CheckDefaultProperty(IList<SumoCode> source)
        {
            foreach (var code in source)
                if (string.IsNullOrEmpty(code.GetProperty("Default")))
                {
                    var exception = new GUIFriendlyException(Messages.DefaultMissing, "@ERROR_SMT_DEFAULTMISSING", ExceptionSource.ProcessCode);
                    exception.Data.Add(ExDataKey.Symbol, code.GetProperty("Symbol"));
                    exception.Data.Add(ExDataKey.Code, code.GetProperty("$type"));
                    exception.Data.Add(ExDataKey.Row, code.GetProperty("$row"));
                    exception.Data.Add(ExDataKey.Sheet, "Unit");
                    throw exception;
                }
        }

        internal static void CheckDefaultProperty(GroupedList<SumoCode> source)
        {
            foreach (var group in source.GroupNames)
            {
                CheckDefaultProperty(source.GetRange(group));
            }
        }

        internal static void CheckAttributeGroup(GroupedList<SumoCode> source)
        {
            foreach (var group in source.GroupNames)
            {
                CheckAttributeGroup(source.GetRange(group));
            }
        }
        
        /// <summary>
        /// Defaults of true,false,false give a count of 1 and pass, while true,true or false,false
        /// fail. An empty group also fails, with an empty row reported. bool.TryParse ignores case,
        /// so "TRUE" is accepted but "1" or "yes" is invalid.
        /// </summary>
        private static void CheckAttributeGroup(IList<SumoCode> source)
        {
            int trueDefaultCount = 0;
            string row = "";
            foreach (var code in source)
            {
                var def = code.GetProperty("Default");
                // Keeps the first non-empty $row in the group so a count failure can point at
                // where the group starts.
                if (row == "") row = code.GetProperty("$row");
                if (!bool.TryParse(def, out bool isDef))
                {
                    var exception = new GUIFriendlyException(Messages.DefaultInvalid, "@ERROR_SMT_DEFAULTINVALID",
                        ExceptionSource.ProcessCode);
                    exception.Data.Add(ExDataKey.Symbol, code.GetProperty("Symbol"));
                    exception.Data.Add(ExDataKey.Code, code.GetProperty("$type"));
                    exception.Data.Add(ExDataKey.Row, code.GetProperty("$row"));
                    exception.Data.Add(ExDataKey.Sheet, "Unit");
                    throw exception;
                }
                else
                    trueDefaultCount += isDef ? 1 : 0;
            }
            if (trueDefaultCount != 1)
            {
                var exception = new GUIFriendlyException(Messages.AttributeGroupInvalid, "@ERROR_SMT_ATTRIBUTEGROUPINVALID",
                    ExceptionSource.ProcessCode);
                exception.Data.Add(ExDataKey.Row, row);
                exception.Data.Add(ExDataKey.Sheet, "Unit");
                throw exception;
            }
        }
    }
}
