using Norveren.Event;
using UnityEngine;

namespace Norveren
{
    /// <summary>
    /// A MonoBehaviour with its own event table, so components can listen to each other.
    /// </summary>
    public class NorverenMonoBehaviour : MonoBehaviour, IEventDispatcher
    {
        private readonly EventDispatcher _dispatcher = new EventDispatcher();

        public void AddListener(string type, EventCallback callback)
        {
            _dispatcher.AddListener(type, callback);
        }

        public void RemoveListener(string type, EventCallback callback)
        {
            _dispatcher.RemoveListener(type, callback);
        }

        public void Dispatch(string type, GameEvent evt = null)
        {
            _dispatcher.Dispatch(type, evt);
        }
    }
}
