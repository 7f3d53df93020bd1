/*
 * Implements GameSocket over a WebSocket driven by coroutines. Connect stores the host and starts
 * _Connect, which opens the socket, marks the connection live and raises OnConnectionEstablished.
 * The first Send starts _Receive, which polls for a string each frame and raises OnIncomingMessage
 * for each non-empty one. A receive error, CloseConnection or destruction clears both flags and
 * stops every coroutine.
 */
using UnityEngine;
using System;
using System.Collections;

public class WebGameSocket : GameSocket {

	public delegate void EventHandler(string message);

	public delegate void OnConnectEventHandler();

	public event OnConnectEventHandler OnConnectionEstablished;
	public event EventHandler OnIncomingMessage;

	private WebSocket _webSocket;

	private bool _isConnected;
	private bool _isReceiveEnabled;

	private string _message;
	private string _host;
	private int _port;
	
    public override void Connect(string hostURL, int port)
    {
		Debug.Log("host =" + hostURL);
		_host = hostURL;
		_port = port;

		StartCoroutine("_Connect");
    }

	private IEnumerator _Connect()
	{
		// A second Connect while already connected does nothing.
		if( _isConnected == true)
		{
			Debug.Log("WebGameSocket:_Connect [Already connected]");

			yield break;
		}

		_webSocket = new WebSocket(new Uri(_host));

		yield return StartCoroutine( _webSocket.Connect() );

		// On error, _isConnected stays false and no connection event is raised.
		if(_webSocket.error != null)
		{
			Debug.LogError("WebGameSocket:_Connect [Error = " + _webSocket.error + "]");

			yield break;
		}

		// Set once the connect coroutine returns without an error.
		_isConnected = true;

		Debug.Log("WebGameSocket:_Connect [Success]");

		if(OnConnectionEstablished != null)
		{
			OnConnectionEstablished();
		}
	}

    public override void CloseConnection()
    {
		Debug.Log("WebGameSocket::CloseConnection");

		_isConnected = false;
		_isReceiveEnabled = false;

		StopAllCoroutines();

		if(_webSocket != null)
		{
       		_webSocket.Close();
		}
    }

    public override void Send(string message)
    {
		Debug.Log("WebGameSocket::Send [ " + message + "]");

		_message = message;

		_webSocket.SendString(_message);

		// Only the first Send after a connect or a close starts the receive loop; later sends
		// reuse the loop that is already running.
		if(_isReceiveEnabled == false) //Запустим зверя
		{
			_isReceiveEnabled = true;

        	StartCoroutine("_Receive");
		}
    }

	private IEnumerator _Receive()
	{
		while( _isReceiveEnabled == true)
		{
			 string receiveMessage = _webSocket.RecvString();

			if(_webSocket.error != null)
			{
				Debug.LogError("WebGameSocket::_Receive [Error = " + _webSocket.error + "]");
				break;
			}

			if(string.IsNullOrEmpty( receiveMessage ) == false)
			{
				Debug.Log("WebGameSocket::_Receive [" + receiveMessage + "]");

				if(OnIncomingMessage != null)
				{
					OnIncomingMessage(receiveMessage);
				}
			}

			// Yielding 0 waits one frame, so at most one string is read per frame.
			yield return 0;
		}

		// Reached after a receive error; closing resets both flags, so IsConnectionActive then
		// reports false.
		CloseConnection();
	}

    public override bool IsConnectionActive()
    {
        return _isConnected;
    }

	public void OnDestroy()
	{
		CloseConnection();
    }
}
