/*
 * Abstract socket contract for scene components: connect to a host and port, close, send string
 * messages and report whether the connection is active.
 */
using UnityEngine;
using Norveren;
using Norveren.Event;
 
public abstract class GameSocket : SceneComponent 
{
	public const string EVENT_ON_INCOMING_MESSAGE = "on_incoming_message";
	public const string EVENT_CONNECTION_ESTABLISHED = "on_connection_established";

	public abstract void Connect(string hostURL, int port);
	
	public abstract void CloseConnection();

	public abstract void Send(string message);

	public abstract bool IsConnectionActive();
}
