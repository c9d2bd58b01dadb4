/*
 * Groups child model codes into one sortable unit that may be wrapped by a code surrounder when
 * C++ text is emitted. Left-hand and right-hand identifiers are gathered from the children on
 * first request and cached, so ModelCodes should be complete before either getter runs.
 * ToCPPString hands the block to its surrounder once, and otherwise appends the children in order.
 * Alias replacement and relocation are passed down to ModelCode children, and BlockRelocationError
 * wraps a message in a fixed prefix.
 */
using SumoModelTranslator20.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SumoModelTranslator20
{
    public class ModelCodeBlock : ModelCodeBase, ISortableModelCode, IAlias, IRelocateCVAR, ICheckParameter
    {
        bool isSurroundPerformed;

        /// <summary>
        /// Starts in Sort mode with an empty RightHandSide; the parent supplies the namespace and
        /// container lookups used by the base class.
        /// </summary>
        public ModelCodeBlock(IList<ISortableModelCode> modelCodes, ICodeSurrounder codeSurrounder, INamespaceProvider modelComponent)
        {
            SortingMode = SortingMode.Sort;
            Parent = modelComponent;
            ModelCodes = modelCodes;
            CodeSurrounder = codeSurrounder;
            RightHandSide = new RightHandSide();
        }


        /// <summary>
        /// A list of model codes containing at least one assignment statement.
        /// </summary>
        public IList<ISortableModelCode> ModelCodes
        {
            get;
            set;
        }

        /// <summary>
        /// Array indexer symbol, which is excluded from the right hand side identifiers.
        /// </summary>
        public string ArrayIndexer
        {
            get;
            set;
        }

        public SortingMode SortingMode
        {
            get;
            set;
        }

        public bool CanBeLoopbreaker
        {
            get;
            set;
        }

        public CodeLocation CodeLocation
        {
            get;
            set;
        }

        private string lhsSymbol;
        /// <summary>
        /// The result is cached through the null check, including the empty string. A block
        /// assigning only x gives x's CPP variable name; a block assigning x and y gives "".
        /// </summary>
        public string GetLHSsymbol()
        {
            if (lhsSymbol == null)
            {
                IList<TypedIdentifier> lhsIds = GetLHSIdentifiers();
                if (lhsIds.Count == 1)
                    lhsSymbol = lhsIds.First().CPPVariableName;
                else
                {
                    lhsSymbol = "";
                }
            }

            return lhsSymbol;
        }

        List<TypedIdentifier> LHSIdentifiers;
        /// <summary>
        /// Children are asked in order and an identifier is skipped when one with the same
        /// ScalarCPPSymbol is already listed, so the first occurrence wins. The list is built once;
        /// later edits to ModelCodes are not picked up.
        /// </summary>
        public IList<TypedIdentifier> GetLHSIdentifiers()
        {
            if (LHSIdentifiers == null)
            {
                LHSIdentifiers = new List<TypedIdentifier>();
                foreach (ISortableModelCode c in ModelCodes)
                {
                    foreach (TypedIdentifier identifier in c.GetLHSIdentifiers())
                    {
                        if (!LHSIdentifiers.Any(id => id.ScalarCPPSymbol == identifier.ScalarCPPSymbol))
                            LHSIdentifiers.Add(identifier);
                    }
                }
            }
            return LHSIdentifiers;
        }

        List<Identifier> RHSIdentifiers;
        /// <summary>
        /// Identifiers are keyed by ScalarCPPSymbol, so a repeated symbol keeps the last child's
        /// instance. In IfBlock mode, the condition identifiers of child blocks with conditional
        /// surrounders are also counted as inputs, so sorting sees what the conditions read.
        /// </summary>
        public IList<Identifier> GetRHSIdentifiers()
        {
            if (RHSIdentifiers == null)
            {
                Dictionary<string, Identifier> uniqueIds = new Dictionary<string, Identifier>();
                foreach (ISortableModelCode child in ModelCodes)
                {
                    if (SortingMode == SortingMode.IfBlock)
                    {
                        if (child is ModelCodeBlock block && block.CodeSurrounder is IConditional surrounder && surrounder.ConditionIds != null)
                        {
                            foreach (Identifier id in surrounder.ConditionIds)
                            {
                                uniqueIds[id.ScalarCPPSymbol] = id;
                            }
                        }
                    }


                    foreach (Identifier identifier in child.GetRHSIdentifiers())
                    {
                        uniqueIds[identifier.ScalarCPPSymbol] = identifier;
                    }
                }

                // The indexer is removed by its key, so it only disappears if it equals the
                // ScalarCPPSymbol it was stored under; an absent key is ignored.
                if (!string.IsNullOrEmpty(ArrayIndexer))
                {
                    uniqueIds.Remove(ArrayIndexer);
                }

                RHSIdentifiers = uniqueIds.Values.ToList();
            }

            return RHSIdentifiers;
        }

        public ICodeSurrounder CodeSurrounder;

        public void ToCPPString(ref StringBuilder strBuilder)
        {
            ICodeSurrounder surrounder = CodeSurrounder;
            if (surrounder == null)
            {
                AppendItems(strBuilder);
            }
            else
            {
                // CreateLoopExpressions is only evaluated until the first surround. The flag is
                // never reset, so a later call on the same block emits the children without the
                // surrounder.
                if (!isSurroundPerformed && surrounder.CreateLoopExpressions())
                {
                    isSurroundPerformed = true; // Needed to avoid infinite recursion. The surrounder will recreate new instances of codeblocks/expressions, which can cause recursion if not this flag is not present.
                    surrounder.Surround(this, ref strBuilder);
                }
                else
                {
                    AppendItems(strBuilder);
                }
            }
        }

        /// <summary>
        /// When a surrounder is present, its IndentBody text precedes each child; without one the
        /// children are written back to back.
        /// </summary>
        private void AppendItems(StringBuilder strBuilder)
        {
            foreach (ISortableModelCode item in ModelCodes)
            {
                if (CodeSurrounder != null)
                {
                    strBuilder.Append(CodeSurrounder.IndentBody());
                }

                item.ToCPPString(ref strBuilder);
            }
        }

        private bool _codeNormalized = false;
        public void NormalizeCode()
        {
        }

        /// <summary>
        /// A match whose quote-stripped text is one of the parent if-entry's string values is kept
        /// unchanged. For example, "On" stays as is when On is listed, instead of receiving a
        /// namespace.
        /// </summary>
        private string ReplaceCondition(Match match)
        {
            if (Parent is IfBlockEntry && (Parent as IfBlockEntry).ListOfStringValues.Contains(match.Value.Trim('\"')))
            {
                return match.Value;
            }

            return AddNamespace(match);
        }

        /// <summary>
        /// Flattens nested blocks depth first into ModelCode items only; the blocks themselves and
        /// any other ISortableModelCode kinds are not included.
        /// </summary>
        internal IEnumerable<ISortableModelCode> GetAllModelCodesRec()
        {
            List<ISortableModelCode> allModelCodes = new List<ISortableModelCode>();
            foreach (ISortableModelCode code in ModelCodes)
            {
                if (code is ModelCode)
                    allModelCodes.Add(code as ModelCode);
                if (code is ModelCodeBlock)
                    allModelCodes.AddRange((code as ModelCodeBlock).GetAllModelCodesRec());
            }
            return allModelCodes;
        }

        public override string ToString()
        {
            StringBuilder strb = new StringBuilder();
            strb.AppendLine("ModelCodeBlock:");
            foreach (ISortableModelCode code in ModelCodes)
            {
                strb.AppendLine(code.ToString());
            }
            return strb.ToString();
        }



        /// <summary>
        /// The local function recurses through nested blocks, so every ModelCode at any depth
        /// receives the same alias catalog.
        /// </summary>
        public void RhsReplace(Dictionary<string, string> aliasCatalog)
        {
            void inner(ISortableModelCode code)
            {
                if (code is ModelCodeBlock codeBlock)
                {
                    foreach (ISortableModelCode c in codeBlock.ModelCodes)
                    {
                        inner(c);
                    }
                }
                else if (code is ModelCode modelCode)
                {
                    modelCode.RhsReplace(aliasCatalog);
                }
            }

            inner(this);
        }

        /// <summary>
        /// Only direct ModelCode children are relocated; nested ModelCodeBlocks in ModelCodes are
        /// not visited here.
        /// </summary>
        public void Relocate(string puName, string symbol, List<ISortableModelCode> relocationTable, Dictionary<string, List<ISortableModelCode>> lookupTable)
        {
            foreach (ISortableModelCode code in ModelCodes)
            {
                if (code is ModelCode modelCode)
                {
                    modelCode.Relocate(puName, symbol, relocationTable, lookupTable);
                }
            }
        }

        public bool IsParamRole
        {
            get;
            set;
        }
    }

    internal class BlockRelocationError : Utl.IError
    {

        readonly string message = "";
        public BlockRelocationError(string context)
        {
            message = "Error in model code block item: " + context;
        }
        public string Error()
        {
            return message;
        }

    }
}
