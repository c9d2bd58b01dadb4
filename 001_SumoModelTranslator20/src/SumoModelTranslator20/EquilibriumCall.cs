using SumoModelTranslator20.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Utl;

namespace SumoModelTranslator20
{
    /// <summary>
    /// Repsresentation of a Equilibrium Adjstment call
    /// </summary>
    class EquilibriumCall : ISortableModelCode
    {

        /// <summary>
        /// Gets or sets the block.
        /// </summary>
        /// <value>
        /// The block.
        /// </value>
        public string Block { get => _block; set => _block = value; }
        private string _block;

        private readonly INamespaceProvider _nameSpaceProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="EquilibriumCall"/> class.
        /// </summary>
        /// <param name="block">The block.</param>
        /// <param name="unit">The unit.</param>
        /// <param name="equCallLocation">The code where this equilibrium call occured</param>
        public EquilibriumCall(string block, INamespaceProvider unit, CodeLocation equCallLocation)
        {
            Block = block;
            _nameSpaceProvider = unit;
            CodeLocation = equCallLocation;
        }

        /// <summary>
        /// Returns symbol of left hand side variable (empty string)
        /// </summary>
        /// <returns></returns>
        public string GetLHSsymbol()
        {
            // An equilibrium call assigns no single variable, so its symbol is empty.
            return "";
        }

        private List<TypedIdentifier> lhsIds;

        /// <summary>
        /// Returns variables of left hand side
        /// </summary>
        /// <returns></returns>
        public IList<TypedIdentifier> GetLHSIdentifiers()
        {
            if (lhsIds != null)
            {
                return lhsIds;
            }

            if (_nameSpaceProvider == null)
            {
                // Without a namespace provider there is no block context, so an empty list is
                // returned and nothing is cached.
                return new List<TypedIdentifier>();
            }

            ModelCodeContainer codeContainer = ExcelParser.PlantInstance.ModelCodeContainer;
            // The left side set joins the equilibrium block's own assignments with its solver
            // config codes, and null config entries count as empty. The result is cached, so later
            // changes to the container are not seen.
            lhsIds = Enumerable.Union(
                codeContainer.ModelCodeCont["Equilibrium"][_block].SelectMany(
                    modelCode => modelCode.GetLHSIdentifiers(),
                    (modelCode, lhsId) => lhsId),
                codeContainer.GetSolverConfigCodes("Equilibrium", _block).SelectMany(
                    codes => codes == null ? Utl.Empty<TypedIdentifier>.Elements : codes.GetLHSIdentifiers(),
                    (codes, lhsId) => lhsId)).ToList();
            return lhsIds;
        }

        private List<Identifier> rhsIds;

        /// <summary>
        /// Returns all variables that occur on the right hand side of  the eqilibrium adjustmnet call.
        /// This is all variables that occur on the right hand side of equilibrium adjustment function calls.
        /// Variables that are on left hand sides will not be inlcuded.
        /// </summary>
        /// <returns></returns>
        public IList<Identifier> GetRHSIdentifiers()
        {
            if (rhsIds != null)
            {
                return rhsIds;
            }

            // Left side names are matched by their C++ variable name, so a variable the block
            // assigns is never reported as an input of the call.
            var lhsCppVars = GetLHSIdentifiers().Select(lh => lh.CPPVariableName).ToList();
            var codes = ExcelParser.PlantInstance.ModelCodeContainer;
            // Only the block's own model codes are scanned here, not the solver config codes. The
            // result is cached after the first call.
            rhsIds = codes.ModelCodeCont["Equilibrium"][_block].SelectMany(
                    modelCode => modelCode.GetRHSIdentifiers(),
                    (modelCode, rhsId) => new { modelCode, rhsId })
                    .Where(a => !lhsCppVars.Contains(a.rhsId.CPPVariableName))
                    .Select(a => a.rhsId).Distinct().ToList();
            return rhsIds;
        }


        /// <summary>
        /// Appends the C++ call code to the string builder.
        /// </summary>
        /// <returns></returns>
        public void ToCPPString(ref System.Text.StringBuilder strBuilder)
        {
            IntegratedModel model = ExcelParser.PlantInstance;

            // check for PH is not calculated, then do not add call code at all
            if (!model.GetPhCalculationEnabled())
            {
                return;
            }

            // The call name has the form call_Equilibrium_<Block>_ode(). For example, block "R1"
            // gives call_Equilibrium_R1_ode();. It has to match the function name that is
            // generated for the block.
            strBuilder.Append("call_");
            strBuilder.Append("Equilibrium");
            strBuilder.Append("_");
            strBuilder.Append(Block);
            strBuilder.Append("_");
            strBuilder.Append("ode();\n");
            if (model.SystemSettings.Debug)
            {
                // In debug builds this also emits a C++ trace line that lists the call's left and
                // right side variables.
                strBuilder.Append(string.Format("cout << \"LHS: {0} RHS:\" {1}{2} << endl;", Common.ToString(GetLHSIdentifiers()), Common.ToStringW(GetRHSIdentifiers()), "\n"));
            }
        }

        /// <summary>
        /// Returns string representation of the call
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("call_");
            sb.Append("Equilibrium");
            sb.Append("_");
            sb.Append(Block);
            sb.Append("_");
            sb.Append("ode();\n");
            return sb.ToString();
        }

        /// <summary>
        /// Gets a value indicating whether this instance is extendable.
        /// </summary>
        /// <value>
        /// true if this instance is extendable; otherwise, false.
        /// </value>
        public bool IsExtendable
        {
            get { return false; }
        }

        /// <summary>Gets a value indicating whether this instance is code nesting expression.</summary>
        /// <value><c>true</c> if this instance is code nesting expression; otherwise, <c>false</c>.</value>
        public bool IsCodeNestingExpression
        {
            get { return false; }
        }

        /// <summary>Gets or sets the code location.</summary>
        /// <value>The code location.</value>
        public CodeLocation CodeLocation { get; set; }

        /// <summary>Gets a value indicating whether this <see cref="EquilibriumCall"/> can be loop breaker.</summary>
        /// <value><c>true</c> if this instance can be loopbreaker; otherwise, <c>false</c>.</value>
        public bool CanBeLoopbreaker
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces the right hand side equation variable.
        /// </summary>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        public void ReplaceRightHandSideEquationVariable(string from, string to)
        {}
    }
}
