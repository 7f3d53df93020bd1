using UnityEngine;
using Norveren.Event;
using Game;
#if UNITY_WEBPLAYER
using Core.OpenGraph;
#endif

public class FacebookPurchase : RealPurchase
{
    #region Constant
    public const string BASE_URL_FOR_PRODUCT = "shop.example/og/";
	FacebookComponent _facebookComponent = null;
    private string _product;

    #endregion

    public override void BuyItem(string product)
    {
#if UNITY_WEBPLAYER
		_product = product;
		Logging.Debug("FacebookPurchase " + product);
		_facebookComponent = (FacebookComponent)ModuleManager.GetInstance().Get("Facebook");
		if(!_facebookComponent.IsLogin)
		{
			_facebookComponent.AddListener("api_login_success", _OnLoginSuccess);
			_facebookComponent.AddListener("api_login_error", _OnLoginError);
			_facebookComponent.Login();
			return;
		}
		Debug.LogError("user login");
		CanvasFacebookImplementor.GetInstance().Purchase(_product, OnPurchaseCompleted);
#endif
    }
	
	void _OnLoginSuccess(GameEvent evt)
	{
		_facebookComponent.RemoveListener("api_login_success", _OnLoginSuccess);
		_facebookComponent.RemoveListener("api_login_error", _OnLoginError);
        CanvasFacebookImplementor.GetInstance().Purchase(_product, OnPurchaseCompleted);
    }

    void _OnLoginError(GameEvent evt)
    {
		_facebookComponent.RemoveListener("api_login_success", _OnLoginSuccess);
		_facebookComponent.RemoveListener("api_login_error", _OnLoginError);
    }

    void OnPurchaseCompleted(GameEvent evt)
    {
        bool isBuyed = (bool)evt.Target;

        if (isBuyed)
        {
            Dispatch(EVENT_ON_SUCCESS_REAL_BUY, new GameEvent());
        }
        else
        {
            Dispatch(EVENT_ON_CANCELED_REAL_BUY, new GameEvent());
        }
    }
}
