/*
 * Marks each code item in the list, in place, as plantwide and gives it a namespace prefix built
 * from the name, so "Aer" becomes "Sumo__Aer__"; the same list is returned.
 */
using System.Collections.Generic;
using ProcessCodeReader;

namespace ProcessCodeTranslator
{
    internal static class PlantwideExtensions
    {
        internal static IList<SumoCode> MarkPlantwideCode(this IList<SumoCode> source, string pwNamespace)
        {
            foreach (var code in source)
            {
                code.SetProperty(Constants.Translation.Plantwide, "1");
                code.SetProperty(Constants.Translation.PlantwideNamespace, $"Sumo__{pwNamespace}__");
            }

            return source;
        }
    }
}
