/*
 * Contract for an owner of equation marks: blame name, active flag, uniqueness, and the
 * manipulated ProcUnit and symbol.
 */
using Sumo.Logic.Plants;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    interface IEqMarkOwner
    {
        string GetBlameName();
        bool GetActive();
        void SetActive(bool active);
        bool IsUnique();

        ProcUnit GetManipulatedUnit();
        string GetManipulatedSymbol();
    }
}
