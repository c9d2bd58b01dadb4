using SumoModelTranslator20.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Utl;

namespace SumoModelTranslator20
{
    /// <summary>Wrapper used to export equMat</summary>
    [ComVisible(false)]
    public class EquilibriumMatrix : IModelCodeProvider, INamespaceProvider, ITypeInfoProvider, ICloneable
    {

        private string _NamespaceInsertionString = string.Empty;
        /// <summary>
        /// Constructor.
        /// </summary>
        public EquilibriumMatrix()
        {
            Rows = new List<EMRow>();
        }

        /// <summary>Gets or sets the equilibrium calculation type.</summary>
        /// <value>Type of the equilibrium calculation.</value>
        public string MatrixType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>
        /// The model.
        /// </value>
        public INamespaceProvider Model { get; set; }

        /// <summary>
        /// Gets or sets the rows.
        /// </summary>
        /// <value>
        /// The rows.
        /// </value>
        public IList<EMRow> Rows { get; set; }

        /// <summary>
        /// Fills the integrated model.
        /// </summary>
        /// <param name="codeContainer">The code container.</param>
        public void FillIntegratedModelCode(ref ModelCodeContainer codeContainer)
        {
            // Every equation of this matrix goes into one equilibrium section, named from the
            // namespace and the containing unit's C++ name.
            string eqnName = Common.GetEquilibriumSection(GetNamespace(), GetContainerProcessUnit().CPPName);
            bool alkalinityErrorAdded = false;

            foreach (EMRow row in Rows)
            {
                // Rows without elements add no code.
                if (row.RowElements.Count <= 0)
                {
                    continue;
                }

                // Ordinary rows add one assignment per element, setting the element's state
                // variable to its expression. Elements with an empty expression are skipped.
                if (!row.Symbol.Equals("chargebalance") && !row.Symbol.Equals("IScalc"))
                {
                    foreach (EMRowElement element in row.RowElements)
                    {
                        if (!element.Expression.Equals(string.Empty))
                        {
                            codeContainer.Add("Equilibrium", eqnName, new ModelCode(new LeftHandSide(element.StateVariable, null, null, this, VariableRole.SystemState, string.Empty), element.Expression, new CodeLocation("Equilibrium", eqnName), this));
                        }
                    }
                }
                else
                {
                    if (row.Symbol.Equals("chargebalance") || row.Symbol.Equals("IScalc"))
                    {
                        // The charge balance and ionic strength rows become one sum of expression
                        // times state variable. For example, elements (1, SNH4) and (-1, SNO3)
                        // give " + (1 * SNH4) + (-1 * SNO3)". The leading " + " is kept.
                        StringBuilder strBld = new StringBuilder();
                        foreach (EMRowElement emrow in row.RowElements)
                        {
                            strBld.Append(" + ");
                            strBld.Append("(");
                            strBld.Append(emrow.Expression);
                            strBld.Append(" * ");
                            strBld.Append(emrow.StateVariable);
                            strBld.Append(")");
                        }
                        codeContainer.Add("Equilibrium", eqnName, new ModelCode(new LeftHandSide(row.Symbol, null, null, this, VariableRole.SystemState, string.Empty), strBld.ToString(), new CodeLocation("Equilibrium", eqnName), this));
                    }

                    // a special case where error must be adjusted in SALK for fitting other pH model
                    // rectify that SALK is not directly adjusted in equilibrium but SALK_calc is
                    // define SALK error to be adjusted by slack
                    if (GetContainerProcessUnit().Parameters.ContainsParameter("SALK") &&
                        GetContainerProcessUnit().Parameters.ContainsParameter("pH") &&
                        NamespaceInsertionString.Equals(string.Empty) &&
                        !alkalinityErrorAdded)
                    {                        
                        // The SALK assignment is renamed to SALK_calc, and alkalinityerror then
                        // holds the difference from the SALK value.
                        codeContainer.ChangeLHSSymbol("Equilibrium", eqnName, "SALK", "SALK_calc");
                        codeContainer.Add("Equilibrium", eqnName, new ModelCode(new LeftHandSide("alkalinityerror", null, null, this, VariableRole.SystemState, string.Empty), "SALK - SALK_calc", new CodeLocation("Equilibrium", eqnName), this));
                        alkalinityErrorAdded = true;
                    }
                }
            }
        }

        /// <summary>Sets parent. (extended by shortcut)</summary>
        /// <value>The parent.</value>
        public INamespaceProvider Parent
        {
            get
            {
                return Model;
            }
            set
            {
                Model = value;
            }
        }

        /// <summary>Gets namespace. (extends shortcut)</summary>
        /// <returns>The namespace. (extends shortcut)</returns>
        public string GetNamespace()
        {
            // A clone with an insertion string uses that string as its namespace. Otherwise the
            // parent's namespace is used.
            if (NamespaceInsertionString.Equals(string.Empty))
            {
                return Parent.GetNamespace();
            }
            return NamespaceInsertionString;
        }

        /// <summary>Gets container integrated model. (extends shortcut)</summary>
        /// <returns>The container integrated model. (extends shortcut)</returns>
        public IntegratedModel GetContainerIntegratedModel()
        {
            return Parent.GetContainerIntegratedModel();
        }

        /// <summary>Gets container process unit. (extends shortcut)</summary>
        /// <returns>The container process unit. (extends shortcut)</returns>
        public ProcessUnit GetContainerProcessUnit()
        {
            return Parent.GetContainerProcessUnit();
        }

        /// <summary>
        /// Gets the data type.
        /// </summary>
        /// <value>
        /// The data type.
        /// </value>
        public DataType DataType
        {
            get
            {
                return DataType.REAL;
            }
        }

        /// <summary>
        /// Gets the type of the value.
        /// </summary>
        /// <value>
        /// The type of the value.
        /// </value>
        public ValueType ValueType
        {
            get
            {
                return ValueType.SCALAR;
            }
        }

        /// <summary>
        /// Gets the dimensions.
        /// </summary>
        /// <value>
        /// The dimensions.
        /// </value>
        public IList<string> ArrayDimensionVariables
        {
            get
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Gets the dimensions.
        /// </summary>
        /// <value>
        /// The dimensions.
        /// </value>
        public IList<string> InitialDimensions
        {
            get
            {
                return new List<string>();
            }
        }

        /// <summary>Gets or sets the namespace insertion string.</summary>
        /// <value>The name of the namespace insertion string. If object is cloned, final namespace of clone is set without dots</value>
        public string NamespaceInsertionString
        {
            get
            {
                return _NamespaceInsertionString;
            }
            set
            {
                _NamespaceInsertionString = value;
                // A trailing "equPAR" is removed. For example, "R1.equPAR" is stored as "R1.".
                if (!_NamespaceInsertionString.Equals(string.Empty) && _NamespaceInsertionString.EndsWith("equPAR"))
                {
                    _NamespaceInsertionString = _NamespaceInsertionString.Substring(0, _NamespaceInsertionString.Length - "equPAR".Length);
                }
            }
        }

        /// <summary>
        /// Creates a clone
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // The clone shares the parent reference but gets deep copies of its rows. MatrixType
            // is not copied.
            EquilibriumMatrix clone = new EquilibriumMatrix
            {
                Parent = Parent,
                NamespaceInsertionString = NamespaceInsertionString
            };

            foreach (EMRow emrow in Rows)
            {
                clone.Rows.Add((EMRow)emrow.Clone());
            }

            return clone;
        }
    }
}
