/*
 * Listener signature: each listener gets the dispatched GameEvent and returns nothing.
 */
namespace Norveren.Event
{
    public delegate void EventCallback(GameEvent evt);
}
