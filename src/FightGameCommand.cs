using UnityEngine;
using System.Collections;

/// <summary>
/// The server's answer to the fight request: the room the player has been put in, either a new one
/// that waits for an opponent or one where an opponent already waits. The room id is kept for the
/// reconnect and history requests.
/// </summary>
public class FightGameCommand : GameCommand
{
    public FightGameCommand (System.Collections.IDictionary packet, OnlinePlayerController controller) : base(controller, packet)
    {
        PlayerPrefs.SetString("idRoom", packet["id_room"].ToString());
    }
}
