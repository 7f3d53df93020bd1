using System;
using UnityEngine;

/// <summary>
/// The push service of this build: there is no push network, so a message arrives only when
/// something calls DeliverMessage. Register completes at once with a registration id made from
/// this device's id; since a real registration answers later, a handler added to OnRegister after
/// Register() is called with that id as soon as it is added.
/// </summary>
public class AndroidPushMessagesImplementor : IPushMessagesImplementor
{
	private const string REGISTRATION_ID_PREFIX = "push-";

	private static AndroidPushMessagesImplementor _current;
	private static string _launchMessage;

	private string _message;
	private string _registrationId;
	private Action<string> _onRegister;

	public event Action<string> OnMessage;
	public event Action<string> OnUnregister;

	public event Action<string> OnRegister
	{
		add
		{
			_onRegister += value;
			if (_registrationId != null)
			{
				value(_registrationId);
			}
		}
		remove
		{
			_onRegister -= value;
		}
	}

	public AndroidPushMessagesImplementor()
	{
		_message = _launchMessage;
		_launchMessage = null;
		_current = this;
	}

	public string Message
	{
		get { return _message; }
	}

	public void Register()
	{
		_registrationId = REGISTRATION_ID_PREFIX + SystemInfo.deviceUniqueIdentifier;
		if (_onRegister != null)
		{
			_onRegister(_registrationId);
		}
	}

	/// <summary>
	/// Delivers a push message (the JSON text a push carries). With a service running it becomes
	/// its Message and goes to OnMessage; before that, it is kept as the message the app is
	/// started with, which the next service created holds as its Message.
	/// </summary>
	public static void DeliverMessage(string message)
	{
		if (_current == null)
		{
			_launchMessage = message;
			return;
		}
		_current._message = message;
		if (_current.OnMessage != null)
		{
			_current.OnMessage(message);
		}
	}
}
