using System.Collections.Generic;
using MiniJSON;
using Norveren.Event;

namespace Norveren.Network
{
    /// <summary>
    /// A scene component that keeps a socket to one of the SDK's realtime servers. Messages go out as
    /// JSON ended by '^'. Whatever the socket receives or reports on its own thread is queued and
    /// handed on in LateUpdate, on the main thread: each incoming message is dispatched as
    /// EVENT_RECEIVE with the raw message string as Target, and a new connection calls OnConnect.
    /// LateUpdate is used because subclasses have their own Update.
    /// </summary>
    public class ServerComponent : SceneComponent
    {
        public const string EVENT_RECEIVE = "on_receive";

        public string hostURL = "invite.server.example";
        public int port = 2011;

        private GameSocket _socket;
        private readonly object _lockMessages = new object();
        private List<string> _messages = new List<string>();
        private bool _isConnectionEstablished;

        public void Connect()
        {
            if (_socket == null)
            {
                _socket = gameObject.AddComponent<global::Network>();
                _socket.AddListener(GameSocket.EVENT_CONNECTION_ESTABLISHED, _OnConnectionEstablished);
                _socket.AddListener(GameSocket.EVENT_ON_INCOMING_MESSAGE, _OnIncomingMessage);
            }

            _socket.Connect(hostURL, port);
        }

        public virtual void OnConnect(GameEvent evt)
        {
        }

        public void SendMessage(Dictionary<string, object> message)
        {
            _socket.Send(Json.Serialize(message) + "^");
        }

        private void _OnConnectionEstablished(GameEvent evt)
        {
            lock (_lockMessages)
            {
                _isConnectionEstablished = true;
            }
        }

        private void _OnIncomingMessage(GameEvent evt)
        {
            lock (_lockMessages)
            {
                _messages.Add((string)evt.Target);
            }
        }

        private void LateUpdate()
        {
            bool isConnectionEstablished;
            List<string> messages;

            lock (_lockMessages)
            {
                isConnectionEstablished = _isConnectionEstablished;
                _isConnectionEstablished = false;
                messages = _messages;
                _messages = new List<string>();
            }

            if (isConnectionEstablished)
            {
                OnConnect(new GameEvent());
            }

            foreach (string message in messages)
            {
                Dispatch(EVENT_RECEIVE, new GameEvent(message));
            }
        }
    }
}
