/*
 * Handles the sign-in answer. When PlayerPrefs has a "Reconnect" key, the command asks the server
 * to reconnect and ignores the packet. Otherwise, on status "200", it stores the session id and
 * sends a "fight" request that carries the player race, plus the social friend id in social mode.
 * The request is sent only while the network connection is active; otherwise nothing is sent.
 */
using UnityEngine;
using System.Collections;

public class SigninGameCommand : GameCommand 
{
    private string _playerRace;

    public SigninGameCommand (System.Collections.IDictionary packet, OnlinePlayerController controller) : base(controller, packet) 
    {
        // The race enum is cast to int and then to text, so a race value of 2 is sent as "2".
        _playerRace = ((int)Game.World.GetPlayerRace()).ToString();
        
        if (_IsReconnectMode())
        {
            controller.serverInteractor.SendReconnectRequest();
        } else {

            if (HasStatusOK(packet))
            {
                controller.sid = (string)packet["sid"];
                FindRoom(_playerRace);
            }
        }
    }

    private bool _IsReconnectMode ()
    {
        return PlayerPrefs.HasKey("Reconnect");
    }

    private bool HasStatusOK (System.Collections.IDictionary packet)
    {
        // ToString lets both a numeric 200 and the string "200" pass the check.
        return (string)packet["status"].ToString() == "200";
    }

    public void FindRoom (string race)
    {
        string plugin = controller.GetPluginName();
        IDictionary packet = CreatePacket(plugin, "fight", controller.sid);
        AddParameterToPacket(packet, "race", race);

        if (Game.World.IsSocialMode())
        {
            AddParameterToPacket(packet, "id_social_friend", Game.World.SocialFriendId);
        }

        var request = CreateRequest(packet);

        if (ConnectedNow())
        {
            controller.serverInteractor.network.Send(request);
        }
    }

    /// <summary>
    /// Builds the request shape: plugin, method, a nested "params" dictionary and the sid.
    /// AddParameterToPacket relies on "params" being that Dictionary&lt;string, object&gt;, and
    /// Dictionary.Add throws on a repeated parameter name.
    /// </summary>
    protected IDictionary CreatePacket(string pluginValue, string methodValue, string sessionIDValue)
    {
        var packet = new System.Collections.Generic.Dictionary<string, object>();
        var paramsList = new System.Collections.Generic.Dictionary<string, object>();
        packet.Add("plugin", pluginValue);
        packet.Add("method", methodValue);
        packet.Add("params", paramsList);
        packet.Add("sid", sessionIDValue);
        return packet;
    }

    private void AddParameterToPacket(IDictionary packet, string paramName, object paramValue)
    {
        var paramLists = (System.Collections.Generic.Dictionary<string, object>)packet["params"];
        paramLists.Add(paramName, paramValue);
    }

    public bool ConnectedNow()
    {
        return controller.serverInteractor.network.IsConnectionActive();
    }
}
