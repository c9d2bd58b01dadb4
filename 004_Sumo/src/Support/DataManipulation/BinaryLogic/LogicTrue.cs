/*
 * Classifier that returns true for any parameter, including null.
 */
namespace Sumo.Support.DataManipulation.BinaryLogic
{
    internal class LogicTrue : ILogicMethod
    {
        public bool GetValue(object parameter)
        {
            return true;
        }
    }
}
