/*
 * Four equation states: Working, VariableMissing, VariableArray and NotWorking.
 */
namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    enum EqStatus
    {
        Working,VariableMissing,VariableArray,NotWorking
    }
}
