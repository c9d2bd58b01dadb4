namespace ProcessCodeTranslator
{
  using System.Collections.Generic;
  using System.Linq;
  using SumoModelTranslator20;
  using Utl;

  /// <summary>A preprocessor to be used with Sumo model files.</summary>
  /// <remarks>Processes caret operators into pow functions. 
  /// Works on IProvideSumoProperty&lt;string&gt; collections, so it can basically process every aspect of SUMO model files that consist of pure strings. 
  /// Implements the IPreProcess interface to work with the ModelImporter in a standardized way.
  /// In addition to the standard SimplePreprocessor, it will automatically execute on all properties whose names start with Expression, if Expression is requested.</remarks>
  public sealed class PreProcessor : ProcessCodeLexer.SimplePreprocessor, ProcessCodeReader.IPreProcess
  {
    ///<summary>Creates a new preprocessor.</summary>
    ///<param name="replacements">A dictionary containing all replacements and thier target (can be empty, but not null).</param>
    ///<exception cref="System.ArgumentNullException">replacements is null.</exception>
    public PreProcessor(Dictionary<string, string> replacements)
      : base(replacements)
    {
    }

    /// <summary>Preprocesses the strings of the given items individually, setting the property value to the processed version..</summary>
    /// <typeparam name="T">An IProvideSumoProperty of type string.</typeparam>
    /// <param name="source">An object providing the property to preprocess.</param>
    /// <param name="propertyNames">Names of string properties to preprocess (at least one, can't be null).</param>
    public void ExecuteOn<T>(T source, params string[] propertyNames) where T : IProvideSumoProperty<string>, IClone<T>
    {
      if (!propertyNames.Any())
      {
        // At least one property name is required. An empty list is reported as a user-facing error
        // instead of doing nothing.
        throw new GUIFriendlyException(Messages.PropertyError, "@ERROR_SMT_ZEROEXPANDED", ExceptionSource.Sumo);
      }

      // Asking for "Expression" also pulls in every property whose name starts with "Expression".
      // Union removes duplicates, so "Expression" itself is processed only once.
      if (propertyNames.Contains("Expression"))  // automatically find the correct expression properties to process
      {
        var expressionProperties = source.PropertyNames.Where(pn => pn.StartsWith("Expression")).ToList();
        propertyNames = propertyNames.Union(expressionProperties).ToArray();
      }

      foreach (var propertyName in propertyNames)
      {
        var prop = source.GetProperty(propertyName);
        // Null or empty properties are left untouched and never written back.
        if (!string.IsNullOrEmpty(prop))
        {
          // Dictionary replacements run before caret conversion, so a replacement can introduce or
          // remove '^' characters that the next step will act on.
          prop = this.Replace(prop);
          // Symbol names get the replacements but never the caret conversion, because '^' there is
          // part of a name and not an operator.
          if (propertyName == "Symbol")  // do not process caret operators in symbol names
          {
            source.SetProperty(propertyName, prop);
          }
          else
          {
            // The conversion runs only when a caret is present, so strings without one keep their
            // text apart from the replacements.
            if (prop.Contains('^'))
            {
              prop = Common.InfixToPrefix(prop, '^', "pow", true);   // replaces caret operator with prefixed pow operator   
            }

            source.SetProperty(propertyName, prop);
          }
        }
      }
    }

    /// <summary>Preprocesses the strings of the given items individually, setting the property value to the processed version..</summary>
    /// <typeparam name="T">An IProvideSumoProperty of type string.</typeparam>
    /// <param name="source">A list of objects implementing IProvideSumoProperty.</param>
    /// <param name="propertyNames">Names of string properties to preprocess (at least one, can't be null).</param>
    public void ExecuteOn<T>(IList<T> source, params string[] propertyNames) where T : IProvideSumoProperty<string>, IClone<T>
    {
      foreach (var provider in source)
      {
        // Each item is processed on its own with the same names. An empty list does nothing and
        // raises no error.
        this.ExecuteOn(provider, propertyNames);
      }
    }
  }
}
