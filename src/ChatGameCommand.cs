using UnityEngine;
using System.Collections;

public class ChatGameCommand : GameCommand
{
    /// <summary>
    /// Shows the opponent's chat message, which comes as the "text" of the params.
    /// </summary>
    public ChatGameCommand (System.Collections.IDictionary packet, OnlinePlayerController controller) : base(controller, packet)
    {
        IDictionary parameters = (IDictionary)packet["params"];

        controller.OnReceiveChatMessage(parameters["text"].ToString());
    }
}
