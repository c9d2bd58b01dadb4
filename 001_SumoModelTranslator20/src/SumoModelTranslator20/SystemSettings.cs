/*
 * Holds the system-level settings of an integrated model: system parameters, constants, function
 * definitions, C++ functions, the solver chosen per code location, and output flags. Namespace and
 * container lookups are passed on to the provider given to the constructor, which is also Parent.
 * Parameters and constants get this object as their Parent when assigned, and code filling is
 * forwarded to the constants, so SumoConstants must be set before FillIntegratedModelCode is
 * called.
 */
#region using

using System.Collections.Generic;

#endregion

namespace SumoModelTranslator20
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SystemSettings :
        Interfaces.INamespaceProvider, Interfaces.IModelCodeProvider
    {
        #region private

        private Parameters _systemParameters;
        private Constants _constants;
        private UniqueDictionary<int, FunctionDefinition> _functionDefinitions = new UniqueDictionary<int, FunctionDefinition>();
        private List<CPPFunction> _cppFunctions = new List<CPPFunction>();
        private readonly Interfaces.INamespaceProvider integratedModel;
        #endregion

        #region public

        /// <summary>
        /// SolverSettings starts empty and Sort starts true, while the other flags start false. If
        /// the provider is null, the namespace and container lookups throw when called.
        /// </summary>
        public SystemSettings(Interfaces.INamespaceProvider integratedModel)
        {
            SolverSettings = new Dictionary<CodeLocation, Solver>();
            this.integratedModel = integratedModel;
            Sort = true;

        }

        public bool Sort { get; set; }

        public bool Debug { get; set; }
        public bool Aliasing { get; set; }
        public bool EmitBlockCount { get; set; }
        public bool EmitCoreLogging { get; set; }


        public Parameters SystemParameters
        {
            get { return this._systemParameters; }
        }


        /// <summary>
        /// Stores the parameters and sets their Parent to this, then walks every entry of every
        /// list and collects symbols seen more than once, comparing case-sensitively. It returns
        /// null, not an empty set, when there are no duplicates; for symbols A, B, A, A the result
        /// is {A}. A null argument throws on the Parent assignment after the field has already been
        /// overwritten.
        /// </summary>
        public HashSet<string> SetSystemParameters(Parameters pars)
        {
            this._systemParameters = pars;
            this._systemParameters.Parent = this;
            var symbols = new HashSet<string>();
            HashSet<string> duplicates = null;
            foreach (var list in this._systemParameters.ParameterEntries)
            {
                foreach (var param in list)
                {
                    if (!symbols.Add(param.Symbol))
                    {
                        duplicates = duplicates ?? new HashSet<string>();
                        duplicates.Add(param.Symbol);
                    }
                }
            }
            return duplicates;
        }

        public Dictionary<string, string> SysParamCatalogue
        {
            get
            {
                return null;
            }
        }

        public Constants SumoConstants
        {
            get { return this._constants; }
            // Assigning null stores it and then throws on the Parent assignment.
            set
            {
                this._constants = value;
                this._constants.Parent = this;
            }
        }

        public UniqueDictionary<int, FunctionDefinition> FunctionDefinitions
        {
            get { return this._functionDefinitions; }

        }

        public List<CPPFunction> CPPFunctions
        {
            get { return this._cppFunctions; }

        }

        #endregion

        #region Solver Related Properties

        public IDictionary<CodeLocation, Solver> SolverSettings { get; set; }

        #endregion

        #region INamespaceProvider Members

        public Interfaces.INamespaceProvider Parent
        {
            // Returns the constructor's provider; values passed to the setter are not stored.
            get { return this.integratedModel; }
            set { }
        }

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

        #endregion

        /// <summary>
        /// Throws if SumoConstants was never set. Passing by ref lets the callee replace the
        /// container the caller holds.
        /// </summary>
        public void FillIntegratedModelCode(ref ModelCodeContainer codeContainer)
        {
            SumoConstants.FillIntegratedModelCode(ref codeContainer);
        }
    }
}
