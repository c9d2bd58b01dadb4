/*
 * A single-method contract that returns a unit string for a Variable.
 */
namespace Sumo.Engine.Interfaces
{
    interface IUnitProvider
    {
        string GetUnit(Variable variable);
    }
}
