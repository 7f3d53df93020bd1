using Norveren.Event;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;


/// <summary>
/// TCP client that sends UTF-8 text and splits received text on '^' into separate messages.
/// </summary>
public class Network : GameSocket
{
    //EVENT HANDLERS
    public delegate void EventHandler(String message);

    public delegate void OnConnectEventHandler();

    public event EventHandler OnIncomingMessage;
    public event OnConnectEventHandler OnConnectionEstablished;

    //PUBLIC FIELD

    public string serverURL = "game-server.example";
    public int Port = 2010;
    public IPEndPoint endPoint;

    //Client socket.
    private Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

    // Data buffers
    private byte[] bytesToSend = new byte[8192];
    private byte[] bytesToReceive = new byte[8192];

    // The bytes of a character and the text of a message that a read cut off, kept for the next read.
    private Decoder _decoder = Encoding.UTF8.GetDecoder();
    private string _partialMessage = String.Empty;

    void OnApplicationQuit()
    {
        socket.Close();
    }

    //CLASS METHODS
    public static bool IsInternetConnection()
    {
        try
        {
            using (var client = new WebClient())
            using (var stream = client.OpenRead("http://www.google.com"))
            {
                return true;
            }
        }
        catch
        {
            return false;
        }
    }

    public void Connect()
    {
        try
        {
            // Uses the first address DNS returns; an empty result throws and is only logged.
            var address = Dns.GetHostAddresses(serverURL)[0];
            endPoint = new IPEndPoint(address, Port);
            socket.BeginConnect(endPoint, OnConnect, null);
        }
        catch (Exception ex)
        {
            Debug.LogError("Network::Connect");
            Debug.LogException(ex);
        }
    }

    public override void Connect(string hostURL, int port)
    {
        // A new socket is created each time, since a closed socket cannot connect again.
        socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        _decoder.Reset();
        _partialMessage = String.Empty;
        Debug.Log("Network::Connect  [" + hostURL + ":" + port + "]");
        try
        {
            var address = Dns.GetHostAddresses(hostURL)[0];
            endPoint = new IPEndPoint(address, port);
            socket.BeginConnect(endPoint, OnConnect, null);
        }
        catch (Exception ex)
        {
            Debug.LogError("Network::Connect");
            Debug.LogException(ex);
        }
    }

    /// <summary>
    /// Runs on a socket callback thread. A failed connect is dispatched too: Authorize then finds
    /// no connection and reports the server down.
    /// </summary>
    protected void OnConnect(IAsyncResult ar)
    {
        try
        {
            socket.EndConnect(ar);
        }
        catch (Exception ex)
        {
            Debug.Log("Network::OnConnect [Exception = " + ex.Message + "]");
        }
        Debug.Log(@"Network::OnConnect [STATE] = " + socket.Connected);
        StartReceiving();
        Dispatch(EVENT_CONNECTION_ESTABLISHED, new GameEvent());
    }

    /// <summary>
    /// This function makes the socket wait for any incoming packets from the connected device.
    /// </summary>
    public void StartReceiving()    
    {
        if (!IsConnectionActive())
        {
            return;
        }
        // One receive is pending at a time; OnReceive starts the next one.
        socket.BeginReceive(bytesToReceive, 0, bytesToReceive.Length, SocketFlags.None, OnReceive, null);
    }

    /// <summary>
    /// Closes the connection with the server.
    /// </summary>
    public override void CloseConnection()
    {
        Debug.Log("Network::CloseConnection");
        try
        {
            socket.Close();
        }
        catch (Exception e)
        {
            Debug.Log("Network::CloseConnection [Exception =" + e + "]");
            Debug.Log(e);
        }
    }

    /// <summary>
    /// Called when a packet is received.
    /// </summary>
    protected void OnReceive(IAsyncResult ar)
    {
        // A message longer than the 8192-byte buffer, or a multibyte character cut at the buffer
        // end, arrives split across two reads; the cut-off part waits for the rest.
        int bytesReceived;
        try
        {
            bytesReceived = socket.EndReceive(ar);
        }
        catch (Exception)
        {
            // The socket was closed (the match ended, or the link is being made anew).
            return;
        }
        var data = new char[_decoder.GetCharCount(bytesToReceive, 0, bytesReceived)];
        _decoder.GetChars(bytesToReceive, 0, bytesReceived, data, 0);
        var message = new string(data);
        Debug.Log("Network::OnReceive [" + message + "]");

        ////split messages (if several messages)
        var messages = (_partialMessage + message).Split(new[] { '^' });
        // The piece after the last '^' is not ended yet.
        _partialMessage = messages[messages.Length - 1];
        for (int i = 0; i < messages.Length - 1; i++)
        {
            // Empty pieces are skipped.
            if (messages[i].Equals(String.Empty))
                continue;
            Dispatch(EVENT_ON_INCOMING_MESSAGE, new GameEvent(messages[i]));
        }
        StartReceiving();
    }

    /// <summary>
    /// This function sends a string to the server with no extra parameters.
    /// </summary>
    /// <param name="message">The message/command that is sent to the server.</param>
    public override void Send(string message)
    {
        if (IsConnectionActive())
        {
            // The buffer is replaced per send, so its length always equals the encoded message
            // length.
            bytesToSend = Encoding.UTF8.GetBytes(message);

            socket.BeginSend(bytesToSend, 0, bytesToSend.Length, SocketFlags.None, _OnSend, null);
            Debug.Log("Network::Send [" + message + "]");
        }
        else
        {
            Debug.LogError("Network::Send [" + message + "]");
        }
    }

    private void _OnSend(IAsyncResult ar)
    {
        socket.EndSend(ar);
    }

    public override bool IsConnectionActive()
    {
        return socket.Connected;
    }
}
