using System.Collections.Generic;

namespace Sumo.Support.DataManipulation.BinaryLogic
{
    /// <summary>
    /// True when every argument is true (so also when there are none).
    /// </summary>
    internal class LogicAnd : ILogicMethod
    {
        public List<ILogicMethod> Arguments { get; } = new List<ILogicMethod>();

        public bool GetValue(object parameter = null)
        {
            foreach (ILogicMethod argument in Arguments)
            {
                if (!argument.GetValue(parameter)) return false;
            }
            return true;
        }
    }
}
