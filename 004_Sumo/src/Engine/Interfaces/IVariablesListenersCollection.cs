/*
 * Listener container that adds listeners by name, removes them by name and clears them, on top of
 * registration.
 */
namespace Sumo.Engine.Interfaces
{
    internal interface IVariablesListenersCollection : IVariablesListenersContainer
    {
        void AddListener(string name, IVariablesListener listener);
        void RemoveListener(string name);
        void Clear();
    }
}
