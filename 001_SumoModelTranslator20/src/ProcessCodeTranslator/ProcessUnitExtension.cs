using Ionic.Zip;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ProcessCodeTranslator
{
    public static class ProcessUnitExtension
    {
        /// <summary>
        /// Prefix for parameter functions.
        /// </summary>
        private const string Param = "param__";

        /// <summary>
        /// Converts the given pu source to SMT21 syntax by decorating the symbols/port with the declaring processUnit
        /// path or the modelName.
        /// </summary>
        /// <param name="pu">Process unit to decorate</param>
        /// <param name="source">The source statement which is to be decorated</param>
        /// <param name="leftHandSideModelName">Model name of left hand side symbol</param>
        /// <param name="isPar">Is it a model parameter (true) or a model variable (false)</param>
        /// <returns>Tuple with 1. Decorated symbol (eg. Sumo__Top__Pipe1__PT_UpOut, Sumo__Top__Cell1__Param__PARAMETER, 
        /// Sumo__Top__P_UpIn__Cell1__reference, Sumo__Top__Cell1__Cell1__inPt, Sumo__Top__Cell__UpA_UpOut, Sumo__Top__P_UpIn)
        /// 2. SMT21 Namespace (eg. Sumo__Top__Pipe1, Sumo__Top__Cell1)
        /// 3. Processunit name (eg. Pipe1, Cell1, inv) if available in tuple 1 else empty</returns>
        public static (string, string, string) Decorate(this ProcessUnit pu, string source, string leftHandSideModelName, bool isPar)
        {
            string nsMore = "";
            string pipeName = "";
            string modelName = "";
            string nsPar = "";
            (string smodelName, string member, bool isSepPresent) = pu.SplitByNSseparator(source);
            if (isSepPresent)
            {
                modelName = smodelName;
                if (!pu.IsModelParam(modelName, member))
                {
                    // With an explicit prefix the member must be a parameter of that model,
                    // otherwise the user gets an actionable error naming the member.
                    throw new Utl.GUIFriendlyException("Model parameter expected.",
                        "@ERROR_SMT_MODELPARAMEXPECTED",
                        Utl.ExceptionSource.ProcessCode)
                    {
                        Data = { [Utl.ExDataKey.PropertyPart] = member }
                    };
                }
            }
            else
            {
                // Without a prefix the default model is used only when the member is one of its
                // parameters; otherwise modelName stays empty and no model segment is added.
                if (pu.IsModelParam(pu.DefaultModelName, member))
                {
                    modelName = pu.DefaultModelName;
                }

                // The param__ prefix is added only in the unprefixed form; with an explicit prefix
                // nsPar stays empty.
                if (isPar)
                {
                    nsPar = Param;
                }
            }

            if (!string.IsNullOrEmpty(modelName))
            {
                // Makes the model name its own segment, e.g. "M" becomes "M__" and the symbol ends
                // in "...__M__member".
                modelName = modelName + "__";
            }

            var closestPuWithCcOrRootPu = SumoNamespaceUtl.ParentNamespace(pu);
            var sumoStringBuilder = Utl.SumoStringBuilderCache.Acquire();
            // Taken for a plain unprefixed symbol or for a model parameter, so both resolve inside
            // this unit's own namespace. Parent, Root and port prefixes only reach the branches
            // below.
            if (string.IsNullOrEmpty(smodelName) | isSepPresent)
            {
                sumoStringBuilder.Append("Sumo__");
                sumoStringBuilder.Append(closestPuWithCcOrRootPu);
                // Spaces in unit names are not allowed in the symbol, so "Pipe 1" becomes
                // "Pipe_1".
                sumoStringBuilder.Append(pu.Name.Replace(" ", "_"));
                sumoStringBuilder.Append("__" + nsPar);
                // The namespace is captured before the model name and member are appended, so it
                // ends at the unit segment plus any param__.
                nsMore = sumoStringBuilder.ToString();
                sumoStringBuilder.Append(modelName);
                sumoStringBuilder.Append(isSepPresent ? member : source);

                return (Utl.SumoStringBuilderCache.GetStringAndRelease(sumoStringBuilder), nsMore, pipeName);
            }

            if (smodelName == "Parent")
            {
                sumoStringBuilder.Append("Sumo__");
                // Parent resolves to the enclosing namespace and leaves out this unit's own name
                // segment.
                sumoStringBuilder.Append(closestPuWithCcOrRootPu + nsPar);
                nsMore = sumoStringBuilder.ToString();
                sumoStringBuilder.Append(modelName);
                sumoStringBuilder.Append(member);

                return (Utl.SumoStringBuilderCache.GetStringAndRelease(sumoStringBuilder), nsMore, pipeName);
            }

            if (smodelName == "Root")
            {
                // Root skips every intermediate level and uses only the top unit's name.
                var rootUnit = pu.GetRoot();
                sumoStringBuilder.Append("Sumo__");
                sumoStringBuilder.Append(rootUnit.Name);
                sumoStringBuilder.Append("__" + nsPar);
                nsMore = sumoStringBuilder.ToString();
                sumoStringBuilder.Append(modelName);
                sumoStringBuilder.Append(member);
                return (Utl.SumoStringBuilderCache.GetStringAndRelease(sumoStringBuilder), nsMore, pipeName);
            }

            // Treats the prefix as a port of this unit and follows its connections outward.
            var (formula, nsPath, pipePath) = CalculatePortNamespace(pu, member, smodelName, modelName, nsPar);

            // An all-empty tuple means the prefix is not a port of this unit, so the source is
            // resolved as a unit path instead.
            if (string.IsNullOrEmpty(formula) && string.IsNullOrEmpty(nsPath) && string.IsNullOrEmpty(pipePath))
            {
                var sumoVariable = SumoNamespaceUtl.PathToNamespace(source, pu);
                // An empty namespace means the path did not resolve, so the source is placed under
                // this unit as a literal name.
                if (string.IsNullOrEmpty(sumoVariable.Namespace))
                {
                    sumoStringBuilder.Append("Sumo__");
                    sumoStringBuilder.Append(closestPuWithCcOrRootPu);
                    sumoStringBuilder.Append(pu.Name.Replace(" ", "_"));
                    sumoStringBuilder.Append("__" + nsPar);
                    nsMore = sumoStringBuilder.ToString();
                    sumoStringBuilder.Append(modelName);
                    // Path separators become namespace separators, e.g. "Cell1..inPt" becomes
                    // "Cell1__inPt".
                    sumoStringBuilder.Append(source.Replace("..", "__"));

                    return (Utl.SumoStringBuilderCache.GetStringAndRelease(sumoStringBuilder), nsMore, pipeName);
                }

                nsMore = "Sumo__" + sumoVariable.Namespace + nsPar;
                pipeName = sumoVariable.PipeName;
                return (nsMore + sumoVariable.Symbol, nsMore, pipeName);
            }

            return (formula, nsPath, pipePath);
        }

        /// <summary>
        /// Recursive function to calculate Port SSP and PU namespace by travelling the current PU Processunit path.
        /// </summary>
        /// <param name="pu">Current Processunit currPrefix</param>
        /// <param name="symbol">Port symbol associated with current PU currPrefix</param>
        /// <param name="prefix">Port prefix associated with the  current PU</param>
        /// <param name="modelName">Model name</param>
        /// <param name="nsPar">Is it a model parameter (param__) or a model variable(empty)</param>
        /// <returns>Tuple with
        /// 1. Port SSP path with SMT21 port namespace path,
        /// 2. SMT21 port namespace path (this helps to identify the the port (prev/next SSP) is found or not),
        /// 3. The processunit name (this helps to idenitfy whether its next or prev SSP port)
        /// If it fails to find 2., returns string empty tuple.
        /// if this PU does not have a port associated with the port currPrefix then returns an empty string
        /// </returns>
        private static (string, string, string) CalculatePortNamespace(this ProcessUnit pu, string symbol, string prefix, string modelName, string nsPar)
        {
            string nsMore = null;
            string pipeName = null;

            (string, string, string) result = ProcessPortRec(pu, prefix, null);

            // The prefix is not a port of this unit, and the caller then falls back to path
            // resolution.
            if (string.IsNullOrEmpty(result.Item1) && string.IsNullOrEmpty(result.Item2) && string.IsNullOrEmpty(result.Item3))
            {
                return ("", "", "");
            }

            var sumoStringBuilder = Utl.SumoStringBuilderCache.Acquire();

            sumoStringBuilder.Append("Sumo__");
            // A port was found but no namespace was produced, so the port chain cannot be placed
            // in any namespace.
            if (string.IsNullOrEmpty(result.Item2))
            {
                throw new Utl.GUIFriendlyException(Messages.PrefixNotFound, "@ERROR_SMT_PREFIXNOTFOUND", Utl.ExceptionSource.ProcessCode) { Data = { [Utl.ExDataKey.CurrentPrefix] = prefix } };
            }

            sumoStringBuilder.Append(result.Item2);
            // If the chain ended without a connected endpoint, the unit name is joined to the
            // prefix to form the segment, e.g. "Cell1" + "inPt".
            if (string.IsNullOrEmpty(result.Item1))
            {
                pipeName = result.Item3 + prefix;
            }
            else
            {
                pipeName = result.Item1;
            }

            sumoStringBuilder.Append(pipeName);
            sumoStringBuilder.Append("__" + nsPar);
            nsMore = sumoStringBuilder.ToString();
            sumoStringBuilder.Append(modelName);
            sumoStringBuilder.Append(symbol);

            return (Utl.SumoStringBuilderCache.GetStringAndRelease(sumoStringBuilder), nsMore, pipeName);
        }

        /// <summary>
        /// Recursively traverses the current PU and its parent PUs via. ProcessCode.GetPort() to locate the Port currPrefix.
        /// </summary>
        /// <param name="currentPu">The current Processunit which is being processed</param>
        /// <param name="currentPrefix">The current port name on to which ssp and pu namespaces to calculate</param>
        /// <param name="childDirection">The port type of the child of the current PU</param>
        /// <returns>Tuple with
        /// 1. Port SSP path with SMT21 port namespace path,
        /// 2. SMT21 port namespace path (this helps to identify the the port (prev/next SSP) is found or not),
        /// 3. The processunit name (this helps to idenitfy whether its next or prev SSP port)
        /// If nothing matches returns empty tuple.
        /// </returns>
        /// <exception cref="Utl.GUIFriendlyException"></exception>
        private static (string, string, string) ProcessPortRec(this ProcessUnit currentPu, string currentPrefix, string childDirection)
        {
            // A missing port ends the recursion with an all-empty tuple, which callers read as
            // "not found".
            var port = currentPu.GetPort(currentPrefix);

            if (port == null)
            {
                return ("", "", "");
            }

            // A port on the root unit has no enclosing unit to connect through, so it cannot be
            // resolved.
            if (currentPu.Parent == null) throw new Utl.GUIFriendlyException(Messages.PrefixNotFound, "@ERROR_SMT_PREFIXNOTFOUND", Utl.ExceptionSource.ProcessCode) { Data = { [Utl.ExDataKey.CurrentPrefix] = currentPrefix } };

            var pDir = port.GetProperty("Direction");

            // Along one chain every port must keep the direction of the child port that led here.
            // An in port that is reached from an out port is reported with both directions, the
            // prefix and the unit.
            if (childDirection != null && childDirection != pDir) throw new Utl.GUIFriendlyException(Messages.PortDirectionMissmatch,
                "@ERROR_SMT_PORTDIRECTIONMISMATCH",
                Utl.ExceptionSource.ProcessCode)
            {
                Data = { [Utl.ExDataKey.CodeAlternative] = childDirection, [Utl.ExDataKey.Code] = pDir, [Utl.ExDataKey.CurrentPrefix] = currentPrefix, [Utl.ExDataKey.ProcessUnit] = currentPu.Name }
            };

            if (pDir == "out")
            {
                //Out case
                var internalConnection = currentPu.InternalConnectionByFrom(currentPrefix).Item1;
                if (internalConnection != null)
                {
                    return (internalConnection, SumoNamespaceUtl.ParentNamespace(currentPu), currentPu.Name);
                }

                var externalConnection = currentPu.ExternalConnectionByFrom(currentPrefix).Item2;
                if (externalConnection != null)
                {
                    // Goes up one level, using the connected port name as the new prefix and
                    // passing on this port's direction for the mismatch check.
                    var (formula, nsPath, pipePath) = ProcessPortRec(currentPu.Parent, externalConnection, pDir);
                    if (string.IsNullOrEmpty(formula))
                    {
                        // The parent had no further internal connection, so the parent-level path
                        // is joined to the connected port name and the unit name is cleared.
                        return (pipePath + externalConnection, nsPath, "");
                    }

                    return (formula, nsPath, pipePath);
                }
            }
            else if (pDir == "in")
            {
                //In case
                var ic = currentPu.InternalConnectionByTo(currentPrefix).Item1;
                if (ic != null)
                {
                    return (ic, SumoNamespaceUtl.ParentNamespace(currentPu), currentPu.Name);
                }

                var ec = currentPu.ExternalConnectionByTo(currentPrefix).Item2;
                if (ec != null)
                {
                    var (formula1, nsPath1, pipePath1) = ProcessPortRec(currentPu.Parent, ec, pDir);
                    if (string.IsNullOrEmpty(formula1))
                    {
                        return (pipePath1 + ec, nsPath1, "");
                    }

                    return (formula1, nsPath1, pipePath1);
                }
            }
            // Reached when the port exists but has no connection, or when its direction is neither
            // "in" nor "out". It yields an empty formula together with the namespace and the unit
            // name.
            return ("", SumoNamespaceUtl.ParentNamespace(currentPu), currentPu.Name);
        }
    }
}
