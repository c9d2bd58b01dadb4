/*
 * Model gathers one process model's parts: parameters, function definitions, the Gujer and
 * equilibrium matrices, state variables, measured variables and code containers. It is attached to
 * its owning process unit through ParentProcessUnit. FillIntegratedModelCode passes a shared
 * ModelCodeContainer through the parts in a fixed order. The Get…ToBeExpanded methods turn a
 * placeholder symbol (SV, PAR, CVAR and their prefixed forms) into the concrete state variables,
 * parameters or measured variables it stands for. OverrideSVHandlingFrom lets an inheriting
 * process unit change the Handling of state variables before the code is generated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SumoModelTranslator20.Interfaces;

namespace SumoModelTranslator20
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Model : ModelBase, IModelCodeProvider, IProcessUnitComponent, INamespaceProvider, IProvideStateVariables
    {
        #region private fields

        /// <summary>
        /// Backs both ParentProcessUnit and Parent, so GetContainerProcessUnit and GetNamespace
        /// resolve through this one reference.
        /// </summary>
        private ProcessUnit _componentOfProcessUnit;
        private Parameters _parameters;
        private UniqueDictionary<int, FunctionDefinition> _functionDefinitions = new UniqueDictionary<int, FunctionDefinition>();
        private GujerMatrix _gujerMatrix;
        private EquilibriumMatrix _equilibriumMatrix;
        private EquilibriumMatrix _equilibriumExtensionMatrix;
        private CodeContainer _modelCode = new CodeContainer();
        private CodeContainer _algebraicSections = new CodeContainer();
        private MeasuredVariables _measuredVariables;
        #endregion private fields

        public Parameters Parameters
        {
            get { return _parameters; }
            // Each of these setters sets the child's Parent back to this model, so assigning null
            // makes it throw; GujerMatrix is the only setter here that accepts null.
            set { _parameters = value; _parameters.Parent = this; }
        }

        public GujerMatrix GujerMatrix { get { return _gujerMatrix; }
            // The Gujer matrix is linked back through its Model property rather than Parent.
            set { _gujerMatrix = value; if (value!=null) {_gujerMatrix.Model = this; }}}

        public EquilibriumMatrix EquilibriumMatrix
        {
            get { return _equilibriumMatrix; }
            set { _equilibriumMatrix = value; _equilibriumMatrix.Parent = this; }
        }

        public EquilibriumMatrix EquilibriumExtensionMatrix
        {
            get { return _equilibriumExtensionMatrix; }
            set { _equilibriumExtensionMatrix = value; _equilibriumExtensionMatrix.Parent = this; }
        }

        public ParentedList<StateVariable> StateVariables { get; set; }

        public ParentedList<IonicSpecies> Species { get; set; }

        public UniqueDictionary<int, FunctionDefinition> FunctionDefinitions {
            get
            {
                // CPP symbols are filled in only when this model sits in a process unit that
                // itself has a parent; otherwise the definitions are returned untouched.
                var parentPU = GetContainerProcessUnit();

                if (parentPU == null || parentPU.Parent == null)
                {
                    return _functionDefinitions;
                }

                foreach (var functionDef in _functionDefinitions)
                {
                    // Only definitions with a symbol but no CPPSymbol are filled, so an existing
                    // CPPSymbol is never overwritten and repeated reads change nothing.
                    if (!string.IsNullOrEmpty(functionDef.Value.Symbol) && string.IsNullOrEmpty(functionDef.Value.CPPSymbol))
                    {
                        var anyPU = ExcelParser.PlantInstance.ProcessUnits.FirstOrDefault();
                        // The namespace is taken from the plant's first process unit, not from
                        // this model's own unit; with no units it is empty, so model CPPName Asm1
                        // and function f give "Asm1..f".
                        var ns = anyPU == null ? "" : anyPU.GetNamespace();
                        functionDef.Value.CPPSymbol = $"{ns}{CPPName}..{functionDef.Value.FunctionName}";
                    }
                } 
                return _functionDefinitions;
            }
            set
            {
                _functionDefinitions = value;
            }
        }
        public MeasuredVariables MeasuredVariables
        {
            get { return _measuredVariables; }
            set { _measuredVariables = value; _measuredVariables.Parent = this; }
        }

        public CodeContainer ModelCode
        {
            get { return _modelCode; }
            set { _modelCode = value; _modelCode.Parent = this; }
        }

        public CodeContainer AlgebraicSections
        {
            get { return _algebraicSections; }
            set { _algebraicSections = value; _algebraicSections.Parent = this; }
        }

        public bool IsIntegrated(string symbol)
        {
            // True only when a state variable with exactly this symbol exists and is Integrated; a
            // Balancing or Set variable with the same symbol gives false.
            return StateVariables.Any(sv => sv.Symbol == symbol && sv.Handling == Handling.Integrated);
        }

        public void FillIntegratedModelCodeForInheritance(ref ModelCodeContainer codeContainer)
        {
            Parameters.ApplyModelSpecificAttributeInheritance(codeContainer);
        }

        public void FillIntegratedModelCode(ref ModelCodeContainer codeContainer)
        {
            // Order of emission: measured variables, then model code, then the parts chosen by the
            // unit's Reactive attribute.
            MeasuredVariables?.FillIntegratedModelCode(ref codeContainer);
            ModelCode.FillIntegratedModelCode(ref codeContainer);
            // Without a Reactive attribute only algebraic sections are added and state variables
            // are skipped. With a reactive unit, the Gujer matrix is also added after state
            // variables and algebraic sections.
            if (ParentProcessUnit.ContainsPUSpecificAttribute("Reactive"))
            {
                if (ParentProcessUnit.Reactive())
                {
                    foreach (var sv in StateVariables)
                    {
                        sv.FillIntegratedModelCode(ref codeContainer);
                    }
                    AlgebraicSections.FillIntegratedModelCode(ref codeContainer);
                    GujerMatrix?.FillIntegratedModelCode(ref codeContainer);
                }
                else
                {
                    foreach (var sv in StateVariables)
                    {
                        sv.FillIntegratedModelCode(ref codeContainer);
                    }
                    AlgebraicSections.FillIntegratedModelCode(ref codeContainer);
                }
            }
            else
            {
                AlgebraicSections.FillIntegratedModelCode(ref codeContainer);
            }
        }

        private void FillEquilibriumMatrixCode(ref ModelCodeContainer codeContainer)
        {
            if (GetContainerProcessUnit().ProcessUnitCode.ContainsequPAR() == true &&
                EquilibriumMatrix.Rows.Count > 0)
            {
                EquilibriumMatrix.FillIntegratedModelCode(ref codeContainer);
            }
        }

        /// <summary>
        /// Matches an L, any single character, an optional character from the bracket class, then
        /// SV, so "L.xSV" and "L.SV" both select liquid-phase variables.
        /// </summary>
        public static Regex LiquidSVPattern = new Regex("L.[x|s|c]?SV", RegexOptions.Compiled);

        /// <summary>
        /// Same shape as LiquidSVPattern but for a leading G, selecting gas-phase variables.
        /// </summary>
        public static Regex GazSVPattern = new Regex("G.[x|s|c]?SV", RegexOptions.Compiled);


        #region  IModelComponent Implementation

        public ProcessUnit ParentProcessUnit
        {
            get { return _componentOfProcessUnit; }
            set { _componentOfProcessUnit = value; }
        }

        public INamespaceProvider Parent
        {
            get { return ParentProcessUnit; }
            // The setter ignores its value, so Parent always follows ParentProcessUnit.
            set { }
        }

        public string GetNamespace()
        {
            return ParentProcessUnit.GetNamespace();
        }

        public IntegratedModel GetContainerIntegratedModel()
        {
            return ParentProcessUnit.GetContainerIntegratedModel();
        }

        public ProcessUnit GetContainerProcessUnit()
        {
            // Parent is ParentProcessUnit, so this yields the owning unit, or null when none is
            // set.
            return Parent as ProcessUnit;
        }

        #endregion

        #region state variables

        /// <summary>
        /// Looks aside of  state variable symbol in StateVariables collect if exsits
        /// </summary>
        internal StateVariable GetStateVariable(string stateVariable)
        {
            // Exact, case-sensitive symbol match; null when absent.
            return StateVariables.FirstOrDefault(sv => sv.Symbol.Equals(stateVariable));
        }


        /// <summary>
        /// Returns state variables to be expanded depending on filtering rules
        /// </summary>
        internal List<StateVariable> GetStateVariablesToBeExpanded(LeftHandSide lhs)
        {
            IEnumerable<StateVariable> retVal = new List<StateVariable>();

            // A symbol without "SV" expands to nothing, giving an empty list.
            if (!lhs.TypedId.CPPSymbol.Contains("SV")) return retVal.ToList();

            // Projecting into a new sequence lets the filters below compose lazily without
            // touching StateVariables; they are evaluated once by ToList.
            retVal = StateVariables.Select(sv => sv);

            // Filters apply in turn: particle size, then phase, then handling rules. For "L.xSV"
            // with no handling rules, only liquid, x-sized, Integrated variables remain.
            retVal = SetParticleSizeFilter(retVal, lhs.TypedId.CPPSymbol);

            retVal = SetLiquidFilter(retVal, lhs.TypedId.CPPSymbol);

            retVal = SetGasFilter(retVal, lhs.TypedId.CPPSymbol);

            retVal = SetRuleFilter(retVal, lhs.Rules);

            return retVal.ToList();
        }

        private IEnumerable<StateVariable> SetParticleSizeFilter(IEnumerable<StateVariable> source, string symbol)
        {
            // Checked in x, s, c order, and only the first matching size filter applies.
            if (symbol.Contains("xSV")) return source.Where(sv => sv.ParticleSize == ParticleSize.x);

            if (symbol.Contains("sSV")) return source.Where(sv => sv.ParticleSize == ParticleSize.s);

            if (symbol.Contains("cSV")) return source.Where(sv => sv.ParticleSize == ParticleSize.c);

            return source;
        }

        private IEnumerable<StateVariable> SetLiquidFilter(IEnumerable<StateVariable> source, string symbol)
        {
            if (LiquidSVPattern.Matches(symbol).Count > 0)
            {
                return source.Where(sv => sv.Phase == Phase.L);
            }
            return source;
        }

        private IEnumerable<StateVariable> SetGasFilter(IEnumerable<StateVariable> source, string symbol)
        {
            if (GazSVPattern.Matches(symbol).Count > 0)
            {
                return source.Where(sv => sv.Phase == Phase.G);
            }
            return source;
        }

        private IEnumerable<StateVariable> SetRuleFilter(IEnumerable<StateVariable> source, IEnumerable<string> rules)
        {
            // If rules name none of Balancing, Set or Algebraic, only Integrated variables are
            // kept, even when Integrated is also listed. Otherwise a variable is kept only when
            // the name of its own Handling is in rules: rules {"Set"} keep only Set variables,
            // while {"Set","Integrated"} keep both.
            return !rules.Contains(Enum.GetName(typeof(Handling), Handling.Balancing)) && !rules.Contains(Enum.GetName(typeof(Handling), Handling.Set)) && !rules.Contains(@"Algebraic") ?
                source.Where(sv => sv.Handling == Handling.Integrated) :
                source.Where(sv => (sv.Handling == Handling.Balancing && rules.Contains(Enum.GetName(typeof(Handling), Handling.Balancing)) ||
                                    (sv.Handling == Handling.Set && rules.Contains(Enum.GetName(typeof(Handling), Handling.Set))) ||
                                    (sv.Handling == Handling.Algebraic && rules.Contains(@"Algebraic")) ||
                                    (sv.Handling == Handling.Integrated && rules.Contains(Enum.GetName(typeof(Handling), Handling.Integrated)))));
        }

        #endregion

        #region measured variables
        /// <summary>
        /// Returns measured variables to be expanded depending on filtering rules
        /// </summary>
        internal List<SimpleAssignment> GetMeasuredVarsToBeExpanded(TypedIdentifier typedIdentifier)
        {
            var retVal = new List<SimpleAssignment>();

            // The prefixed forms are tested before plain "CVAR" because "kinCVAR" also contains
            // "CVAR"; reordering would make every prefixed symbol return all measured variables.
            if (typedIdentifier.CPPSymbol.Contains("kinCVAR")) return MeasuredVariables.GetMeasuredVariables(ParameterType.Kinetic);
            if (typedIdentifier.CPPSymbol.Contains("stoCVAR")) return MeasuredVariables.GetMeasuredVariables(ParameterType.Stoichiometric);
            if (typedIdentifier.CPPSymbol.Contains("equCVAR")) return MeasuredVariables.GetMeasuredVariables(ParameterType.Equilibrium);
            if (typedIdentifier.CPPSymbol.Contains("CVAR")) return MeasuredVariables.GetMeasuredVariables();

            // Symbols without CVAR expand to an empty list, not null.
            return retVal;
        }
        #endregion


        #region parameters
        /// <summary>
        /// Returns parameters to be expanded depending on filtering rules
        /// </summary>
        internal List<Parameter> GetParametersToBeExpanded(TypedIdentifier typedIdentifier)
        {
            var retVal = new List<Parameter>();

            // As with measured variables, kin/sto/equ are tested before plain "PAR", which each of
            // them contains.
            if (typedIdentifier.CPPSymbol.Contains("kinPAR")) return Parameters.GetParameters(ParameterType.Kinetic);
            if (typedIdentifier.CPPSymbol.Contains("stoPAR")) return Parameters.GetParameters(ParameterType.Stoichiometric);
            if (typedIdentifier.CPPSymbol.Contains("equPAR")) return Parameters.GetParameters(ParameterType.Equilibrium);
            if (typedIdentifier.CPPSymbol.Contains("PAR")) return Parameters.GetParameters();

            return retVal;
        }
        #endregion

        /// <summary>
        /// Used in case of inheritance. If a process unit inherits from another process unit, and this process unit overrides
        /// the handling properties of any of its user defined state variables, this method applied the override. The source is
        /// the originating model of the inheritance.
        /// </summary>
        /// <param name="pUnit"></param>
        internal void OverrideSVHandlingFrom(ProcessUnit pUnit)
        {
            if (pUnit == null)
            {
                return;
            }

            // FirstOrDefault on KeyValuePair yields a default pair with a null Key when this model
            // has no extension, which the next check catches.
            KeyValuePair<string, IDictionary<string, string>> extension = pUnit.ModelSpecificExtensions.FirstOrDefault(kvp => kvp.Key == this.Name);

            if (string.IsNullOrEmpty(extension.Key))
            {
                return;
            }

            foreach (KeyValuePair<string, string> svInfo in extension.Value)
            {
                // Entries with an empty handling value leave the variable's Handling unchanged.
                if (string.IsNullOrEmpty(svInfo.Value))
                {
                    continue;
                }
                StateVariable sv = StateVariables.FirstOrDefault(msv => msv.Symbol == svInfo.Key);
                if (sv == null)
                {
                    // An override naming a symbol this model lacks stops processing with an
                    // exception, so overrides made before it in the loop stay applied.
                    throw new Exception(string.Format(SmtMessages.SVPuHandlingOverrideError, svInfo.Key, pUnit.Class, this.Name));
                }
                sv.SetProperty("Handling", svInfo.Value);
            }

        }
    }
}
