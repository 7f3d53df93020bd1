/*
 * A GameEvent subtype that can carry a packet dictionary, stored privately and set only by its
 * constructor.
 */
using System.Collections;

namespace Norveren.Event
{
    public class NetworkEvent : GameEvent
    {
        private System.Collections.IDictionary _paket;


        public NetworkEvent() { }

        public NetworkEvent(System.Collections.IDictionary paket)
        {
            _paket = paket;
        }

    }
}
