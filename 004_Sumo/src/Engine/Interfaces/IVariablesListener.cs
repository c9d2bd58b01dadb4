/*
 * Receiver of variable data: system-state values, timed numeric or string values, plus draw, empty
 * and always calls.
 */
namespace Sumo.Engine.Interfaces
{
    internal interface IVariablesListener
    {
        void LoadSystemStateValue(double value);
        void SetVariable(double time, double value);
        void SetVariable(double time, string value);
        void DrawAllowedNow();
        void Empty();
        bool GetAlways();
    }
}
