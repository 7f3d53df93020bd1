/*
 * Carries an optional Target to listeners, such as a received message string.
 */
namespace Norveren.Event
{
    public class GameEvent
    {
        public object Target { get; set; }

        public GameEvent()
        {
        }

        public GameEvent(object target)
        {
            Target = target;
        }
    }
}
