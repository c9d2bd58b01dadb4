/*
 * Parameter with a symbol, string arguments by integer id, an owning ProcUnit, a count and
 * cloning.
 */
using Sumo.Logic.Plants;

namespace Sumo.Support.DataManipulation
{
    interface IParameter
    {
        string Symbol { get; set; }

        void SetArg(int id, string value);
        string GetArg(int id);

        ProcUnit Owner { get; set; }
        IParameter Clone();
        int Count();
    }
}
