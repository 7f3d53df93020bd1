/*
 * Tracks whether the local player and the opponent can still be reached through the game server,
 * and dispatches an event when either state changes. Every incoming net action marks the player
 * active, and packets that look like opponent actions restart a 20-second silence timer. When that
 * timer expires, a ping is sent, and a 5-second follow-up decides which side went quiet. Timers
 * use Unity's name-based Invoke, so the handler method names must match those strings exactly.
 * Losing either side stops detection and mutes further events until StartDetectGameServerActivity
 * runs again.
 */
using UnityEngine;
using System.Collections;
using Norveren;
using System.Collections.Generic;
using Norveren.Event;
 
public class GameServerPlayersActivity : SceneComponent 
{
 
	/// <summary>
	/// Seconds with no opponent action before a ping check starts.
	/// </summary>
	public const float MAX_TIME_WITHOUT_NET_ACTION = 20f;
    public const string EVENT_CHANGE_GAME_SERVER_PLAYER_ACTIVITY 	 = "on_change_game_server_player_activity";
    public const string EVENT_CHANGE_GAME_SERVER_OPPONENT_ACTIVITY = "on_change_game_server_opponent_activity";

    /// <summary>
    /// Seconds to wait after that ping before deciding who went silent.
    /// </summary>
    public const float MAX_DELAY_OPPONENT_RESPONSE = 5f;

	private OnlinePlayerController _controller;
	private OnlineGameTimer  _onlineGameTimer;
	/// <summary>
	/// Cleared when a ping is sent and set by any net action, so the 5-second handler can tell
	/// whether the server answered at all.
	/// </summary>
	private bool _isNetActionSuccess;

    private bool _isGameServerPlayerActivity	  = true;
    private bool _isGameServerOpponentActivity = true;

	/// <summary>
	/// Gate on outgoing events; it is false after detection stops.
	/// </summary>
	private bool _isDispatchAllow = true;

    //-----------------------------------------------------------
	// CONSTRUCTOR
	//-----------------------------------------------------------
	public GameServerPlayersActivity()
	{
	}

	//-----------------------------------------------------------
	// PUBLIC
	//-----------------------------------------------------------
	private void Awake()
	{
		// Arms the 20-second opponent timer as soon as the component wakes.
		StartDetectGameServerActivity();
	}

	public void Initialize(OnlinePlayerController controller)
	{
		_controller = controller;
		// Every net action from the server passes through _OnGameServerActivity, whichever side
		// caused it.
		_controller.serverInteractor.AddListener("on_net_action", _OnGameServerActivity);
	}

    //-----------------------------------------------------------
	// PRIVATE
	//-----------------------------------------------------------
	private void _OnGameServerActivity(GameEvent evt)
	{
		_isNetActionSuccess		   = true;
        // Packets must be dictionaries; any other Target fails on this cast.
        IDictionary packet 		   = (IDictionary)evt.Target;
		// Any packet at all proves the server link is alive, whatever its origin.
		SetGameServerPlayerActivity(true);

        if(_IsGameServerOpponentActivity(packet))
        {
			SetGameServerOpponentActivity(true);
        }
    }

	private void _HandlerNoGameServerOpponentActivity()
	{
		// Called by name after 20 seconds of opponent silence.
		_OnTimeToCheckGameServerOpponentActivity(new GameEvent());
	}

	/// <summary>
	/// Opponent packets are recognised by their shape. For example, a packet with method "stroke"
	/// and no "status" key counts, but the same packet with a "status" key does not.
	/// </summary>
	private bool _IsGameServerOpponentActivity(IDictionary packet)
    {
		if(_IsOpponentStroke(packet))
			return true;
		
		if(_IsOpponentUseMagic(packet))
            return true;
		
		if(_IsOpponentChat(packet))
			return true;

		if(_IsOpponentResponcePing(packet))
			return true;
		
		if(_IsOponentReconected(packet)) 
			return true;			                                        
		
		if(_IsOpponentChangeTurn(packet))
			return true;

          return false;
	}

	private bool _IsOponentReconected(IDictionary packet)
    {
		if(!packet.Contains("method")) return false;
		if(!packet["method"].ToString().Equals("reconnect")) return false;

		return !packet.Contains("status");
	}
    
	private bool _IsOpponentResponcePing(IDictionary packet)
	{
		if(!packet.Contains("params")) return false;
		
		IDictionary parameters = (IDictionary)packet["params"];
		// The key is matched literally with the spelling "responce".
		if(!parameters.Contains("responce")) return false;	
		return parameters["responce"].ToString().Equals("true");
	}

	private bool _IsOpponentStroke(IDictionary packet)
	{
		if(!packet.Contains("method")) return false;
		
        	// _IsMethodEqualsStroke depends on the "method" check above, because reading a missing
        	// key yields null and ToString on it would fail.
        	return _IsMethodEqualsStroke(packet) && !packet.Contains("status");
    }
    
	private bool _IsMethodEqualsStroke(IDictionary packet)
    {
		return packet["method"].ToString().Equals("stroke");
	}

	private bool _IsOpponentChangeTurn(IDictionary packet)
    {
		if(!packet.Contains("method")) return false;
		// A timerOver packet counts only when it has no "sid" key.
		return _IsMethodEqualsTimerOver(packet) && !packet.Contains("sid");
	}

	private bool _IsMethodEqualsTimerOver(IDictionary packet)
    {
		return packet["method"].ToString().Equals("timerOver");
	}
   
    private bool _IsOpponentChat(IDictionary packet)
	{
		if(!packet.Contains("params")) return false;
		
		IDictionary parameters = (IDictionary)packet["params"];
		if(!parameters.Contains("type")) return false;	
		return parameters["type"].ToString().Equals("chat");
	}
    
    private bool _IsOpponentUseMagic(IDictionary packet)
	{
		if(!packet.Contains("method")) return false;
		return _IsMethodEqualsMagic(packet) && !packet.Contains("status");
	}

	private bool _IsMethodEqualsMagic(IDictionary packet)
    {
		return packet["method"].ToString().Equals("magic");
	}

	private void _OnTimeToCheckGameServerOpponentActivity(GameEvent evt)
	{
		// Cancelling before scheduling keeps a single pending 5-second verdict.
		CancelInvoke("_HandlerNoOpponentPingResponse");
		Invoke("_HandlerNoOpponentPingResponse", MAX_DELAY_OPPONENT_RESPONSE);

		// Cleared before the ping, so only traffic that arrives after it can set it again.
		_isNetActionSuccess = false;
		_controller.serverInteractor.SendPing(true);
	}

	private void _HandlerNoOpponentPingResponse()
	{
		// No packet at all since the ping means the local link is down. Some traffic but no
		// opponent action means only the opponent is gone, because an opponent packet would have
		// cancelled this call.
		if(!_isNetActionSuccess)
		{
			SetGameServerPlayerActivity(false);
			return;
		} 
		
		SetGameServerOpponentActivity(false);
	}

    public void SetGameServerPlayerActivity(bool _isPlayerOnGameServerActive)
	{
		if(!_isPlayerOnGameServerActive)
		{
			// A lost local link also means the opponent is unreachable. This flag is set silently,
			// with no opponent event.
			_isGameServerOpponentActivity = false;
		}

		// Events fire only on a change of state; repeating the current state just reassigns it.
		if(_isPlayerOnGameServerActive != _isGameServerPlayerActivity)
		{
			Debug.Log("GameServerPlayersActivity::SetGameServerPlayerActivity [state] = " + _isPlayerOnGameServerActive);

			_isGameServerPlayerActivity = _isPlayerOnGameServerActive;
			
			GameEvent evt = new GameEvent();
			evt.Target = _isPlayerOnGameServerActive;
			_DispatchEvent(EVENT_CHANGE_GAME_SERVER_PLAYER_ACTIVITY, evt);
			
			// The event is dispatched before detection stops, because stopping mutes dispatch.
			if(!_isPlayerOnGameServerActive)
			{
				_StopDetectGameServerActivity();
			}

        	return;	
		} 
		
		_isGameServerPlayerActivity = _isPlayerOnGameServerActive;
	}

	public void SetGameServerOpponentActivity(bool _isOpponentOnGameServerActive)
    {
		Debug.Log("GameServerPlayersActivity::SetGameServerOpponentActivity");
        if(_isOpponentOnGameServerActive)
        {
			// Opponent traffic also proves the local link works.
			SetGameServerPlayerActivity(true);

			CancelInvoke("_HandlerNoOpponentPingResponse");
			CancelInvoke("_HandlerNoGameServerOpponentActivity");
			// Each opponent action pushes the 20-second silence check further back.
			Invoke("_HandlerNoGameServerOpponentActivity", MAX_TIME_WITHOUT_NET_ACTION);
		}

        if(_isOpponentOnGameServerActive != _isGameServerOpponentActivity)
        {
			Debug.Log("GameServerPlayersActivity::SetGameServerOpponentActivity [state] = " + _isOpponentOnGameServerActive);

            _isGameServerOpponentActivity = _isOpponentOnGameServerActive;
			
			_DispatchEvent(EVENT_CHANGE_GAME_SERVER_OPPONENT_ACTIVITY, new GameEvent(_isOpponentOnGameServerActive));
			
			if(!_isOpponentOnGameServerActive)
			{
				_StopDetectGameServerActivity();
			}

            return;
		} 
		
		_isGameServerOpponentActivity = _isOpponentOnGameServerActive;
    }

	private void _StopDetectGameServerActivity()
	{
		Debug.Log("GameServerPlayersActivity::_StopDetectGameServerActivity");
		// Muting dispatch keeps later state changes silent until StartDetectGameServerActivity
		// runs.
		_SetDispatchAllow(false);
		CancelInvoke("_HandlerNoOpponentPingResponse");
		CancelInvoke("_HandlerNoGameServerOpponentActivity");
		CancelInvoke("_HandlerNoGameServerOpponentActivity");
	}

	public void StartDetectGameServerActivity()
	{
		// Both flags are forced true first, so the Set calls below see no change and emit nothing;
		// they only re-arm the timer. Dispatch is re-enabled last.
		_isGameServerPlayerActivity   = true;
        _isGameServerOpponentActivity = true;
		
		SetGameServerPlayerActivity(true);
		SetGameServerOpponentActivity(true);

		_SetDispatchAllow(true);
	}

	//----------------------------------------------
	// DISPATCH EVENT
	//----------------------------------------------
	private void _DispatchEvent(string type, GameEvent evt)
	{
		if(!_isDispatchAllow) return;
		Dispatch(type, evt);
	}

	private bool _IsAllowDispatch()
	{
		return _isDispatchAllow;
	}

	private void _SetDispatchAllow(bool state)
	{
		_isDispatchAllow = state;
	}
}
