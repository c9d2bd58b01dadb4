/*
 * Turns a table of array code rows into model code. Each column becomes one assignment to Symbol
 * whose right-hand side adds up that column's non-empty cells across all rows. When Symbol
 * contains "[]", the assignment is indexed by the column's loop indexer. The Rules setter derives
 * the data type and the array dimension names, and ArrayDimensionVariables prefixes those names
 * with the C++ form of the namespace. DetermineRowExpressions has to run before
 * FillIntegratedModelCode so that every row has the same number of cells and ExpressionHeaders is
 * set. A "sum" rule adds a leading row holding Symbol and an assignment of 0 to Symbol before the
 * column code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using SumoModelTranslator20.Interfaces;
using static SumoModelTranslator20.Common;

namespace SumoModelTranslator20 {
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CodeArrayTable : ITypeInfoProvider, INamespaceProvider, IModelCodeProvider, ICodeNestingId, IGroupInfoProvider {
        #region Members

        private DataType _dataType;

        private bool _checkedSum;

        public string Symbol
        {
            get { return _symbol; }
            set
            {
                // IsArray changes only when the symbol changes: a symbol such as "x[]" marks the
                // table as an array, and "x" does not.
                if (_symbol.Equals(value) == false)
                {
                    _symbol = value;
                    if (_symbol.Contains("[]"))
                    {
                        IsArray = true;
                    }
                    else
                    {
                        IsArray = false;
                    }
                }
            }
        }

        public IList<string> Rules
        {
            get { return _rules; }
            set
            {
                _rules = value;
                // Dimension names and the data type are recomputed only here, so Rules must be
                // assigned as a whole list. Adding to the returned list in place updates neither.
                _arrayDimensionVariables = GetArrayRules(Rules);
                SetTypeInfo();
            }
        }

        private bool IsArray { get; set; }

        public CodeLocation CodeLocation { get; set; }

        public IList<LoopExpression> ExpressionHeaders { get; set; }

        public List<CodeArrayRow> CodeArrayRows { get; set; }

        #endregion Members

        private void SetTypeInfo()
        {
            // Checks run in priority order: Integer or Dimension give INT even if Boolean or
            // String are also present. With none of these rules, the type stays REAL.
            _dataType = DataType.REAL;
            if (Rules.Contains("Integer") || Rules.Contains("Dimension"))
            {
                _dataType = DataType.INT;
            }
            else if (Rules.Contains("Boolean"))
            {
                _dataType = DataType.BOOL;
            }
            else if (Rules.Contains("String"))
            {
                _dataType = DataType.STRING;
            }
        }

        #region ITypeInfoProvider

        public DataType DataType { get { return _dataType; } }

        public SumoModelTranslator20.ValueType ValueType
        {
            get
            {
                if (IsArray)
                {
                    return SumoModelTranslator20.ValueType.ARRAY;
                }
                return SumoModelTranslator20.ValueType.SCALAR;
            }
        }

        private IList<string> _arrayDimensionVariables = new List<string>();

        public IList<string> ArrayDimensionVariables
        {
            get
            {
                // Only the first dimension is tested for the prefix, so either all names get it or
                // none do. Each read returns a new list.
                IList<string> arrayDims = new List<string>();
                // Dimensions already holding the C++ namespace prefix are returned as they are, so
                // the prefix is never added twice.
                if (_arrayDimensionVariables.Count > 0 && _arrayDimensionVariables[0].Contains(StringToCPP(GetNamespace())) == false)
                {
                    for (int i = 0; i < _arrayDimensionVariables.Count; i++)
                    {
                        arrayDims.Add(StringToCPP(GetNamespace()) + _arrayDimensionVariables[i]);
                    }
                }
                else
                {
                    arrayDims = new List<string>(_arrayDimensionVariables);
                }
                return arrayDims;
            }
        }

        public IList<string> InitialDimensions
        {
            get
            {
                // For each dimension name, every parameter list of the grandparent ProcessUnit is
                // searched, and the first matching parameter in each list adds its Value. If there
                // is no ProcessUnit grandparent, the result is empty. A name found in several
                // lists adds several values.
                IList<string> result = new List<string>();
                foreach (var item in _arrayDimensionVariables)
                {
                    var pu = Parent.Parent as ProcessUnit;
                    if (pu != null)
                    {
                        foreach (var pList in pu.Parameters.ParameterEntries)
                        {
                            var p = pList.FirstOrDefault(param => param.Symbol.Equals(item));
                            if (p != null)
                            {
                                result.Add(p.Value);
                            }
                        }
                    }
                }

                return result;
            }
        }

        #endregion ITypeInfoProvider

        #region INamespaceProvider

        public INamespaceProvider Parent { get; set; }

        public string GetNamespace() {
            return this.Parent.GetNamespace();
        }

        public IntegratedModel GetContainerIntegratedModel() {
            return this.Parent.GetContainerIntegratedModel();
        }

        public ProcessUnit GetContainerProcessUnit() {
            return this.Parent.GetContainerProcessUnit();
        }

        #endregion INamespaceProvider

        #region IModelCodeProvider

        public void FillIntegratedModelCode(ref ModelCodeContainer codeContainer)
        {
            // Code is emitted only while the loop is at an entry of StringConstants.CodeLocations
            // equal to CodeLocation.Block, once for each such entry.
            foreach (string block in StringConstants.CodeLocations)
            {

                // _checkedSum makes sure the row holding Symbol is inserted at most once, even if
                // this method runs again.
                if (Rules.Contains("sum") && _checkedSum == false)
                {
                    CodeArrayRow sumVariable = new CodeArrayRow();
                    sumVariable.Expressions.Insert(0, Symbol);

                    CodeArrayRows.Insert(0, sumVariable);
                    _checkedSum = true;
                }
                if (CodeLocation.Block.Equals(block))
                {
                    IList<ISortableModelCode> sortableModelCodes = new List<ISortableModelCode>();
                    // The first row sets the column count, which is why DetermineRowExpressions
                    // pads all rows first. A table with no rows makes this indexing throw.
                    for (int columnIndex = 0; columnIndex < CodeArrayRows[0].Expressions.Count(); columnIndex++)
                    {
                        //Add Left Hand Side (symbol[i][j]) = ...
                        StringBuilder rightHandSide = new StringBuilder();

                        for (int i = 0; i < CodeArrayRows.Count(); i++)
                        {
                            // Cells "a", "" and "b*2" in one column give " + (a) + (b*2)", keeping
                            // the leading " + ". A column whose cells are all empty gives an empty
                            // right-hand side.
                            if (!CodeArrayRows[i].Expressions.ElementAt(columnIndex).Equals(string.Empty))
                            {

                                rightHandSide.Append(" + ");

                                rightHandSide.Append("(");
                                rightHandSide.Append(CodeArrayRows[i].Expressions.ElementAt(columnIndex));
                                rightHandSide.Append(")");

                                if (rightHandSide.ToString() == "")
                                {
                                    rightHandSide.Append("0.0");
                                }
                            }
                        }

                        // The indexed view supplies the column's indexer, rules and loop header.
                        // For example, Symbol "x[]" with indexer "i" gives lhs "x[i]".
                        CodeArrayTableIndexed indexedTable = new CodeArrayTableIndexed(this, columnIndex);
                        string lhs = Symbol;
                        if (IsArray)
                        {
                            lhs = lhs.Insert(Symbol.IndexOf('[') + 1, indexedTable.GetIndexer());
                        }


                        //Create modelcode
                        sortableModelCodes.Add(new ModelCode(new LeftHandSide(lhs, indexedTable, indexedTable.Rules, this, VariableRole.SystemState),
                                                              indexedTable.Reindex(rightHandSide.ToString()), this.CodeLocation, this)
                        );
                    }
                    //Add sum block

                    if (Rules.Contains("sum"))
                    {
                        // With a "sum" rule, the column codes go into an inner block placed after
                        // an assignment of "0" to Symbol, and the outer block has no surrounder.
                        ModelCodeBlock mcb = new ModelCodeBlock(sortableModelCodes, new ArrayCodeSurrounder(), this) { CodeLocation = this.CodeLocation };
                        string lhs = Symbol;
                        IList<ISortableModelCode> slist = new List<ISortableModelCode>();
                        slist.Add(new ModelCode(new LeftHandSide(lhs, null, Rules, this, VariableRole.SystemState), "0", this.CodeLocation, this));
                        slist.Add(mcb);
                        codeContainer.Add(this.CodeLocation.Block, this.CodeLocation.Section,
                                          new ModelCodeBlock(slist, null, this) { CodeLocation = this.CodeLocation });
                    }
                    else
                    {
                        ModelCodeBlock mcb = new ModelCodeBlock(sortableModelCodes, new ArrayCodeSurrounder(), this) { CodeLocation = this.CodeLocation };
                        codeContainer.Add(this.CodeLocation.Block, this.CodeLocation.Section, mcb);
                    }
                }
            }
        }

        #endregion IModelCodeProvider

        #region IGroupInfoProvider

        private string _groupInfo = string.Empty;

        public string GroupInfo
        {
            get { return _groupInfo; }
            set { _groupInfo = value; }
        }

        #endregion IGroupInfoProvider

        #region ICodeNestingId

        private string _nestingId = string.Empty;
        private string _symbol = string.Empty;
        private IList<string> _rules = new List<string>();

        public string NestingId
        {
            get { return _nestingId; }
            set { _nestingId = value; }
        }

        #endregion ICodeNestingId

        public CodeArrayTable()
        {
            ExpressionHeaders = new List<LoopExpression>();
            CodeArrayRows = new List<CodeArrayRow>();
        }

        internal bool ContainsIndexer(string indexerExpression)
        {
            // Compares only the part of each header indexer before the first + or -, so a header
            // "i+1" matches "i". An indexer that is empty or made only of signs makes element 0
            // throw.
            List<string> indexerExpressions = ExpressionHeaders.Select(e => e.Indexer.Split(new char[] { '+', '-' },
                                            StringSplitOptions.RemoveEmptyEntries)[0]).ToList();

            return indexerExpressions.Any(ehId => ehId == indexerExpression);
        }

        /// <summary>
        /// Update all the cellrows to contain the same amount of cells
        /// </summary>
        internal void DetermineRowExpressions()
        {
            if (!CodeArrayRows.Any())
            {
                return;
            }

            // Header texts of every column used by any row, each taken once.
            string[] allExpressionColumns = CodeArrayRows.SelectMany(row => row.ExpressionsWithColumn,
                                                                (row, ec) => ec.Key).Distinct().ToArray();

            foreach (var crow in CodeArrayRows) {
                crow.ExtendExpressions(allExpressionColumns);
            }

            // Headers come from the first row only, which after padding has every column.
            ExpressionHeaders = CodeArrayRows.First().CreateExpressionHeaders().ToList();
        }
    }
}
