using UnityEngine;
using System;
using System.Collections;
using System.Reflection;
using System.Collections.Generic;
using MiniJSON;
using Norveren.Event;

public class ReceiverMessageGameServer {
    private const string EMULATION_PACKET = "emulation";
    private ServerInteraction _serverInteraction;

    public ReceiverMessageGameServer(ServerInteraction serverInteraction, List<string> messages) {
        _serverInteraction = serverInteraction;
        _ProcessIncomingMessages(messages);
    }

    private void _ProcessIncomingMessages(List<string> messages) {
        if (messages.Count == 0) {
            return;
        }
        foreach (string msg in messages) {
            IDictionary packet = ((IDictionary)Json.Deserialize(msg));
            if (packet == null) { continue; }
            _HandlerServerMessage(packet);
            if(packet.Contains(EMULATION_PACKET)) { continue; }
            _serverInteraction.Dispatch("on_net_action", new GameEvent(packet));
        }
    }

    private void _HandlerServerMessage(IDictionary packet) {
        if (IsErrorNotifyMessage(packet)) {
            _HandlerErrorNotifyMessage(packet); 
        } else if (IsSystemErrorResponse(packet)) {
            _HandlerSystemErrorResponse(packet);
        } else {
            _HandlerGameMessageServerResponce(packet);
        }
    }

    private void _HandlerGameMessageServerResponce(IDictionary packet) {
        MethodInfo method = _serverInteraction.GetType().GetMethod("HandleMessageWithMethod_" + (string)packet["method"]);

        #if DEBUG
        Debug.Log((string)("ServerInteraction::HandleMessageWithMethod_" + (string)packet["method"]));
        #endif

        NetworkEvent evt = new NetworkEvent(packet);
        _serverInteraction.Dispatch("on_response_packet", evt);
        if (packet.Contains("plugin") && packet.Contains("method"))
        {
            string responseMessage = "ON_" + (string)packet["plugin"] + "_" + (string)packet["method"];
            _serverInteraction.Dispatch(responseMessage, evt);
        }

        if (method == null)
        {
			#if DEBUG
            Debug.Log((string)"ServerInteraction::ProcessIncomingMessages [NO HANDLER METHOD]");
			#endif
            return;
        }

        method.Invoke(_serverInteraction, new object[1] {packet});            
    }

    private void _HandlerSystemErrorResponse(IDictionary packet) {
        string status = Convert.ToString(packet["code"]);
        string message = Convert.ToString(packet["error"]) + ".";
        _serverInteraction.ErrorNotificationMessage(status, message);
    }

    private void _HandlerErrorNotifyMessage(IDictionary packet) {
        string status = Convert.ToString(packet["status"]);
        string message = Convert.ToString(packet["message"]) + ".";
        _serverInteraction.ErrorNotificationMessage(status, message);
    }

    public bool IsErrorNotifyMessage(IDictionary packet) {
        if (packet.Contains("status") && Convert.ToInt32(packet["status"]) >= 400) { return true; }
        return false;
    }

    public bool IsSystemErrorResponse(IDictionary packet) {
        return packet.Contains("error");
    }
}
