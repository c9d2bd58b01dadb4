/*
 * In-process publish/subscribe hub keyed by exact event type. Subscribe and Unsubscribe lock the
 * handler list for that type, and Publish invokes only the handlers registered for exactly T.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;


namespace ProcessCodeTranslator
{
    public abstract class SumoEvent
    {
    }

    public class EventAggregator : IAggregateEvents
    {
        private readonly ConcurrentDictionary<Type, List<object>> subscriptions = new ConcurrentDictionary<Type, List<object>>();

        public static IAggregateEvents Instance { get; } = new EventAggregator();

        public void Publish<T>(T message) where T : SumoEvent
        {
            if (subscriptions.TryGetValue(typeof(T), out var receivers))
            {
                // Loops over a copy, so a handler that subscribes or unsubscribes while it runs
                // does not change this loop.
                foreach (var receiver in receivers.ToArray())
                {
                    ((Action<T>)receiver).Invoke(message);
                }
            }
        }

        public void Subscribe<T>(Action<T> action) where T : SumoEvent
        {
            // Creates the list for this event type on first use.
            var receivers = subscriptions.GetOrAdd(typeof(T), t => new List<object>());
            lock (receivers)
            {
                receivers.Add(action);
            }
        }

        public void Unsubscribe<T>(Action<T> action) where T : SumoEvent
        {
            if (subscriptions.TryGetValue(typeof(T), out var receivers))
            {
                lock (receivers)
                {
                    receivers.Remove(action);
                }
            }
        }
    }
}
