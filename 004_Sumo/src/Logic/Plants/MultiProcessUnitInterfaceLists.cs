using System;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.DataManipulation.BinaryLogic;
using Sumo.Support.Initialization;
using Sumo.Support.Logging;

namespace Sumo.Logic.Plants
{
    /// <summary>
    /// Cannot be private since used by ModelBasedProcUnit
    /// </summary>
    internal class PUImageEntry
    {
        public string Symbol { get; set; }
        public string Name { get; set; }
        public System.Drawing.Image Image { get; set; }
        public string ImageFile { get; set; }
        public ILogicMethod Condition { get; set; }


        /// <summary>
        /// A missing or unreadable image file leaves Image null while still keeping the path in
        /// ImageFile. Load failures are logged, not thrown.
        /// </summary>
        public PUImageEntry(string symbol, string name, string image, ILogicMethod condition)
        {
            Symbol = symbol;
            ImageFile = image;
            if (string.IsNullOrEmpty(image) || !SumoFileHandler.Exists(image))
            {
                Image = null;
            }
            else
            {
                try
                {
                    Image = SumoFileHandler.ImageFromFile(image);
                }
                catch (Exception ex)
                {
                    SumoLogger.LogException(ex);
                    Image = null;
                }
            }
            Name = name;
            Condition = condition;
        }
    }


    /// <summary>
    /// Condition for PU Image expression with symbol
    /// </summary>
    internal class PUImageEntryCondition : ILogicMethod
    {
        private string _a;
        private string _b;
        private Projects.BasicEnvironment _env;
        private BinaryOperator _op;

        /// <summary>
        /// Initialises the members with the parameters
        /// </summary>
        /// <param name="env">Environment of the unit</param>
        /// <param name="a">Left hand side</param>
        /// <param name="op">Comparision operator</param>
        /// <param name="b">Right hand side</param>
        public PUImageEntryCondition(Projects.BasicEnvironment env, string a, BinaryOperator op, string b)
        {
            _env = env;
            _a = a;
            _b = b;
            _op = op;
        }


        /// <summary>
        /// Looks the symbol up as an engine variable first, then as a unit attribute (true gives 1,
        /// false gives 0). Failing both, the symbol text itself is parsed as a number, so literals
        /// such as "2.5" work on either side of a comparison.
        /// </summary>
        private double GetValueFromEngine(ProcUnit pu, string sumosymbol)
        {
            string key = HumanToAsciiConversion.SumoName(pu, sumosymbol, false);
            if (_env.Engine.Core.Variables.ContainsKey(key))
                return _env.Engine.GetCurrentValue(_env.Engine.Core.Variables[key].FullName);
            //read from unit
            switch (pu.Attributes.GetAttributeValue(sumosymbol))//keeping this case separated so that it can be part of the GUI later
            {
                case AttributePresent.True:
                    return 1;
                case AttributePresent.False:
                    return 0;
                default:
                    return SumoConverter.ToDouble(sumosymbol, 0);
            }
        }


        /// <summary>
        /// Same fallback chain as GetValueFromEngine, but the unit's parameter values are used
        /// while no model is loaded. A value that does not parse becomes 0.
        /// </summary>
        private double GetValueFromParameters(ProcUnit pu, string symbol)
        {
            if (pu.Parameters.ParameterBySymbol.ContainsKey(symbol))
                return SumoConverter.ToDouble(pu.Parameters.ParameterBySymbol[symbol].Value, 0);
            //read from unit
            switch (pu.Attributes.GetAttributeValue(symbol))//keeping this case separated so that it can be part of the GUI later
            {
                case AttributePresent.True:
                    return 1;
                case AttributePresent.False:
                    return 0;
                default:
                    return SumoConverter.ToDouble(symbol, 0);
            }
        }


        /// <summary>
        /// Returns wether the condition is fullfilled or not
        /// </summary>
        /// <returns>True if condition is fullfilled</returns>
        public bool GetValue(object parameter)
        {
            ProcUnit pu = (ProcUnit)parameter;
            double aval;
            if (_env.Engine.IsModelLoaded)
                aval = GetValueFromEngine(pu, _a);
            else
                aval = GetValueFromParameters(pu, _a);
            double bval;
            if (_env.Engine.IsModelLoaded)
                bval = GetValueFromEngine(pu, _b);
            else
                bval = GetValueFromParameters(pu, _b);
            switch (_op)
            {
                case BinaryOperator.Less:
                    return aval < bval;
                case BinaryOperator.LessOrEqual:
                    return aval <= bval;
                case BinaryOperator.Equal:
                    // Exact floating-point equality: values that differ only by rounding compare
                    // as not equal.
                    return aval == bval;
                case BinaryOperator.Greater:
                    return aval > bval;
                case BinaryOperator.GreaterOrEqual:
                    return aval >= bval;
                case BinaryOperator.NotEqual:
                    return aval != bval;
            }
            // Reached only for an operator value that is not handled above.
            throw new Exception("PUImageEntryCondition misses an operator:" + _op);
        }
    }//PUImageEntryCondition

    /// <summary>
    /// Condition for PU Image expression for model loaded state
    /// </summary>
    internal class PUImageEntryConditionLoadedState : ILogicMethod
    {
        private Projects.BasicEnvironment _env;
        private bool _loaded;

        /// <summary>
        /// Initialises the member with the parameters
        /// </summary>
        /// <param name="env">Environment of the unit</param>
        /// <param name="loaded">State to test for</param>
        public PUImageEntryConditionLoadedState(Projects.BasicEnvironment env, bool loaded)
        {
            _env = env;
            _loaded = loaded;
        }


        /// <summary>
        /// Returns wether the condition is fullfilled or not
        /// </summary>
        /// <returns>True if condition is fullfilled</returns>
        public bool GetValue(object parameter = null)
        {
            return _env.Engine.IsModelLoaded == _loaded;
        }
    }//PUImageEntryConditionLoadedState

    /// <summary>
    /// Condition for PU Image expression for running mode
    /// </summary>
    internal class PUImageEntryConditionRunningMode : ILogicMethod
    {
        private Projects.BasicEnvironment _env;
        private string _mode;

        /// <summary>
        /// Initialises the member with the parameters
        /// </summary>
        /// <param name="env">Environment of the unit</param>
        /// <param name="mode">Mode to test for</param>
        public PUImageEntryConditionRunningMode(Projects.BasicEnvironment env, string mode)
        {
            _mode = mode;
            _env = env;
        }


        /// <summary>
        /// Returns wether the condition is fullfilled or not
        /// </summary>
        /// <returns>True if condition is fullfilled</returns>
        public bool GetValue(object parameter = null)
        {
            // Never true while the engine is stopped, whatever mode was last set.
            return _env.Engine.IsRunning && _env.Engine.RunningMode == _mode;
        }
    }//PUImageEntryConditionRunningMode

    /// <summary>
    /// Condition for PU Image expression to check if a parameter is available
    /// </summary>
    internal class PUImageEntryConditionParameterCheck : ILogicMethod
    {
        private Projects.BasicEnvironment _env;
        private string _symbol;

        /// <summary>
        /// Initialises the member with the parameters
        /// </summary>
        /// <param name="env">Environment of the unit</param>
        /// <param name="symbol">Parameter to test for</param>
        public PUImageEntryConditionParameterCheck(Projects.BasicEnvironment env, string symbol)
        {
            _symbol = symbol;
            _env = env;
        }


        /// <summary>
        /// Returns wether the condition is fullfilled or not
        /// </summary>
        /// <returns>True if condition is fullfilled</returns>
        public bool GetValue(object parameter)
        {
            ProcUnit pu = (ProcUnit)parameter;
            return pu.Parameters.ParameterBySymbol.ContainsKey(_symbol);
        }
    }//PUImageEntryConditionParameterCheck

    /// <summary>
    /// Condition for PU Image expression to check if a parameter or variable is available
    /// </summary>
    internal class PUImageEntryConditionVariableCheck : ILogicMethod
    {
        private Projects.BasicEnvironment _env;
        private string _symbol;

        /// <summary>
        /// Initialises the member with the parameters
        /// </summary>
        /// <param name="env">Environment of the unit</param>
        /// <param name="symbol">Parameter/variable to test for</param>
        public PUImageEntryConditionVariableCheck(Projects.BasicEnvironment env, string symbol)
        {
            _symbol = symbol;
            _env = env;
        }

        /// <summary>
        /// Returns wether the condition is fulfilled or not
        /// </summary>
        /// <returns>True if condition is fullfilled</returns>
        public bool GetValue(object parameter)
        {
            ProcUnit pu = (ProcUnit)parameter;
            if (pu.Parameters.ParameterBySymbol.ContainsKey(_symbol))
                return true;
            if (_env.Engine.IsModelLoaded)
            {
                string key = HumanToAsciiConversion.SumoName(pu, _symbol, false);
                return (_env.Engine.Core.Variables.ContainsKey(key));
            }
            return false;
        }
    }//PUImageEntryConditionVariableCheck

    internal static class BinaryOperatorExpander
    {
        /// <summary>
        /// Accepts several spellings for the same operator ("=" and "==" both mean equal; "!=",
        /// "&lt;&gt;" and "/=" all mean not equal). Null or unknown text throws ArgumentException.
        /// </summary>
        public static BinaryOperator FromString(string str)
        {
            if (str != null)
            {
                switch (str)
                {
                    case "<":
                        return BinaryOperator.Less;
                    case "<=":
                        return BinaryOperator.LessOrEqual;
                    case "=":
                    case "==":
                        return BinaryOperator.Equal;
                    case ">":
                        return BinaryOperator.Greater;
                    case ">=":
                        return BinaryOperator.GreaterOrEqual;
                    case "!=":
                    case "<>":
                    case "/=":
                        return BinaryOperator.NotEqual;
                }
            }
            throw new ArgumentException("'" + str + "' is not a valid binary operator");
        }
    }
}
