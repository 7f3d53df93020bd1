/*
 * Carries an online match's traffic between a socket component and the scene's
 * OnlinePlayerController. Awake adds the socket, and when the socket reports a connection the
 * client signs in. Each incoming string is queued under a lock, and on the next Update the batch
 * is drained into a ReceiverMessageGameServer. The HandleMessageWithMethod_ methods each turn one
 * packet into a game command. Outgoing requests are dictionaries with plugin, method, params and
 * sid. They are serialized to JSON with a trailing ^ and sent only while the socket reports a live
 * connection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Norveren;
using Norveren.Event;
using GAF;
using MiniJSON;
using UnityEngine;

public class ServerInteraction : NorverenMonoBehaviour
{
	/// <summary>
	/// These are the values of params.type inside "message" packets, used both when sending and
	/// when sorting incoming packets.
	/// </summary>
	public const string MESSAGE_TYPE_CHAT							= "chat";
	public const string MESSAGE_TYPE_PING                           = "ping";
	public const string MESSAGE_TYPE_CHANGE_TURN                    = "change_turn";
	public const string MESSAGE_TYPE_RECONNECT_STATUS				= "reconnectStatus";

	public delegate void ErrorNotificationMessageHandler(string errorId, string errorDescriptionText);

	public event ErrorNotificationMessageHandler OnErrorNotificationMessage;
	public event Action OnServerErrorEvent;

	private OnlinePlayerController _sceneController;
	/// <summary>
	/// Set with each queued message and cleared by Update before draining. A message that waits on
	/// the lock during a drain is queued afterwards and sets the flag again, so the next frame
	/// handles it.
	/// </summary>
	protected bool hasNewMessage = false;
	/// <summary>
	/// Static, so every instance shares this one lock guarding messages.
	/// </summary>
	private static object _lockMessage = new object();
	private Game.GameUser _user;
    public GameSocket network;
    
	private float DELAY_SEND_REQUEST = 0.2f; 
	public const string EVENT_ON_RESPONSE_PACKET = "on_response_packet"; //EVENT DISPATCH WHEN SERVER RETURNS ANY RESPONSE
	public const string EVENT_ON_NET_ACTION = "on_net_action";

	/// <summary>
	/// Raw incoming strings waiting for the next Update; add to this list only while holding
	/// _lockMessage.
	/// </summary>
	public List<string> messages = new List<string>(); //list message

    private void Awake()
    {
        _user = Game.GameUser.GetInstanse();
        
        network = _GetGameSocket();

        // The cast throws if the current scene controller is not an OnlinePlayerController; every
        // handler and request below reads this field.
        _sceneController = (OnlinePlayerController)SceneController.GetInstance();

        network.AddListener("on_connection_established", HandleOnConnectionEstablished);
        network.AddListener("on_incoming_message", HandleIncomindMessage);
    }
    
	private GameSocket _GetGameSocket()
	{
        // The socket is the Network component added here, so each ServerInteraction gets a socket
        // of its own.
        return gameObject.AddComponent<Network>();
    }

    private void Update()
    {
        if(hasNewMessage) //Если есть новое сообшения - обработаем их
		{
			hasNewMessage = false;
			ProcessIncomingMessages();
		}

		// Only Authorize adds to this event in this class. Update raises it once and removes both
		// scene controller handlers, so on the next frame it is null again.
		if(OnServerErrorEvent != null)
		{
			OnServerErrorEvent();
			OnServerErrorEvent -= _sceneController.OnServerError;
			OnErrorNotificationMessage -= _sceneController.HandlerError;
		}
    }

	public void ErrorNotificationMessage(string errorId, string errorDescriptionText)
	{
		// Throws if nothing is subscribed; OnlinePlayerController subscribes its handler before it
		// connects, so the match always has one.
		OnErrorNotificationMessage(errorId, errorDescriptionText);
	}

	public void ConnectToServer(string hostURL, int port)
	{
        if (network == null)
		{
			Debug.Log("ConnectToServer::[network= null]");
			
			return;
		}

        network.Connect(hostURL, port);
    }

	public void HandleOnConnectionEstablished(GameEvent evt)
	{
		Authorize();
	}

	public void ProcessIncomingMessages()
	{
		lock(_lockMessage)
		{
			// The queue is copied and cleared so that processing works on a fixed batch. The
			// receiver is built while the lock is still held, so incoming messages wait until the
			// batch is done.
			List<string> copyOfMessages = new List<string>(messages);
			messages.Clear();
			new ReceiverMessageGameServer(this, copyOfMessages);
		}
    }

	public void HandleIncomindMessage(GameEvent evt)
	{
		// evt.Target carries the raw message string raised by the socket.
		string incommingMessage =(string) evt.Target;
		
		lock(_lockMessage)
		{
			messages.Add(incommingMessage);
			hasNewMessage = true;
		}
    }
    //________________Response on generated methods/________________
    public void HandleMessageWithMethod_message(IDictionary packet)
    {
	    // Each check reads params.type, the shape that _SendMessage, SendPing and
	    // SendMessageAboutSuccessReconnect produce; for example, a params.type of "ping" builds a
	    // PingGameCommand.
	    if (_HasMessageType( MESSAGE_TYPE_CHANGE_TURN, packet))
	    {
		    new ChangeTurnGameCommand(packet, _sceneController);
	    }
	    
	    if (_HasMessageType(MESSAGE_TYPE_CHAT, packet))
	    {
		    new ChatGameCommand(packet, _sceneController);
	    }

	    if (_HasMessageType(MESSAGE_TYPE_PING, packet))
	    {
		    new PingGameCommand(packet, _sceneController);
	    }
	    
	    if(_HasMessageType(MESSAGE_TYPE_RECONNECT_STATUS, packet))
	    {
		    new ReconnectStatusGameCommand(packet, _sceneController);
	    }
    }
    
    private bool _HasMessageType(string typeName, IDictionary packet)
    {
	    // A packet without params, or without a type inside them, simply does not match.
	    if(!packet.Contains("params")) return false;
	    packet = (IDictionary)packet["params"];
	    if (!packet.Contains("type")) return false;
	    
	    return packet["type"].ToString().Equals(typeName);
    }

	public void HandleMessageWithMethod_timerOver(IDictionary packet)
	{
		new TimerOverGameCommand(packet, _sceneController);
	}

	public void HandleMessageWithMethod_opponentTie(IDictionary packet)
	{
		new OpponentTieGameCommand(packet, _sceneController);
	}

	public void HandleMessageWithMethod_signin(IDictionary packet)
	{
		new SigninGameCommand(packet, _sceneController);
    }

    public void HandleMessageWithMethod_fight(IDictionary packet)
    {
        new FightGameCommand(packet, _sceneController);
    }

    public void HandleMessageWithMethod_invite(IDictionary packet)
    {
	    new InviteGameCommand(packet, _sceneController);
    }

    public void HandleMessageWithMethod_join(IDictionary packet)
    {
		new JoinGameCommand(packet, _sceneController);
	}

	public void HandleMessageWithMethod_arrange(IDictionary packet)
	{
		// OnJoinRoom is dispatched on the scene controller before the arrange command runs, as
		// RequestToStartRound also does before it asks to start.
		GameEvent evt = new GameEvent(this);
		_sceneController.Dispatch("OnJoinRoom", evt);
		new ArrangeUnitsCommand(packet, _sceneController);
	}

	public void HandleMessageWithMethod_start(IDictionary packet)
	{
		new StartGameCommand(packet, _sceneController);
    }

	public void HandleMessageWithMethod_stroke(IDictionary packet)
	{
		// The order of the checks matters. A position key wins first. After that, status with
		// result is an attack result, status alone is a confirmed move, and result alone is a
		// fight result; for example, a packet with status and result builds a
		// PlayerAttackGameCommand. A packet with none of these keys builds no command.
		if (IsOpponentMoveNotificationPacket(packet))
		{
			new OpponentMoveCommand(packet, _sceneController);
		}
		else if (IsResultOfPlayersAttack(packet))
		{	
			new PlayerAttackGameCommand(packet, _sceneController);
		}
		else if (IsStrokeConfirmationPacket(packet))
		{
			new PlayerMoveCommand(packet, _sceneController);
		}
		else if (IsFightResultNotificationPacket(packet))
		{
			new TieGameCommand(packet, _sceneController);
		}
    }

    public void HandleMessageWithMethod_magic(IDictionary packet)
    {
        // win_type without status means the opponent's spell, and status without win_type confirms
        // the player's own spell; a packet with both keys or neither builds no command.
        if (IsOpponentUseMagicNotificationPacket(packet))
        {
            new OpponentUseMagicGameCommand(packet, _sceneController);
        }
        else if (IsMagicConfirmationPacket(packet))
        {
            new PlayerUseMagicGameCommand(packet, _sceneController);
        }
    }
    
    public void HandleMessageWithMethod_getPlayerInfo(IDictionary packet)
    {
    	new PlayerInfoGameCommand(packet, _sceneController);
    }

    public void HandleMessageWithMethod_surrender(IDictionary packet)
    {
	    new SurrendGameCommand(packet, _sceneController);
    }

    public void HandleMessageWithMethod_disconnected(IDictionary packet)
	{
		new DisconnectedGameCommand(packet, _sceneController);
    }

	public void HandleMessageWithMethod_reconnect(IDictionary packet)
	{
		new ReconnectGameCommand(packet, _sceneController);
    }

	public void HandleMessageWithMethod_switchUnits(IDictionary packet)
	{
		new SwitchUnitsGameCommand(packet, _sceneController);
    }

	public void HandleMessageWithMethod_history(IDictionary packet)
	{
		new HistoryGameCommand(packet, _sceneController);
    }
    
    //________________Response on defined statuses_______________
    protected bool IsOpponentUseMagicNotificationPacket( IDictionary packet )
    {
        return packet.Contains("win_type") && (packet.Contains("status")==false);
    }
  
    protected bool IsFightResultNotificationPacket( IDictionary packet )
	{
		return packet.Contains("result") && (packet.Contains("status")==false);
	}
  
    protected bool IsResultOfPlayersAttack( IDictionary packet )
	{
		return packet.Contains("status") && packet.Contains("result");
	}
 
    protected bool IsStrokeConfirmationPacket( IDictionary packet )
	{
		return packet.Contains("status") && (packet.Contains("result")==false);
	}
  
    protected bool IsMagicConfirmationPacket( IDictionary packet )
	{
		return packet.Contains("status") && (packet.Contains("win_type")==false);
	}

	public void RequestForUnitDisposition()
	{
		IDictionary packet = CreatePacket("Game", "arrange", _sceneController.sid);
		SendRequest(packet);
	}

	public void RequestToStartRound()
	{	
		GameEvent evt = new GameEvent(this);
		_sceneController.Dispatch("OnJoinRoom", evt);
		IDictionary packet = CreatePacket("Game", "start", _sceneController.sid);
		SendRequest(packet);
	}

	public void RequestToSwitchUnits(float row1, float col1, float row2, float col2)
	{
		IDictionary packet = CreatePacket("Game", "switchUnits", _sceneController.sid);
		AddParameterToPacket(packet, "r1", row1);
		AddParameterToPacket(packet, "c1", col1);
		AddParameterToPacket(packet, "r2", row2);
		AddParameterToPacket(packet, "c2", col2);

		SendRequest(packet);
    }

	public void RequestToJoinRoom(string idRoom)
	{
		Debug.Log("Reques Join");
		// A coroutine stopped by name must have been started on the scene controller with that
		// same string; any other coroutine keeps running.
		_sceneController.StopCoroutine ("StartSinglePlayer");
		IDictionary packet = CreatePacket("Game", "join", _sceneController.sid);
		AddParameterToPacket(packet, "id_room", idRoom);
		SendRequest(packet);
    }

	//Send authorize packet
	public void Authorize()
	{
		// With no connection, no sign-in is sent. Instead the error handlers are attached, and
		// Update raises them on the next frame.
		if (IsConnectedNow() == false) //Cannot send data because not connected to the server
		{
			OnServerErrorEvent += _sceneController.OnServerError;
			OnErrorNotificationMessage += _sceneController.HandlerError;
			return;
  		}

		IDictionary packet = CreatePacket("User", "signin", _sceneController.sid);
		
		// code and id_network come from the game user cached in Awake.
		AddParameterToPacket(packet, "code", _user.GetId());
		AddParameterToPacket(packet, "id_network", _user.GetNetworkId());

		string request = CreateRequest(packet);
		
		if (IsConnectedNow() == true)
		{
			network.Send(request);
		}
    }

	public void SendMoveUnitRequest(float row1, float col1, float row2, float col2)
	{
		IDictionary packet = CreatePacket("Game", "stroke", _sceneController.sid);
		AddParameterToPacket(packet, "r1", row1);
		AddParameterToPacket(packet, "c1", col1);
		AddParameterToPacket(packet, "r2", row2);
		AddParameterToPacket(packet, "c2", col2);

		SendRequest(packet);
    }

	public void SendFireballMagicRequest(float row1, float col1)
	{
		IDictionary packet = CreatePacket("Game", "magic", _sceneController.sid);
		AddParameterToPacket(packet, "name", "fireball");
		AddParameterToPacket(packet, "r1", row1);
		AddParameterToPacket(packet, "c1", col1);
		
		SendRequest(packet);
    }

	public void SendLightningMagicRequest(float row1, float col1)
	{		
		IDictionary packet = CreatePacket("Game", "magic", _sceneController.sid);
		AddParameterToPacket(packet, "name", "lightning");
		AddParameterToPacket(packet, "r1", row1);
		AddParameterToPacket(packet, "c1", col1);
		
		SendRequest(packet);
    }

	public void SendTeleportMagicRequest(float row1, float col1, float row2, float col2)
	{
		IDictionary packet = CreatePacket("Game", "magic", _sceneController.sid);
		AddParameterToPacket(packet, "name", "teleport");
		AddParameterToPacket(packet, "c1", col1);
		AddParameterToPacket(packet, "r1", row1);
		AddParameterToPacket(packet, "c2", col2);
		AddParameterToPacket(packet, "r2", row2);
		
		SendRequest(packet);
    }

	public void SendFreezeMagicRequest(float row1, float col1)
	{		
		IDictionary packet = CreatePacket("Game", "magic", _sceneController.sid);
		AddParameterToPacket(packet, "name", "freeze");
		AddParameterToPacket(packet, "r1", row1);
		AddParameterToPacket(packet, "c1", col1);
		AddParameterToPacket(packet, "duration", 3);
		
		SendRequest(packet);
    }

	public void SendReconnectRequest()
	{
		string idRoom = PlayerPrefs.GetString("idRoom");
		
		IDictionary packet = CreatePacket("Game", "reconnect", _sceneController.sid);
		AddParameterToPacket(packet, "id_room", idRoom);
		
		SendRequest(packet);
    }

	public void SendMessageChat(string text)
	{
		// _SendMessage copies each entry into params, so chat arrives as params type and text,
		// which _HasMessageType reads on the other side.
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("type", MESSAGE_TYPE_CHAT);
		data.Add("text", text);

		_SendMessage(data);
	}
	
	public void SendChangeTurn()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("type", MESSAGE_TYPE_CHANGE_TURN);

		_SendMessage(data);
	}

	private void _SendMessage(IDictionary data)
	{
		IDictionary packet = CreatePacket( "Game", "message", _sceneController.sid );
		foreach (string key in data.Keys)
		{
			AddParameterToPacket(packet, key, data[key]);
		}
		
		SendRequest( packet );
	}

	public void SendPing(bool isRequest)
	{
		IDictionary packet = CreatePacket("Game", "message", _sceneController.sid);
		AddParameterToPacket(packet, "type", MESSAGE_TYPE_PING);
		// Only one flag is sent: "request" or "responce", depending on isRequest, each with the
		// string "true".
		if (isRequest)
		{
			AddParameterToPacket(packet, "request", "true");
		}
		else
		{
			AddParameterToPacket(packet, "responce", "true");
		}
		SendRequest(packet);
	}
	
	public void SendMessageAboutSuccessReconnect(bool isRequest, int currentTurn = 0)
	{
		IDictionary packet = CreatePacket("Game", "message", _sceneController.sid);
		AddParameterToPacket(packet, "type", MESSAGE_TYPE_RECONNECT_STATUS);
		if (isRequest)
		{
			AddParameterToPacket(packet, "request", "true");
			// A turn of 0 is never sent, so the default means no turn; the response form never
			// carries a turn.
			if (currentTurn != 0)
			{
				AddParameterToPacket(packet, "turn", currentTurn);
			}
		}
		else
		{
			AddParameterToPacket(packet, "responce", "true");
		}
		SendRequest(packet);
	}
	
	public void SendPlayTieRequest(int tieValue)
	{		
		IDictionary packet = CreatePacket("Game", "stroke", _sceneController.sid);
		AddParameterToPacket(packet, "tie", tieValue);
		
		SendRequest(packet);
    }
    
    public void SendRequestGetPlayerInfo()
    {
    	IDictionary packet = CreatePacket( "Game", "getPlayerInfo", _sceneController.sid );
    	SendRequest( packet );
    }
    
    public void SendSurrenderRequest()
    {
    	IDictionary packet = CreatePacket( "Game", "surrender", _sceneController.sid);
    	SendRequest( packet );
    }

	public void SendRequestHistoryByIdHistory(string idHistory)
	{
		IDictionary packet = CreatePacket( "Game", "history", _sceneController.sid);
		AddParameterToPacket(packet, "id_history", idHistory);
		SendRequest( packet );
    }

	public void SendRequestHistoryByIdRoom(string idRoom)
	{
		IDictionary packet = CreatePacket("Game", "history", _sceneController.sid);
		AddParameterToPacket(packet, "id_room", idRoom);
		SendRequest(packet);
    }
    
    public bool IsErrorNotifyMessage( IDictionary packet )
    {
        if(packet.Contains("status"))
        {
			// A status of 400 or more counts as an error, so 404 gives true and 200 gives false; a
			// status that Convert.ToInt32 cannot read throws.
			if(Convert.ToInt32(packet["status"])>=400)
			{
            	return true;
        	}
        }
        
        return false;
    }
    
    public bool IsSystemErrorResponse( IDictionary packet )
    {
        return packet.Contains("error");
    }

    /// <summary>
    /// Any packet with a position key is taken as the opponent's move, which is why the stroke
    /// handler checks this first.
    /// </summary>
    private bool IsOpponentMoveNotificationPacket( IDictionary packet )
    {
    	return packet.Contains("position");
    }
    
	/// <summary>
	/// params starts empty and is the Dictionary&lt;string, object&gt; that AddParameterToPacket
	/// casts to, so packets passed to that method must be built here.
	/// </summary>
	protected IDictionary CreatePacket( string pluginValue, string methodValue, string sessionIDValue )
	{
		Dictionary<string, object> packet = new Dictionary<string, object>();
		Dictionary<string, object> parameters = new Dictionary<string, object>();

		packet.Add( "plugin", pluginValue ); 
		packet.Add( "method", methodValue );
		packet.Add( "params", parameters );
		packet.Add( "sid", sessionIDValue );
		
		return packet;
	}

	private void AddParameterToPacket(IDictionary packet, string paramName, object paramValue)
	{	
		Dictionary<string,object> parameters = (Dictionary<string, object>)packet["params"];
		// Dictionary.Add throws on a repeated name, so each parameter can be added only once per
		// packet.
		parameters.Add(paramName, paramValue);
	}

	private string CreateRequest(IDictionary packet)
	{
		string jsonCode = Json.Serialize(packet); 

		// Every request string is the packet's JSON object followed by a single ^.
		return jsonCode + "^";
	}

	public void SendRequest(IDictionary packet)
	{
		string request = CreateRequest(packet);

		// The packet is serialized first; with no connection the request is dropped, with no error
		// and no queueing.
		if (IsConnectedNow() == false)
		{
			return;
		}

		network.Send(request);
	}
    
    public void RequesTimeOver()
    {
        IDictionary packet = CreatePacket( "Game", "timerOver", _sceneController.sid);
        SendRequest(packet);
    }
    
	public bool IsConnectedNow()
	{
		// Logs the connection state on every call, including both calls made in Authorize.
		Debug.Log("ServerInteractor::IsConnectedNow = " + network.IsConnectionActive());
        return network.IsConnectionActive();
    }

	public void CloseConnectionToServer()
	{
        network.CloseConnection();
    }
    
	/// <summary>
	/// Unity sends this message when the application quits, so the socket is closed before exit.
	/// </summary>
	public void OnApplicationQuit()
	{
		Debug.Log("ServerInteraction::OnApplicationQuit [CLOSE CAME SOCKET]");
		CloseConnectionToServer();
	}
}
