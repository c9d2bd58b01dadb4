/*
 * Contract for registering and unregistering listeners and reporting IsRegistered.
 */
namespace Sumo.Engine.Interfaces
{
    internal interface IVariablesListenersContainer
    {
        bool IsRegistered { get; }
        void RegisterListeners();
        void UnregisterListeners();
    }
}
