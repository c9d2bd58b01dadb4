/*
 * Resolves a global attribute for a process unit. A unit-specific boolean flag, if present, takes
 * precedence and is returned as "TRUE" or "FALSE"; otherwise the integrated model's instance
 * attribute is used.
 */
namespace SumoModelTranslator20 {
  internal static class IntegratedModelExtension {
    internal static string GetGlobalAttributeValue(this IntegratedModel source, string attrName, ProcessUnit localContext) {
      if (localContext.PUSpecificAttributes.ContainsKey(attrName)) {
        return localContext.PUSpecificAttributes[attrName] ? "TRUE" : "FALSE";
      }

      return source.GetInstanceAttribute(attrName);
    }

    internal static bool GlobalAttributesContains(this IntegratedModel source, string attrName, ProcessUnit localContext) {
      return localContext.PUSpecificAttributes.ContainsKey(attrName) || source.InstanceAttributesContains(attrName);
    }
  }
}
