using System.Collections.Generic;
using UnityEngine;

namespace Norveren.Event
{
    /// <summary>
    /// A table from event type to its listeners. A listener may add or remove listeners while an
    /// event is dispatched: the dispatch runs over the list as it was when it began. A callback already
    /// added for a type is not added again; removing one that is not there does nothing.
    /// </summary>
    public class EventDispatcher : IEventDispatcher
    {
        private readonly Dictionary<string, List<EventCallback>> _listeners = new Dictionary<string, List<EventCallback>>();

        public void AddListener(string type, EventCallback callback)
        {
            List<EventCallback> callbacks;
            if (!_listeners.TryGetValue(type, out callbacks))
            {
                callbacks = new List<EventCallback>();
                _listeners[type] = callbacks;
            }
            if (!callbacks.Contains(callback))
            {
                callbacks.Add(callback);
            }
        }

        public void RemoveListener(string type, EventCallback callback)
        {
            List<EventCallback> callbacks;
            if (_listeners.TryGetValue(type, out callbacks))
            {
                callbacks.Remove(callback);
            }
        }

        public void Dispatch(string type, GameEvent evt = null)
        {
            List<EventCallback> callbacks;
            if (!_listeners.TryGetValue(type, out callbacks) || callbacks.Count == 0)
            {
                return;
            }
            if (evt == null)
            {
                evt = new GameEvent();
            }
            foreach (EventCallback callback in callbacks.ToArray())
            {
                callback(evt);
            }
        }

        protected static Object Instantiate(Object original)
        {
            return Object.Instantiate(original);
        }

        protected static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Object.Instantiate(original, position, rotation);
        }
    }
}
