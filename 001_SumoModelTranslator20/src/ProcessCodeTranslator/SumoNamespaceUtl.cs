namespace ProcessCodeTranslator
{
  using System.Collections.Generic;
  using System.Linq;

  /// <summary>
  /// Containts utilities for working with namespaces in SUMO.
  /// </summary>
  public static class SumoNamespaceUtl
  {
    /// <summary>
    /// A struct which combines process path infos representing a SUMO variable uniquely.
    /// </summary>
    public struct SumoVariable
    {
      /// <summary>
      /// The portion of a '::' expression in front of the '::'. Refers to a process unit, an internal connection or simply refers to the current process unit.  
      /// </summary>
      public string Namespace;

      /// <summary>
      /// The portion of a '::' expression behind the '::'. Refers to an internal process property, a port or an external connection or a X or Parameter.
      /// </summary>
      public string Symbol;

      /// <summary>
      /// Only relevant when describing an external connection. 
      /// Tells if the pipe's namespace has the pipe name appended to it (if yes, this is unchecked data local to the SumoVariable, check for empty string, it will equal Namespace if no '::' was defined).
      /// </summary>
      public string PipeName;
    }

    /// <summary>
    /// Converts a text token's path process path representation into a struct containing information easier to work for program code.
    /// </summary>
    /// <param name="token">The token to convert (the left hand side of the '::')</param>
    /// <param name="context">The process unit currently being adressed in SUMO.</param>
    /// <returns>A structure containing the adress in the SUMO namespace.</returns>
    public static SumoVariable PathToNamespace(string token, ProcessUnit context)
    {
      // Empty segments are dropped, so "A....B" and "..A..B" split the same as "A..B". An empty
      // token yields an empty array, and Last() then throws.
      var path = token.Split(new[] { ".." }, System.StringSplitOptions.RemoveEmptyEntries);
      SumoVariable newToken;
      // The final segment is always the symbol. Everything before it is resolved as a path of
      // process units ending in a unit or a connection.
      newToken.Symbol = path.Last();
      // Example: "P1..P2..C3..Q" gives symbol "Q" and prefix path ["P1", "P2", "C3"].
      var ns = ProcessPrefixes(context, path.Take(path.Length - 1));
      newToken.Namespace = ns.Namespace;
      newToken.PipeName = ns.PipeName;
      return newToken;
    }

    /// <summary>
    /// Describes the path to a namespace.
    /// </summary>
    private struct PathInfo
    {
      /// <summary> 
      /// Namespace assigned to the path. 
      /// </summary>
      public string Namespace;

      /// <summary>
      /// Portion of the path references the name used in the pipe connection dictionary (for dealing with pipe name appendings). 
      /// </summary>
      public string PipeName;
    }

    /// <summary>
    /// Helper function to generate a PathInfo structure.
    /// </summary>
    /// <param name="ns">Namespace assigned to the path.</param>
    /// <param name="pipeName">Portion of the path which references the name used in the pipe connection dictionary (for dealing with pipe name appendings).</param>
    /// <returns>A sturcture describing the path.</returns>
    private static PathInfo ToPathInfo(string ns, string pipeName)
    {
      PathInfo pInfo;
      pInfo.Namespace = ns;
      pInfo.PipeName = pipeName;
      return pInfo;
    }

    /// <summary>
    /// Converts the path from a REFERS_TO relationship into a SUMO namespace.
    /// </summary>
    /// <param name="context">The basis for determining the depth of the search.</param>
    /// <param name="path">The path definition calculated from  the REFERS_TO relationship.</param>
    /// <returns>The path definition which maps to a SUMO namespace.</returns>
    private static PathInfo ProcessPrefixes(this ProcessUnit context, IEnumerable<string> path)
    {
      var currentContext = context;
      // The last prefix element is resolved by ProcessLastPathElement, not here. With an empty
      // path, last is -1 and Take yields nothing.
      var last = path.Count() - 1; // last node is the variable or the connection
      foreach (var pathNode in path.Take(last))
      {
        // Each step searches only the children of the unit found in the previous step, so the
        // order of path segments matters.
        currentContext = currentContext.FindProcessUnitLocal(pathNode);
        if (currentContext == null)
        {
          // An unresolved intermediate unit makes the whole namespace empty rather than partial.
          // Callers detect failure by the empty Namespace.
          return ToPathInfo(string.Empty, string.Empty);
        }
      }

      var lastPathInfo = ProcessLastPathElement(currentContext, path);
      if (string.IsNullOrEmpty(lastPathInfo.Namespace))
      {
        return ToPathInfo(string.Empty, string.Empty);
      }

      // lastPathInfo.Namespace already carries the full parent chain of the resolved unit.
      // The result always ends in "__", so the symbol can be appended directly. For example,
      // "P1__P2" gives "P1__P2__".
      return ToPathInfo(lastPathInfo.Namespace + "__", lastPathInfo.PipeName);
    }

    /// <summary>
    /// Converts the path from a REFERS_TO relationship into a SUMO namespace.
    /// </summary>
    /// <param name="context">The var nameSpace context.</param>
    /// <param name="path">The path definition calculated from the REFERS_TO relationship.</param>
    /// <returns>The path definition which maps to a SUMO namespace.</returns>
    private static PathInfo ProcessLastPathElement(this ProcessUnit context, IEnumerable<string> path)
    {
      // A token with no ".." reaches here with an empty path, and the result is an empty
      // namespace.
      if (!path.Any())
      {
        return ToPathInfo(string.Empty, string.Empty);
      }

      var last = path.Last();
      var processUnit = context.FindProcessUnitLocal(last);
      if (processUnit != null)
      {
        // A process unit leaves PipeName empty. Only connections fill it.
        return ToPathInfo(processUnit.ParentNamespace() + processUnit.Name, string.Empty);
      }

      // if its not a process unit, it must be an internal or external connection
      processUnit = context.FindInternalConnectionLocal(last) ?? context;     // unique internal connection names are not allowed, internal connection namespace==current process unit
      // An unknown name falls back to the current unit, so a misspelled unit name is treated as an
      // external connection on this unit, not reported as an error. PipeName receives the raw
      // name, which has not been checked.
      return ToPathInfo(processUnit.ParentNamespace() + processUnit.Name + "__" + last, last);
    }

    /// <summary>
    /// Pocesses the namespace of each parent of a ProcessUnit.
    /// </summary>
    /// <param name="pu">The pu.</param>
    /// <returns>A string containing the namespace.</returns>
    public static string ParentNamespace(this ProcessUnit pu)
    {
      var parents = pu.GetParents();
      var cs = string.Join("__", parents.Select(p => p.Name));
      if (!string.IsNullOrEmpty(cs))
      {
        // Spaces are replaced only in parent names, not in the unit's own name that callers append
        // after this prefix.
        return cs.Replace(" ", "_") + "__";
      }

      // A root unit has no prefix, so the result is just its own name.
      return string.Empty;
    }
  }
}
