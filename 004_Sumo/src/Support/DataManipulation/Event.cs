using System;
using System.Collections.Generic;
using Sumo.Support.Logging;

namespace Sumo.Support.DataManipulation
{
    /// <summary>
    /// An event whose handlers are registered either for the whole run (RegisterPermanent) or
    /// for the open project only (RegisterProject); EventHandling.ClearProject drops the latter.
    /// Handlers are called in the order they were registered. With log_errors an exception in a
    /// handler is logged and the remaining handlers still run; without it the exception reaches
    /// the caller of Invoke.
    /// </summary>
    class Event<T> : EventHandling.IProjectScoped
    {
        private readonly bool _logErrors;
        private readonly List<KeyValuePair<EventHandler<T>, bool>> _handlers = new List<KeyValuePair<EventHandler<T>, bool>>();

        public Event(bool log_errors = true)
        {
            _logErrors = log_errors;
            EventHandling.Add(this);
        }

        public void RegisterPermanent(EventHandler<T> handler)
        {
            Register(handler, false);
        }

        public void RegisterProject(EventHandler<T> handler)
        {
            Register(handler, true);
        }

        private void Register(EventHandler<T> handler, bool project)
        {
            if (handler == null) return;
            lock (_handlers)
            {
                _handlers.Add(new KeyValuePair<EventHandler<T>, bool>(handler, project));
            }
        }

        /// <summary>
        /// Removes the last registration of the handler, whether permanent or per project.
        /// </summary>
        public void Unregister(EventHandler<T> handler)
        {
            if (handler == null) return;
            lock (_handlers)
            {
                int index = _handlers.FindLastIndex(kvp => kvp.Key == handler);
                if (index >= 0) _handlers.RemoveAt(index);
            }
        }

        void EventHandling.IProjectScoped.ClearProject()
        {
            lock (_handlers)
            {
                _handlers.RemoveAll(kvp => kvp.Value);
            }
        }

        public void Invoke(object sender, T args)
        {
            // A copy, so a handler may register or unregister while the event runs.
            KeyValuePair<EventHandler<T>, bool>[] handlers;
            lock (_handlers)
            {
                handlers = _handlers.ToArray();
            }
            foreach (var kvp in handlers)
            {
                if (!_logErrors)
                {
                    kvp.Key(sender, args);
                    continue;
                }
                try
                {
                    kvp.Key(sender, args);
                }
                catch (Exception ex)
                {
                    SumoLogger.LogException(ex);
                }
            }
        }
    }

    /// <summary>
    /// An event with plain EventArgs.
    /// </summary>
    class Event : Event<EventArgs>
    {
        public Event(bool log_errors = true) : base(log_errors) { }
    }

    /// <summary>
    /// Keeps track of every event, so the per-project handlers can be dropped when a project is
    /// closed.
    /// </summary>
    static class EventHandling
    {
        internal interface IProjectScoped
        {
            void ClearProject();
        }

        private static readonly List<WeakReference> _events = new List<WeakReference>();

        internal static void Add(IProjectScoped ev)
        {
            lock (_events)
            {
                _events.Add(new WeakReference(ev));
            }
        }

        /// <summary>
        /// Drops the handlers registered with RegisterProject from every event.
        /// </summary>
        public static void ClearProject()
        {
            List<IProjectScoped> alive = new List<IProjectScoped>();
            lock (_events)
            {
                _events.RemoveAll(w => !w.IsAlive);
                foreach (WeakReference w in _events)
                {
                    IProjectScoped ev = w.Target as IProjectScoped;
                    if (ev != null) alive.Add(ev);
                }
            }
            foreach (IProjectScoped ev in alive)
            {
                ev.ClearProject();
            }
        }
    }
}
