using Norveren.Event;
#if UNITY_ANDROID
	using Norveren;
#endif

public abstract class RealPurchase : EventDispatcher
{
	public const string EVENT_ON_SUCCESS_REAL_BUY = "on_success_real_buy";
	public const string EVENT_ON_CANCELED_REAL_BUY = "on_canceled_real_buy";
	public const string EVENT_NOT_SUPPORTED = "on_not_supported";

	public abstract void BuyItem(string productIdID);

	public static RealPurchase GetRealPurchaseComponent()
	{
		return new GooglePurchase();
	}
}
