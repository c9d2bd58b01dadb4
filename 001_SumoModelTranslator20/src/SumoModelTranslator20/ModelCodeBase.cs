using SumoModelTranslator20.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace SumoModelTranslator20
{
    [ComVisible(false)]
    public partial class ModelCodeBase : INamespaceProvider
    {
        /// <summary>
        /// The expression right-hand side; the block constructor always creates a fresh one.
        /// </summary>
        public RightHandSide RightHandSide { get; set; }
        public ProcessCodeReader.SumoCode UserInfo { get; set; }

        protected string _normalizedNamespace;

        /// <summary>
        /// Static patterns are shared by every instance and compiled once for the whole process.
        /// </summary>
        public static Regex SimpleArrayPattern = new Regex(@"\w\[.*\]", RegexOptions.Compiled);
        public static Regex ArrayRulePattern = new Regex(@"\[[a-zA-Z][.\w]*\]", RegexOptions.Compiled);
        public static Regex ArrayIndexIdentifier = new Regex(@"(?<=\[)[a-zA-Z_]+[\w\.]*(?=\])", RegexOptions.Compiled);
        public static Regex ArrayStringIndexerPattern = new Regex(@"[[][|-]{0,1}[a-zA-Z_]+[.a-zA-Z0-9_]*([+|-][0-9]+)*[]]", RegexOptions.Compiled);
        public static Regex ArrayNumberIndexerPattern = new Regex(@"\[[\s\d|+|-]+\]", RegexOptions.Compiled);
        public static Regex IdentifierWithBracket = new Regex(@"[a-zA-Z_][.a-zA-Z0-9_]*[[]?", RegexOptions.Compiled);
        //Match identifiers and function names, but not if within double quotes
        public static Regex IdentifierPatternNoString = new Regex(@"([a-zA-Z_]+[.a-zA-Z0-9_]*)(?=(?:[^\""]*\""[^\""]*\"")*[^\""]$)", RegexOptions.Compiled);
        public static Regex IdentifierPattern = new Regex(@"(\""[^""]*\"")|(?<!\d)[a-zA-Z][\w\.]*", RegexOptions.Compiled);
        public static Regex IdentifierPatternNotFn = new Regex(@"([_a-zA-Z][a-zA-Z\._0-9]*)([^(a-zA-Z\._0-9]|$)", RegexOptions.Compiled);
        public static Regex IndexedIdentifierPattern = new Regex(@"[a-zA-Z_][.a-zA-Z0-9_]*[[]]", RegexOptions.Compiled);

        // Holds the parameter symbols per model present in the simulation. Used in the AddSymbolNamespace to avoid recreating the collection for every symbol it updates.
        protected static Dictionary<string, HashSet<string>> ModelParamSymbols = new Dictionary<string, HashSet<string>>();
        private static HashSet<string> SysParameterNames = new HashSet<string>();
        private static HashSet<string> SysCppFuncNames = new HashSet<string>();

        /// <summary>
        /// Replace all normal model parameters, such as fractions and flows
        /// </summary>
        /// <param name="match"></param>
        /// <returns></returns>
        public string AddSymbolNamespace(Match match)
        {
            string res = match.Value;

            // Without a containing integrated model no namespace can be resolved, so the symbol is
            // returned unchanged.
            IntegratedModel cntModel = GetContainerIntegratedModel();
            if (cntModel == null)
                return res;

            // A non-empty result means the symbol is a kinetic, stoichiometric or equilibrium
            // parameter of the unit's model, already qualified.
            string removedModelNamespaceParams = InsertModelNamespaceInParameters(res);
            if (removedModelNamespaceParams.Contains("Parent"))
            {
                ProcessUnit pu = GetContainerProcessUnit();
                // Removes the unit's own name together with the Parent step, so the Parent
                // reference resolves to the enclosing scope.
                removedModelNamespaceParams = removedModelNamespaceParams.Replace(pu.CPPName + "..Parent..", "");
            }

            if (!string.IsNullOrEmpty(removedModelNamespaceParams))
                return removedModelNamespaceParams;

            // The system parameter set is static, so it is filled from the first container model
            // seen and reused after that.
            if (!SysParameterNames.Any())
            {
                SysParameterNames.UnionWith(cntModel.SystemSettings.SystemParameters.ParameterEntries.SelectMany(paramList => paramList).Select(param => param.Symbol));
            }

            if (SysParameterNames.Contains(res))
                return cntModel.GetNamespace() + res;

            //return "res" if its a global function or a numeric symbol E
            if (res == "E" || res == "e")
                return res;
            if (Parent is CodeArrayTable && ((CodeArrayTable)Parent).ContainsIndexer(res))
                return res; // The table-index has been assigned namespace elsewhere.

            // Port-prefixed symbols take the namespace of the connected unit; others take this
            // code's own namespace.
            res = GetConnectionAwareNamespace(res) + res;


            // Removes namespaces that must not be present
            string modelIdToNotAdd = ExcelParser.ModelParameterPattern.Match(res).Value;
            if (string.IsNullOrEmpty(modelIdToNotAdd))
            {
                return res;
            }

            res = res.Replace(modelIdToNotAdd + "..", "");

            return res;
        }


        /// <summary>
        /// The match must first be prosessed by AddFnNamespace and then by AddSymbolNamespace,
        /// since any replacement might result in a match being a valid match for both Fn and Symbol.
        /// Therefore both replacements are run on all matches, and the FN namespace is performed first.
        /// </summary>
        /// <param name="match"></param>
        /// <returns></returns>
        public string AddNamespace(Match match)
        {
            string ns = AddFnNamespace(match);
            if (ns != null) //When ns is null, AddFnNamespace did not match the function-call pattern
                return ns;

            return AddSymbolNamespace(match);
        }

        /// <summary>
        /// Gives null when the match is not followed by "(". A built-in C++ function keeps its name;
        /// a function of the system code gets the namespace of the containing plant.
        /// </summary>
        public string AddFnNamespace(Match match)
        {
            string res = match.Value;
            if (!match.Result("$'").TrimStart().StartsWith("("))
                return null;

            IntegratedModel cntModel = GetContainerIntegratedModel();
            if (cntModel == null)
                return res;

            if (!SysCppFuncNames.Any())
            {
                SysCppFuncNames.UnionWith(cntModel.SystemSettings.CPPFunctions.Select(fn => fn.CPPName));
            }

            if (SysCppFuncNames.Contains(res) || !cntModel.IsFunction(res))
                return res;

            return cntModel.GetNamespace() + res;
        }

        private Model GetModel()
        {
            ProcessUnit pu = GetContainerProcessUnit();
            if (pu == null)
                return null;
            return pu.Model;
        }
        /// <summary>
        ///  Inserts the namespace of the model into the input model parameter if not present
        ///  Return parameters with namespaces that should not be present will be removed prior to return
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        protected string InsertModelNamespaceInParameters(string source)
        {
            ProcessUnit pu = GetContainerProcessUnit();
            if (pu == null)
                return "";
            Model m = pu.Model;
            string modelAlias = m.Name;

            // Trying to get the connection aware namespace to check if there is a match (e.g. for FL_P::N_Op returns Origin.ProtoSOx.N..FL_P::N_Op)
            string connectionAwareNamespace = GetConnectionAwareNamespace(source);
            string modelIdMatch = ExcelParser.ModelParameterPattern.Match(source).Value;
            if (string.IsNullOrEmpty(modelIdMatch))
            {
                // Trying to see if there is a match from the connection aware namespace
                modelIdMatch = ExcelParser.ModelParameterPattern.Match(connectionAwareNamespace).Value;
            }

            if (!string.IsNullOrEmpty(modelIdMatch))
            {
                // A model id in the symbol or in the port path switches the lookup to that model
                // and replaces the id with the model's C++ name.
                m = pu.GetModelById(modelIdMatch);
                modelAlias = m.Name;
                if (source.Contains(modelIdMatch))
                {
                    source = source.Replace(modelIdMatch, Common.StringToCPP(modelAlias));
                }
                else
                {
                    connectionAwareNamespace = connectionAwareNamespace.Replace(modelIdMatch, Common.StringToCPP(modelAlias));
                }
            }
            else if (!source.Contains(modelAlias))
            {
                // The model alias goes after Parent so that AddSymbolNamespace can later strip the
                // unit name and Parent step.
                if (source.Contains("Parent"))
                {
                    source = source.Replace("Parent", "Parent.." + Common.StringToCPP(modelAlias));
                }
                else
                {
                    source = Common.StringToCPP(modelAlias) + ".." + source;
                }
            }


            // Check if the source refers a model parameter
            if (!ModelParamSymbols.TryGetValue(modelAlias, out HashSet<string> modelparams))
            {
                modelparams = new HashSet<string>();
                modelparams.UnionWith(m.Parameters.ParameterEntries.SelectMany(paramList => paramList, (paramList, param) => new { paramList, param })
                    .Where(a => a.paramList.Type == ParameterType.Kinetic || a.paramList.Type == ParameterType.Stoichiometric
                    || a.paramList.Type == ParameterType.Equilibrium).Select(a => a.param.Symbol).Distinct());
                // The key is m.Name, which equals modelAlias here, so the lookup above finds it
                // next time.
                ModelParamSymbols.Add(m.Name, modelparams);
            }

            // When the symbol is not a model parameter, an empty string is returned
            string nakedSymbol = Common.GetSymbol(source);
            if (modelparams.Any(s => s == nakedSymbol))
            {
                return connectionAwareNamespace + source;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Also stores the result in _normalizedNamespace; when several ports match, the last port
        /// in the list decides.
        /// </summary>
        protected string GetConnectionAwareNamespace(string symbol)
        {
            _normalizedNamespace = GetNamespace();
            ProcessUnit pu = GetContainerProcessUnit();
            if (pu == null)
                return _normalizedNamespace;

            foreach (Port port in pu.Ports)
            {
                if (symbol.StartsWith(port.InternalName + "..", false, System.Globalization.CultureInfo.InvariantCulture)
                    || symbol.Contains(".." + port.InternalName + ".."))
                {
                    // An input port is followed up the tree towards its source; an output port is
                    // followed towards its destination.
                    _normalizedNamespace = port.Direction == ConnectionDirection.Input ? FindInToConnections(pu, port.InternalName) : FindInFromConnections(pu, port.InternalName);
                }
            }

            return _normalizedNamespace;
        }

        private string FindInToConnections(ProcessUnit pu, string portName)
        {
            // Recursion stops at the top unit or at an unconnected port, giving the unit namespace
            // plus the port name.
            if (!(pu.Parent is ProcessUnit parentPU))
                return pu.GetNamespace() + portName + "..";

            Connection connection = parentPU.Connections.ConnectionEntries.FirstOrDefault(c => c.ToPort == pu.Name + ".." + portName && c.ToPortInternalName == portName);
            if (connection == null)
                return pu.GetNamespace() + portName + "..";
            return FindInToConnections(parentPU, connection.CPPName);
        }

        private string FindInFromConnections(ProcessUnit pu, string portName)
        {
            var parentPU = pu.Parent as ProcessUnit;
            if (parentPU == null || !pu.PortsContains(portName))
                return pu.GetNamespace() + portName + "..";

            Connection connection = parentPU.Connections.GetConnection(pu.Name + ".." + portName, portName);
            if (connection == null)
                return parentPU.GetNamespace() + pu.CPPName + ".." + portName + "..";
            return FindInFromConnections(parentPU, connection.CPPName);
        }

        /// <summary>
        ///  A reference to the parent of the current ModelCode
        /// </summary>
        public INamespaceProvider Parent { get; set; }

        /// <summary>
        /// These three calls go to Parent unchecked; Parent must be set before any namespace is
        /// resolved.
        /// </summary>
        public string GetNamespace()
        {
            return Parent.GetNamespace();
        }

        public IntegratedModel GetContainerIntegratedModel()
        {
            return Parent.GetContainerIntegratedModel();
        }

        public ProcessUnit GetContainerProcessUnit()
        {
            return Parent.GetContainerProcessUnit();
        }
    }
}
