using System.Collections.Generic;
using Sumo.Engine.Interfaces;

namespace Sumo.Engine
{
    /// <summary>
    /// A dictionary class for storing variable names and IVariableListeners connected to them.
    /// </summary>
    internal class ListenersPool : IVariablesListenersCollection, IVariablesListenersContainer
    {
        /// <summary>
        /// Key: Variable Name, Value: Listener.
        /// </summary>
        private Dictionary<string, List<IVariablesListener>> listeners = new Dictionary<string, List<IVariablesListener>>();

        /// <summary>
        /// true if it is registered to RunTimeVariablesPool service
        /// </summary>
        public bool IsRegistered { get; private set; }

        /// <summary>
        /// Adds the specified variable name and listener into the collection. 
        /// Multiple listeners can hold the same variable name.
        /// </summary>
        /// <param name="name">Variable Name</param>
        /// <param name="listener">Listener</param>
        public void AddListener(string name, IVariablesListener listener)
        {
            if (!listeners.ContainsKey(name))
            {
                listeners[name] = new List<IVariablesListener>();
            }
            // Adding the same listener twice under one name stores it twice, so it is also
            // registered twice.
            listeners[name].Add(listener);
        }

        /// <summary>
        /// Removes all the listeners of the specified variable name.
        /// </summary>
        /// <param name="name">Variable Name</param>
        public void RemoveListener(string name)
        {
            // An unknown name is ignored. Listeners already registered with RunTimeVariablesPool
            // are disconnected before they leave the collection.
            if (listeners.ContainsKey(name))
            {
                if (IsRegistered)
                {
                    foreach (var p in listeners[name])
                    {
                        RunTimeVariablesPool.Instance.UnlistenToVariable(name, p);
                    }
                }
                listeners.Remove(name);
            }
        }

        /// <summary>
        /// Removes all variable names and their listeners in the collection.
        /// </summary>
        public void Clear()
        {
            // Unregistering walks the dictionary, so it has to run before the entries are cleared.
            UnregisterListeners();
            listeners.Clear();
        }

        /// <summary>
        /// Registers (connects) all the listeners to the RunTimeVariablesPool service.
        /// </summary>
        public void RegisterListeners()
        {
            // Each call registers every name and listener pair again, whatever IsRegistered says.
            foreach (var kvp in listeners)
            {
                foreach (var p in kvp.Value)
                {
                    RunTimeVariablesPool.Instance.ListenToVariable(kvp.Key, p);
                }
            }
            IsRegistered = true;
        }

        /// <summary>
        /// Unregisters (disconnects) all the listeners, so the listeners will not listen any variables.
        /// </summary>
        public void UnregisterListeners()
        {
            IsRegistered = false;
            foreach (var kvp in listeners)
            {
                foreach (var p in kvp.Value)
                {
                    RunTimeVariablesPool.Instance.UnlistenToVariable(kvp.Key, p);
                }
            }
        }
    }
}
