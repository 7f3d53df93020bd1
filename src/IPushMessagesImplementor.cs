using System;

/// <summary>
/// A platform's push-notification service: it registers this device for pushes and hands over
/// the messages that arrive. Message is the one the app was started with (null if none).
/// </summary>
public interface IPushMessagesImplementor
{
	string Message { get; }

	event Action<string> OnMessage;

	event Action<string> OnRegister;

	event Action<string> OnUnregister;

	void Register();
}
