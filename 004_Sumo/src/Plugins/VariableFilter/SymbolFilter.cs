/*
 * Defines the Symbol filter target. SymbolFilterType lists four operator prototypes, and
 * CreateFilter turns the one the user picked, plus a text value, into a SymbolFilter. Each
 * prototype's Create returns a new operator of the same kind holding that value, so the prototypes
 * stay without a value and only supply their names to the form. A SymbolFilter runs its operator's
 * Check against each variable's full name and keeps or drops the variable according to its include
 * flag.
 */
using Sumo.Engine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sumo.Plugins.VariableFilter
{
    class SymbolFilterType : FilterType
    {
        public SymbolFilterType()
        {
            Target = "Symbol";
            Operators.Add(new SymbolContainsOperator());
            Operators.Add(new SymbolStartsOperator());
            Operators.Add(new SymbolEndsOperator());
            Operators.Add(new SymbolIsOperator());
        }

        public override IFilter CreateFilter(OperatorType type, string value, bool include)
        {
            // The operator must be a SymbolOperator; any other OperatorType makes the as cast
            // yield null, and the Create call then throws.
            return new SymbolFilter((type as SymbolOperator).Create(value), include);
        }
    }

    abstract class SymbolOperator : OperatorType
    {
        public abstract SymbolOperator Create(string param);
        public abstract bool Check(string symbol);

        /// <summary>
        /// Set only through the object initializers in each Create override; the prototypes held by
        /// SymbolFilterType keep the default.
        /// </summary>
        protected string _param = "";
    }

    class SymbolFilter : IFilter
    {
        public SymbolFilter(SymbolOperator op, bool include)
        {
            _op = op;
            _include = include;
        }

        /// <summary>
        /// Builds a new dictionary and leaves the input unchanged; an empty input gives an empty
        /// result.
        /// </summary>
        public Dictionary<string, Variable> Execute(Dictionary<string, Variable> variables)
        {
            Dictionary<string, Variable> tmp = new Dictionary<string, Variable>();
            foreach (KeyValuePair<string, Variable> v in variables)
            {
                // Keeps a variable when the match result equals the include flag. With include
                // true and Contains 'Motor', FullName 'Plant.Motor1' gives Check true, !true is
                // false, and false ^ true is true, so the variable is kept. With include false,
                // the same variable is dropped.
                if (!_op.Check(v.Value.FullName) ^ _include)
                {
                    tmp.Add(v.Key, v.Value);
                }
            }
            return tmp;
        }

        public override string ToString()
        {
            return (_include ? "Require that" : "Remove where") + " Symbol " + _op.ToString();
        }

        private SymbolOperator _op;
        private bool _include;
    }

    class SymbolContainsOperator : SymbolOperator
    {
        public SymbolContainsOperator()
        {
            OperatorName = "Contains";
        }

        public override SymbolOperator Create(string param)
        {
            return new SymbolContainsOperator() { _param = param };
        }

        public override bool Check(string symbol)
        {
            return symbol.Contains(_param);
        }

        public override string ToString()
        {
            return "contains '" + _param + "'";
        }
    }

    class SymbolEndsOperator : SymbolOperator
    {
        public SymbolEndsOperator()
        {
            OperatorName = "Ends with";
        }

        public override SymbolOperator Create(string param)
        {
            return new SymbolEndsOperator() { _param = param };
        }

        public override bool Check(string symbol)
        {
            return symbol.EndsWith(_param);
        }

        public override string ToString()
        {
            return "ends with '" + _param + "'";
        }

    }

    class SymbolStartsOperator : SymbolOperator
    {
        public SymbolStartsOperator()
        {
            OperatorName = "Starts with";
        }

        public override SymbolOperator Create(string param)
        {
            return new SymbolStartsOperator() { _param = param };
        }

        public override bool Check(string symbol)
        {
            return symbol.StartsWith(_param); 
        }

        public override string ToString()
        {
            return "starts with '" + _param + "'";
        }

    }

    class SymbolIsOperator : SymbolOperator
    {
        public SymbolIsOperator()
        {
            OperatorName = "Is";
        }

        public override SymbolOperator Create(string param)
        {
            return new SymbolIsOperator() { _param = param };
        }

        public override bool Check(string symbol)
        {
            return symbol == _param;
        }

        public override string ToString()
        {
            return "is with '" + _param + "'";
        }
    }
}
