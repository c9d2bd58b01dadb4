/*
 * Expands model code and finds the model a piece of code refers to. Expand dispatches on the code
 * kind: a ModelCode goes to its own overload, and a ModelCodeBlock is rebuilt from the expanded
 * pieces of its contents, keeping its surrounder, parent and location. GetModel picks the model
 * behind a line of code, either one built on demand from a "MODEL_" id in the right-hand side or
 * the container process unit's model. For code owned by a Connection, it walks the connection
 * chain upstream instead. The three helpers that list variables, measured variables and parameters
 * to expand ask that model for matches to the code's left-hand side and fall back to an empty
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SumoModelTranslator20.Interfaces;
using System.Runtime.InteropServices;

namespace SumoModelTranslator20
{
    [ComVisible(false)]
    public partial class ModelCodeHandler
    {
        #region Methods
        /// <summary>
        /// Matches "InsertSum" followed by one balanced parenthesised argument list, captured as
        /// "arguments". The Depth balancing group pushes on each "(" and pops on each ")", and
        /// (?(Depth)(?!)) fails the match if any remain open, so "InsertSum(a(b)c)" is matched
        /// whole while "InsertSum(a(b" is not.
        /// </summary>
        public static Regex InsertSumPattern = new Regex(@"InsertSum(?<arguments>\((?>[^()]+|\((?<Depth>)|\)(?<-Depth>))*(?(Depth)(?!))\))", RegexOptions.Compiled);
        #region Model Code Methods

        public static void NormalizeCodeEntries(ref ModelCodeContainer codeContainer)
        {
        }
        private static void ReplaceAsConstant(Identifier id, ISortableModelCode modelCode)
        {
        }
        /// <summary>
        /// Returns a list, so a ModelCode can expand into several entries while a ModelCodeBlock
        /// contributes one rebuilt block; an input of neither kind gives an empty list.
        /// </summary>
        private static IEnumerable<ISortableModelCode> Expand(ISortableModelCode modelCode)
        {
            List<ISortableModelCode> lst = new List<ISortableModelCode>();
            if (modelCode is ModelCode)
                lst.AddRange(Expand(modelCode as ModelCode));
            if (modelCode is ModelCodeBlock)
                lst.Add(Expand(modelCode as ModelCodeBlock));
            return lst;
        }
        private static ISortableModelCode Expand(ModelCodeBlock modelCodeBlock)
        {
            // Under an IfBlock only the direct children are expanded, so the block keeps its own
            // nesting; each child still goes through the dispatching overload.
            if (modelCodeBlock.Parent is IfBlock)
            {
                List<ISortableModelCode> joinedModelCodes = new List<ISortableModelCode>();
                foreach (var mc in modelCodeBlock.ModelCodes)
                    joinedModelCodes.AddRange(Expand(mc));

                return new ModelCodeBlock(joinedModelCodes, modelCodeBlock.CodeSurrounder, modelCodeBlock.Parent)
                {
                    CodeLocation = modelCodeBlock.CodeLocation
                };
            }
            else
            {
                // Other blocks take the codes from GetAllModelCodesRec and expand each one,
                // placing the results side by side in one new block.
                List<ISortableModelCode> joinedModelCodes = new List<ISortableModelCode>();
                var allNestedModelCodes = modelCodeBlock.GetAllModelCodesRec();
                foreach (var mcOrMcb in allNestedModelCodes)
                {
                    if (mcOrMcb is ModelCode)
                        joinedModelCodes.AddRange(Expand(mcOrMcb as ModelCode));
                    if (mcOrMcb is ModelCodeBlock)
                        joinedModelCodes.Add(Expand(mcOrMcb as ModelCodeBlock));
                }

                return new ModelCodeBlock(joinedModelCodes, modelCodeBlock.CodeSurrounder, modelCodeBlock.Parent)
                {
                    CodeLocation = modelCodeBlock.CodeLocation
                };
            }



        }
        private static List<StateVariable> GetStateVariablesToBeExpanded(ModelCode modelCode)
        {
            // When GetModel yields null, there is nothing to expand and an empty list is returned.
            Model model = GetModel(modelCode);
            if (model != null)
            {
                return model.GetStateVariablesToBeExpanded(modelCode.LeftHandSide);
            }
            return new List<StateVariable>();
        }
        private static List<SimpleAssignment> GetMeasuredVarsToBeExpanded(ModelCode modelCode)
        {
            Model model = GetModel(modelCode);
            if (model != null)
            {
                return model.GetMeasuredVarsToBeExpanded(modelCode.LeftHandSide.TypedId);
            }
            return new List<SimpleAssignment>();
        }

        private static List<Parameter> GetParametersToBeExpanded(ModelCode modelCode)
        {
            Model model = GetModel(modelCode);
            if (model != null)
            {
                return model.GetParametersToBeExpanded(modelCode.LeftHandSide.TypedId);
            }
            return new List<Parameter>();
        }
        private static Model GetModel(ModelCode modelCode)
        {
            Model model;
            // A right-hand side naming a "MODEL_" id gets a fresh model: the id's position in
            // ModelIds selects the name at the same position in ModelNames, so both lists must
            // stay aligned and the id must be present.
            if (modelCode.RightHandSide.RightHandSideString.Contains("MODEL_"))
            {
                ProcessUnit pUnit = modelCode.GetContainerProcessUnit();
                string modelName = Common.GetModelFromString(modelCode.RightHandSide.RightHandSideString);
                model = ExcelParser.CreateModel(pUnit.ModelNames[pUnit.ModelIds.IndexOf(modelName)]);
                // The new model is tied to the unit and takes its state-variable handling before
                // it is used.
                model.ParentProcessUnit = pUnit;
                model.OverrideSVHandlingFrom(pUnit);
                model.Parent = pUnit;
            }
            else
            {
                model = modelCode.GetContainerProcessUnit().Model;
            }

            // Code owned by a Connection drops the model chosen above and takes the one found by
            // walking the connection.
            if (modelCode.Parent is Connection)
            {
                model = GetConnectionModel(modelCode.Parent as Connection);
            }

            return model;
        }

        /// <summary>
        /// Prefers a side with exactly one model, FromPU first and then ToPU. When both have
        /// several, it looks for the connection that feeds FromPU on the port this one leaves from,
        /// first among FromPU's own connections and then among its parent unit's, and repeats the
        /// search from there. For a chain A to B to C where B and C both carry several models, the
        /// call for B to C moves to A to B and returns A's model if A has only one.
        /// </summary>
        private static Model GetConnectionModel(Connection connection)
        {
            Model model = null;
            // A connection with no source unit cannot be resolved, so this stops with an error
            // naming the connection.
            if (connection.FromPU == null)
                throw new Exception("The input process unit of connection from " + connection.Name + " cannot be found. Please check the file where this connection is created.\n\n");
            if (connection.FromPU.ModelNames.Count == 1)
                model = connection.FromPU.Model;
            else if (connection.ToPU.ModelNames.Count == 1)
                model = connection.ToPU.Model;
            else
            {
                Connection fromPUsConnection = connection.FromPU.Connections.ConnectionEntries.FirstOrDefault(ce => (ce.ToPortInternalName.Equals(connection.FromPortInternalName) && ce.ToPU.Name.Equals(connection.FromPU.Name)));
                if (fromPUsConnection == null)
                    fromPUsConnection = (connection.FromPU.Parent as ProcessUnit).Connections.ConnectionEntries.FirstOrDefault(ce => (ce.ToPortInternalName.Equals(connection.FromPortInternalName) && ce.ToPU.Name.Equals(connection.FromPU.Name)));
                model = GetConnectionModel(fromPUsConnection);
            }
            return model;
        }

        internal static void TranslateToCPP(ref ModelCodeContainer codeContainer, UniqueDictionary<int, FunctionDefinition> functions, SystemSettings systemSetting)
        {
        }
        private static void ApplyCodeNesting(ref ModelCodeContainer codeContainer)
        {
        }
        private static IEnumerable<ISortableModelCode> GetNestedCode(ISortableModelCode iSortableModelCode)
        {
            // Only a ModelCode whose grandparent is a CodeContainer can have nested code; any
            // other input gives an empty list.
            List<ISortableModelCode> lst = new List<ISortableModelCode>();
            if (iSortableModelCode is ModelCode)
            {
                ModelCode mc = iSortableModelCode as ModelCode;
                if (mc.Parent.Parent is CodeContainer)
                {
                    CodeContainer parentContainer = mc.Parent.Parent as CodeContainer;
                    IEnumerable<TypedIdentifier> tids = (mc as ModelCode).GetLHSIdentifiers();
                    // Only the first left-hand identifier decides the lookup: its symbol is turned
                    // into an insert id, and the container's code stored under that id is
                    // returned.
                    TypedIdentifier tid = tids.FirstOrDefault();
                    if (tid != null)
                    {
                        lst.AddRange(parentContainer.GetModelCode(Common.GetInsertId(tid.Symbol)));
                    }
                }
            }
            return lst;
        }
        #endregion
        #endregion
    }
}
