/*
 * Bridges the game to the Facebook JavaScript SDK on a web page: a lazily created singleton
 * GameObject builds FB.ui calls as JavaScript strings and runs them with Application.ExternalEval.
 * For sharing and payment, the injected script calls back into Unity with SendMessage on the
 * GameObject named 'CanvasFacebook', reaching OnPostToWallCompleted or OnPurchaseCompleted with
 * 'success' or 'cancelled'. Purchase stores the caller's callback in a field that
 * OnPurchaseCompleted later invokes, so one purchase result is expected per Purchase call.
 */
using System;
using UnityEngine;
using Norveren;
using Norveren.Event;
using Assets.Libs.NorverenSDK.Social;
using Norveren.Social;

public class CanvasFacebookImplementor : SceneComponent 
{
    /// <summary>
    /// The page script sends its results to a GameObject by this exact name, so this value and the
    /// name hard-coded in the JavaScript strings must match.
    /// </summary>
    public const string NAME_GAMEOBJECT = "CanvasFacebook";
    public const string EVENT_ON_SUCCESS_REAL_BUY = "on_success_real_buy";
    public const string EVENT_ON_CANCELED_REAL_BUY = "on_canceled_real_buy";

    private FacebookComponent _facebookComponent = null;

    /// <summary>
    /// Set by Purchase and invoked by OnPurchaseCompleted; a newer Purchase call replaces the
    /// earlier callback.
    /// </summary>
    private EventCallback _callbackPurchase = null;

    //----------------------------------------------
    private static CanvasFacebookImplementor _instance = null;

    public static CanvasFacebookImplementor GetInstance ()
    {
        if(_instance != null){
            return _instance;
        }

        // Runs on the first call only; the social component from Game.World is cast to
        // FacebookComponent, so a different component type there throws InvalidCastException.
        GameObject gameObj = new GameObject(NAME_GAMEOBJECT);
        _instance = gameObj.AddComponent<CanvasFacebookImplementor>();
        _instance._facebookComponent = (FacebookComponent)Game.World.GetSocialComponentInstance();
        return _instance;
    }

    private static string _EscapeJavascript(string value)
    {
        if (string.IsNullOrEmpty(value)) {
            return "";
        }

        // Backslashes are doubled first so the backslashes added by the later replacements are not
        // doubled again; for example it's becomes it\'s and a line break becomes \n, keeping the
        // value inside the single-quoted JavaScript string.
        return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
    }

    public void SendInviteRequest(string invateMessage = "")
    {
        string javascriptStr = @"
            FB.ui({method: 'apprequests',
                   message: '" + _EscapeJavascript(invateMessage) + @"'
                  }, 
                  function(response){
                    console.log(response); 
                  }
                );";

        Application.ExternalEval(javascriptStr);
    }

    public void PostToWall(WallPost obj)
    {
        string javascriptStr = @"  
            FB.ui( {  method: 'share',
            href: '" + _EscapeJavascript(obj.Link) + @"'},
                  
            function(response)
            {
            if (response && !response.error_message) {
                console.log(UnityObject2.instances[0].getUnity());
                UnityObject2.instances[0].getUnity().SendMessage('CanvasFacebook', 'OnPostToWallCompleted', 'success');
            } else {
                UnityObject2.instances[0].getUnity().SendMessage('CanvasFacebook', 'OnPostToWallCompleted', 'cancelled');
                console.log('Error while posting.');
            }
                   
            })";

        Application.ExternalEval(javascriptStr);
    }
    

    public void OnPostToWallCompleted(string state)
    {
        if(state == "success")
        {
            Debug.Log("SUCCESS");
            _facebookComponent.EventAboutPost(true);
        }
        else{
            Debug.Log("CANCELED");
        }
    }

    public void Purchase(string product, EventCallback callback)
    {
        _callbackPurchase = callback;
        string javascriptStr = @"
            FB.ui(  { method: 'pay',
                    action: 'purchaseitem',
                    product: '" + _EscapeJavascript(product) + @"', },
                  function(response){console.log('responce ='); console.log(response);
                    if (response && !response.error_message) {     
                        UnityObject2.instances[0].getUnity().SendMessage('CanvasFacebook', 'OnPurchaseCompleted', 'success');
                    } else{
                        UnityObject2.instances[0].getUnity().SendMessage('CanvasFacebook', 'OnPurchaseCompleted', 'cancelled'); }
                  }
                 );";
        Application.ExternalEval(javascriptStr);
    }

    public void OnPurchaseCompleted(string state)
    {
        if(state == "success")
        {
            _callbackPurchase(new GameEvent(true));
        }
        else{
            _callbackPurchase(new GameEvent(false));
        }
    }
}
