using System.Collections.Generic;

namespace Sumo.Support.DataManipulation.BinaryLogic
{
    /// <summary>
    /// True when any argument is true (so false when there are none).
    /// </summary>
    internal class LogicOr : ILogicMethod
    {
        public List<ILogicMethod> Arguments { get; } = new List<ILogicMethod>();

        public bool GetValue(object parameter = null)
        {
            foreach (ILogicMethod argument in Arguments)
            {
                if (argument.GetValue(parameter)) return true;
            }
            return false;
        }
    }
}
