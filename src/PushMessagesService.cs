/*
 * Lazily created singleton that links a platform push-message implementor to the cloud user's
 * device record. Creation subscribes invite handling to incoming messages, handles any message the
 * implementor already holds and waits for the cloud user to initialise. Once a user exists,
 * registration with the implementor yields an id, which is registered as a Device for that user,
 * replacing the device of a previous user. Invite messages become a request for the world's invite
 * service.
 */
using System.Collections.Generic;
using Norveren.Event;
using UnityEngine;
using Game;
using Norveren.Cloud;
using Norveren.Cloud.User;
using MiniJSON;


public class PushMessagesService
{
    private const string TYPE_INVITE = "invite";
    private static PushMessagesService _instance;
    private string _cloudId = string.Empty;
    private IPushMessagesImplementor _implements;
    private Device _device;
    private User _user;
    private string _registrationId;
    private bool _isRegisteredOnImplement;
    private Dictionary<string, object> _request;

    private PushMessagesService(IPushMessagesImplementor implements)
    {
        _request = new Dictionary<string, object>();
        _implements = implements;
    }

    private static IPushMessagesImplementor GetImplements()
    {
        return new AndroidPushMessagesImplementor();
    }

    /// <summary>
    /// If GetImplements returns null, the instance is still cached but never hooks messages or user
    /// init.
    /// </summary>
    public static PushMessagesService GetInstance()
    {
        if (_instance == null)
        {
            _instance = new PushMessagesService(GetImplements());
            if (_instance._implements == null)
            {
                return _instance;
            }
            _instance._implements.OnMessage += _instance._HandlerInvite;
            _instance._HandlerInvite(_instance._implements.Message);
            GameUser.GetInstanse().AddListener("on_cloud_user_init", _instance._OnCloudUserInit);
            return _instance;
        }
        return _instance;
    }

    public void Register()
    {
        if (_instance._implements == null)
        {
            return;
        }
        _implements.Register();
        _implements.OnRegister += _OnRegisterImplement;
        _implements.OnUnregister += _OnUnregisterImplement;
    }

    public void Unregister()
    {
        _device.UnRegister(_registrationId, _OnUnRegisterDevice);
    }

    private void _OnUnregisterImplement(string message)
    {
        Debug.Log("_OnUnregisterImplement");
    }

    /// <summary>
    /// Expects the callback object to be a dictionary with a boolean status entry.
    /// </summary>
    private void _OnUnRegisterDevice(object obj)
    {
        Debug.Log("[DEVICE UNREGISTERED]");
        Dictionary<string, object> data = (Dictionary<string, object>)obj;
        if((bool)data["status"])
        {
            Debug.Log("Unregisterer [SUCCESS]");
            return;
        }
        Debug.Log("Unregisterer [Error]");
    }

    /// <summary>
    /// A null target is ignored. When the implementor has already returned an id, the device is
    /// re-registered for the new user right away instead of registering with the implementor again.
    /// </summary>
    private void _OnCloudUserInit(GameEvent evt)
    {
        if(evt.Target == null)
        {
            return;
        }
        _user = (User)evt.Target;
        if (_isRegisteredOnImplement)
        {
             _OnRegisterImplement(_registrationId);
            return;
        }
        Register();
    }

    /// <summary>
    /// When a device exists for a different cloud id, it is unregistered first; then _cloudId and
    /// _device are replaced for the current user.
    /// </summary>
    private void _OnRegisterImplement(string registerId)
    {
        _isRegisteredOnImplement = true;
        _registrationId = registerId;
        Debug.Log("_OnRegisterImpl : "+registerId);
        if (_device != null && _cloudId != _user.GetId()) {
            Unregister();
        }
        Debug.Log("[DEVICE REGISTER]");
		_cloudId = _user.GetId();
        _device = new Device(_user);
        _device.Register(_registrationId, OnDeviceRegisterer, true);
    }

    private void OnDeviceRegisterer(object obj)
    {
        Dictionary<string, object> data = (Dictionary<string, object>)obj;
        if (data.ContainsKey("id"))
        {
            Debug.Log("Cloud Device Register Succesfull");
        }
    }

    /// <summary>
    /// Only JSON objects whose type equals invite are handled, and such messages must carry code,
    /// name and id_user or the dictionary indexer throws. The same _request dictionary is cleared
    /// and refilled for each invite, so the invite service always receives one shared object.
    /// </summary>
    private void _HandlerInvite(string message)
    {
        Debug.Log("PushMessagesService::_HandlerInvite [Msg = "+message+"]");
        if (message == null)
        {
            return;
        }
        Dictionary<string, object> data = new Dictionary<string, object>();
        data = (Dictionary<string, object>)Json.Deserialize(message);
        if (!data.ContainsKey("type"))
        {
            return;
        }
        if (!data ["type"].ToString ().Equals (TYPE_INVITE)) {
			return;
		}
		_request.Clear ();
		_request.Add ("id_social_friend",  data ["code"].ToString ());
        _request.Add("name", data["name"].ToString());
        _request.Add("from", data["id_user"].ToString());
        _request.Add("to", "100");
        World.FriendCloudId = data["id_user"].ToString();
        World.GetInstance().GetInviteServiceInstance().OnInviteRequest(_request);
    }
}
