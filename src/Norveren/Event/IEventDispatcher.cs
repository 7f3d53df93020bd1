/*
 * Callbacks are registered per string event type, and Dispatch hands them an event that defaults
 * to null.
 */
namespace Norveren.Event
{
    public interface IEventDispatcher
    {
        void AddListener(string type, EventCallback callback);

        void RemoveListener(string type, EventCallback callback);

        void Dispatch(string type, GameEvent evt = null);
    }
}
