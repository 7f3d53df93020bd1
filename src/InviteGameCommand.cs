using UnityEngine;
using System.Collections;

/// <summary>
/// The server's answer to a social-mode fight request when the friend is not there yet: a room has
/// been made and the friend has been invited to it. The room id is kept as for a fight; the player
/// then waits for the friend to join.
/// </summary>
public class InviteGameCommand : GameCommand
{
    public InviteGameCommand (System.Collections.IDictionary packet, OnlinePlayerController controller) : base(controller, packet)
    {
        PlayerPrefs.SetString("idRoom", packet["id_room"].ToString());
    }
}
