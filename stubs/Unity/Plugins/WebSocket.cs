// Stand-in of the "Simple Web Sockets" Unity asset's WebSocket class: a small wrapper on System.Net.WebSockets.ClientWebSocket.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// A websocket client driven from coroutines: Connect() is yielded on, received messages are
/// polled with RecvString(), and error is set once the socket has failed.
/// </summary>
public class WebSocket
{
    private readonly Uri _url;
    private readonly System.Net.WebSockets.ClientWebSocket _socket = new System.Net.WebSockets.ClientWebSocket();
    private readonly ConcurrentQueue<string> _received = new ConcurrentQueue<string>();
    private readonly CancellationTokenSource _closing = new CancellationTokenSource();
    private volatile string _error;

    public WebSocket(Uri url)
    {
        _url = url;
    }

    /// <summary>
    /// Null while the socket works; the failure's text afterwards.
    /// </summary>
    public string error
    {
        get { return _error; }
    }

    /// <summary>
    /// Opens the connection; the coroutine ends when it is open or has failed.
    /// </summary>
    public IEnumerator Connect()
    {
        Task connecting = _socket.ConnectAsync(_url, _closing.Token);
        while (!connecting.IsCompleted)
        {
            yield return null;
        }

        if (connecting.IsFaulted || connecting.IsCanceled)
        {
            _error = connecting.Exception != null ? connecting.Exception.GetBaseException().Message : "connection cancelled";
            yield break;
        }

        Task.Run(ReceiveLoop);
    }

    /// <summary>
    /// Sends the text's UTF-8 bytes as one binary message.
    /// </summary>
    public void SendString(string message)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(message);
        try
        {
            _socket.SendAsync(new ArraySegment<byte>(bytes), System.Net.WebSockets.WebSocketMessageType.Binary, true, _closing.Token)
                .GetAwaiter().GetResult();
        }
        catch (Exception exception)
        {
            _error = exception.Message;
        }
    }

    /// <summary>
    /// The oldest message not read yet, or null when none has arrived.
    /// </summary>
    public string RecvString()
    {
        string message;
        return _received.TryDequeue(out message) ? message : null;
    }

    public void Close()
    {
        _closing.Cancel();
        _socket.Abort();
        _socket.Dispose();
    }

    private async Task ReceiveLoop()
    {
        byte[] buffer = new byte[8192];
        try
        {
            while (_socket.State == System.Net.WebSockets.WebSocketState.Open)
            {
                using (MemoryStream message = new MemoryStream())
                {
                    System.Net.WebSockets.WebSocketReceiveResult result;
                    do
                    {
                        result = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), _closing.Token);
                        if (result.MessageType == System.Net.WebSockets.WebSocketMessageType.Close)
                        {
                            return;
                        }
                        message.Write(buffer, 0, result.Count);
                    }
                    while (!result.EndOfMessage);

                    _received.Enqueue(Encoding.UTF8.GetString(message.ToArray()));
                }
            }
        }
        catch (Exception exception)
        {
            if (!_closing.IsCancellationRequested)
            {
                _error = exception.Message;
            }
        }
    }
}
