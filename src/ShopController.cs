/*
 * Runs the shop scene. After an internet check and a user lookup, it loads the "magic" product
 * list and then the "coins" list from ShopMagic, adds one list item per product to the draggable
 * grid, and dispatches each item with its product. A buy click opens a confirm dialog. On "yes",
 * paid_content products go to RealPurchase and all others go to ShopMagic.Buy. _isAvaliableBuy
 * blocks further buys until a success, cancel, unsupported, unavailable or timeout handler clears
 * it. Watching an ad video grants one unit through a UserStorageComponent update-then-synchronize
 * chain instead of a purchase.
 */
using System.Collections.Generic;
using UnityEngine;
using Norveren;
using Norveren.Event;
using Game;
using Game.UI;
using Game.Inventory;
using Norveren.Cloud.User;
using Product = Norveren.Cloud.Shop.Product;
public class ShopController : Game.SceneController {
	const string PREFAB_PATH_MAGIC_LIST_ITEM="Prefabs/MagicListItem";
	public const string UNEXPECTED_ERROR_IN_STORE="Could not connect to market. Please try again later";
	public const string EVENT_ON_BUY_COMPLETED="on_buy_shop";
	public const string EVENT_ON_REAL_BUY_COMPLETED="on_real_buy_shop";
	public const string EVENT_ON_REAL_BUY_CANCELED="on_real_buy_canceled_shop";
	public const string EVENT_ON_GET_MERCHENDIZE_ITEM="on_get_merchendize_item";
	public const string EVENT_ON_ACCEPT_BUY="on_accept_buy_shop";
	public const string EVENT_ON_UNAVALIABLE_FOR_BUY="on_unavaliable_for_buy_shop";
	public const string EVENT_ON_UNEXPECTED_MARKET_ERROR="on_unexepted_market_error";
	/// <summary>
	/// World-space y given to each new list item before it is parented into the grid.
	/// </summary>
	private const int INSTANTIANE_SHOP_PREFAB_OFFSET=500;
	/// <summary>
	/// Units of the product added per fully watched ad video.
	/// </summary>
	private const int DEFAULT_ADVERTISING_REWARD=1;
	private ShopMagic _shopMagic;
	/// <summary>
	/// Seconds a started purchase may stay unresolved before the timeout handler reports a market
	/// error and unlocks buying.
	/// </summary>
	private float TIME_TO_CHECK_SUCCESS_BUY=8;
	private Dialog _notInternetDialog;
	/// <summary>
	/// Buy lock: set false when a purchase starts and set true again by every purchase outcome
	/// handler and by the timeout, so only one purchase runs at a time.
	/// </summary>
	private bool _isAvaliableBuy=true;
	[SerializeField]
	private GameObject _dragablePanel;
	private UserStorageComponent _userStorage;
	private Dialog _buyDialog;
	private Product _currentBuyProduct;
	private GameObject _buyedItem;
	private Norveren.Social.SocialComponent _socialComponent;
	private Product _buyedProductGoogle;
	private InternetServiceComponent _internetService;
	private RealPurchase _realPurchase;
	private AdColonyAdvertising.AdColonyComponent _adColonyComponent;
	private Product _productByAdvertising;
	private GameObject _gameObjectProductByAdvertising;
	/// <summary>
	/// The preloader stays up until the product lists arrive or the no-internet dialog takes over;
	/// the listener is registered before CheckInternet so a synchronous result is not missed.
	/// </summary>
	protected override void OnInit() {
		base.OnInit();
		ShowPreloader();
		_internetService=InternetServiceComponent.GetInstance();
		_userStorage=UserStorageComponent.GetInstance();
		_internetService.AddListener("on_internet_state_completed",_OnCheckInternet);
		_internetService.CheckInternet();
	}
	protected override void OnStart() {
		base.OnStart();
		InitializeMoneyIndicator(moneyIndicator);
		_InitializeAdColonyComponent();
	}
	/// <summary>
	/// Without a ShopAdColonyComponent in the children, the ad events are never wired, and the ad
	/// button returns after logging.
	/// </summary>
	private void _InitializeAdColonyComponent() {
		_adColonyComponent=GetComponentInChildren<ShopAdColonyComponent>();
		if(!_IsAdColonyComponentExist()) {
			return;
		}
		_adColonyComponent.AddListener("on_ads_finished_success",_OnAdsFinishedSuccess);
		_adColonyComponent.AddListener("on_ads_failed",_OnAdsFailed);
		_adColonyComponent.AddListener("on_ads_dont_available",_OnVideoDontAvailable);
	}
	/// <summary>
	/// The event target carries a bool; false shows the no-internet dialog, true starts loading the
	/// shop.
	/// </summary>
	private void _OnCheckInternet(GameEvent evt) {
		bool isCheckComplate=(bool)evt.Target;
		if(!isCheckComplate) {
			_HandlerNoInternet();
			return;
		}
		_Initialize();
	}
	private bool _IsAdColonyComponentExist() {
		if(_adColonyComponent==null) {
			Debug.LogError("ShopControllet::_InitializeAdColonyAdvertisingComponent [AdColony Advertising Component is missing on scene]");
			return false;
		}
		return true;
	}
	/// <summary>
	/// Also removes the ad reward chain listeners, since that chain may still be waiting on
	/// UserStorageComponent when the scene closes.
	/// </summary>
	private void OnDestroy() {
		base.OnDestroy();
		_internetService.RemoveListener("on_internet_state_completed",_OnCheckInternet);
		_userStorage.RemoveListener("on_update_item",_OnUpdateItemGetByAdvertising);
		_userStorage.RemoveListener("on_synchronize_item",_OnSynchronizeItemGetByAdvertising);
	}
	/// <summary>
	/// Reuses the dialog on later failed checks by only resetting its text and showing it; only the
	/// first call creates it and wires the exit and settings buttons.
	/// </summary>
	private void _HandlerNoInternet() {
		HidePreloader();
		if(_notInternetDialog!=null) {
			_notInternetDialog.SetText(World.GetLang("Sorry, shop works \n only with internet"));
			_notInternetDialog.ShowDialogWithScaling();
			return;
		}
		_notInternetDialog=Dialog.CreateInstance("NotInternet");
		_notInternetDialog.SetText(World.GetLang("Sorry, shop works \n only with internet"));
		_notInternetDialog.AddListener("on_click_exit_imternet_dialog",_OnClickExitButton);
		_notInternetDialog.AddListener("on_click_settings",_OnClickSettingsButton);
	}
	/// <summary>
	/// Needs a user for ShopMagic; with none it shows an error and loads nothing.
	/// </summary>
	private void _Initialize() {
		if(_userStorage.GetUser()==null) {
			ShowError(World.GetLang("No connect"));
			return;
		}
		_shopMagic=new ShopMagic(_userStorage.GetUser());
		_shopMagic.AddListener("no_avaliable_buy",_HandlerNoAvaliableBuy);
		_shopMagic.AddListener("on_get_merchendize_list",_OnGetMerchendizeList);
		_shopMagic.GetMerchendizeList(ShopMagic.TYPE_THINGS);
	}
	private void _HandlerNoAvaliableBuy(GameEvent evt) {
		_isAvaliableBuy=true;
		string errorMessage=evt.Target.ToString();
		ShowError(errorMessage);
		Dispatch(EVENT_ON_UNAVALIABLE_FOR_BUY,new GameEvent(_buyedItem));
	}
	/// <summary>
	/// Runs once for the "magic" list. It then swaps itself for _OnGetCoinsList on the same event,
	/// so the coins list is requested only after the magic items are built and is handled by a
	/// different method.
	/// </summary>
	private void _OnGetMerchendizeList(GameEvent evt) {
		List<Product> things=(List<Product>)evt.Target;
		_HandlerMerchendizeList(things);
		_shopMagic.RemoveListener("on_get_merchendize_list",_OnGetMerchendizeList);
		_shopMagic.AddListener("on_get_merchendize_list",_OnGetCoinsList);
		_shopMagic.GetMerchendizeList(ShopMagic.TYPE_THINGS_COINS);
	}
	private void _OnGetCoinsList(GameEvent evt) {
		List<Product> things=(List<Product>)evt.Target;
		_HandlerMerchendizeList(things);
	}
	/// <summary>
	/// For each product, places a new prefab item under the grid, flags the UIGrid to re-layout,
	/// and dispatches an object[] {item, product} for the item to fill itself in. The preloader is
	/// hidden after one second even when the list is empty.
	/// </summary>
	private void _HandlerMerchendizeList(List<Product> things) {
		foreach(Product product in things) {
			GameObject merchendizeItem=(GameObject)Instantiate(Resources.Load(PREFAB_PATH_MAGIC_LIST_ITEM));
			merchendizeItem.transform.position=new Vector3(0,INSTANTIANE_SHOP_PREFAB_OFFSET,0);
			merchendizeItem.transform.parent=_dragablePanel.transform;
			merchendizeItem.transform.localPosition=_dragablePanel.transform.localPosition;
			_dragablePanel.GetComponent<UIGrid>().repositionNow=true;
			object[] _eventObject=new object[2]{merchendizeItem,product};
			GameEvent _event=new GameEvent();
			_event.Target=_eventObject;
			Dispatch(EVENT_ON_GET_MERCHENDIZE_ITEM,_event);
		}
		HidePreloaderWithDelay(1f);
	}
	public void OnClickReturnButton() {
		ShowPreloader();
		LoadScene("Main");
	}
	private void _OnClickSettingsButton(GameEvent evt) {
		Settings();
	}
	private void _OnClickExitButton(GameEvent evt) {
		ShowPreloader();
		LoadScene("Main");
	}
	/// <summary>
	/// While a dialog is still held, a repeat click only swaps the product to buy and skips the
	/// rename. Otherwise it builds the dialog, and the item is named after the product's obj.
	/// </summary>
	public void OnClickBuyButton(Product productObj,GameObject buyObject) {
		if(!_isAvaliableBuy) {
			return;
		}
		if(!_IsParamsFromButtonValid(productObj,buyObject)) {
			return;
		}
		_buyedItem=buyObject;
		if(_buyDialog!=null) {
			_currentBuyProduct=productObj;
			return;
		}
		_buyDialog=Dialog.CreateInstance("Exit");
		_buyDialog.SetText("Want to buy?");
		_buyDialog.AddListener("on_click_yes",_OnClickYes);
		_buyDialog.AddListener("on_click_no",_OnClickNo);
		Dispatch(EVENT_ON_OPEN_BUY_DIALOG,new GameEvent());
		_currentBuyProduct=productObj;
		_buyedItem.name=productObj.obj;
	}
	private bool _IsParamsFromButtonValid(Product productObj,GameObject buyObject) {
		if(productObj!=null && buyObject!=null) {
			return true;
		}
		Debug.LogError("ShopController::_IsParamsFromButtonValid [Params is null]");
		return false;
	}
	/// <summary>
	/// Ads share the buy lock check but do not set it. The product and item are kept in their own
	/// fields, so an ad reward cannot overwrite the pending purchase target.
	/// </summary>
	public void OnClickGetProductByViewAdvertisingVideoButton(Product productObj,GameObject buyObject) {
		if(!_isAvaliableBuy) {
			return;
		}
		if(!_IsParamsFromButtonValid(productObj,buyObject)) {
			return;
		}
		_productByAdvertising=productObj;
		_gameObjectProductByAdvertising=buyObject;
		_gameObjectProductByAdvertising.name=_productByAdvertising.obj;
		if(!_IsAdColonyComponentExist()) {
			return;
		}
		_adColonyComponent.PlayAdvertisingVideo(false,false);
	}
	/// <summary>
	/// Restarts the 8-second timeout for this purchase, e.g. "yes" at t=0 with no outcome by t=8
	/// gives the market error. The lock is set before the buy call so outcome events raised during
	/// the call can clear it.
	/// </summary>
	private void _OnClickYes(GameEvent evt) {
		CancelInvoke("_HandlerTimeOutForSuccessPurchase");
		Invoke("_HandlerTimeOutForSuccessPurchase",TIME_TO_CHECK_SUCCESS_BUY);
		DestroyObject(_buyDialog.gameObject);
		Dispatch(EVENT_ON_ACCEPT_BUY,new GameEvent(_buyedItem));
		if(_IsPaidContent()) {
			Debug.Log(_currentBuyProduct.obj+"BUYED ");
			// Snapshot of the product being bought with real money; the success handler rewards
			// this one, not _currentBuyProduct.
			_buyedProductGoogle=_currentBuyProduct;
			_realPurchase=RealPurchase.GetRealPurchaseComponent();
			_realPurchase.AddListener("on_success_real_buy",_OnSuccessRealPurchase);
			_realPurchase.AddListener("on_canceled_real_buy",_OnCanceledRealPurchase);
			_realPurchase.AddListener("on_not_supported",_HandlerNoSupportRealPurchase);
			_isAvaliableBuy=false;
			_realPurchase.BuyItem(_currentBuyProduct.obj);
		} else {
			// Coin purchases succeed through OnPurchaseSuccess. A shortfall arrives through
			// _HandlerNoAvaliableBuy, and an unanswered purchase through the timeout.
			_shopMagic.AddListener("on_purches_success",OnPurchaseSuccess);
			_isAvaliableBuy=false;
			_shopMagic.Buy(_currentBuyProduct.obj);
		}
	}
	private void _HandlerNoSupportRealPurchase(GameEvent evt) {
		_isAvaliableBuy=true;
	}
	private void _OnClickNo(GameEvent evt) {
		Dispatch(EVENT_ON_CANCEL_BUY_DIALOG,new GameEvent());
	}
	private bool _IsPaidContent() {
		return _currentBuyProduct.category=="paid_content";
	}
	private void _OnCanceledRealPurchase(GameEvent evt) {
		_isAvaliableBuy=true;
		Norveren.SceneController.GetInstance().Dispatch(EVENT_ON_REAL_BUY_CANCELED,new GameEvent(_buyedItem));
	}
	/// <summary>
	/// Reads state from the current scene controller cast to ShopController (an
	/// InvalidCastException if another controller is current). It unlocks buying, synchronizes the
	/// bought item, dispatches the item, then refreshes the money indicator with the stored money
	/// count.
	/// </summary>
	private void OnPurchaseSuccess(GameEvent evt) {
		ShopController shopController=(ShopController)Norveren.SceneController.GetInstance();
		shopController._isAvaliableBuy=true;
		shopController._userStorage.SynchronizeItem(shopController._currentBuyProduct);
		GameEvent evnt=new GameEvent();
		evnt.Target=shopController._buyedItem;
		shopController.Dispatch(EVENT_ON_BUY_COMPLETED,evnt);
		GameEvent moneyEvt=new GameEvent(shopController._userStorage.GetMoneyCount());
		Debug.Log("money = "+shopController._userStorage.GetMoneyCount());
		shopController.moneyIndicator.OnUpdateMoney(moneyEvt);
		shopController.Dispatch(EVENT_ON_PURCHASE_SUCCESS,new GameEvent(shopController._currentBuyProduct));
	}
	/// <summary>
	/// Grants the captured product through the shop inventory and asks storage to update money
	/// before the indicator reads the count.
	/// </summary>
	private void _OnSuccessRealPurchase(GameEvent evnt) {
		_isAvaliableBuy=true;
		_shopMagic.GetInventory().DoReward(_buyedProductGoogle);
		_userStorage.UpdateMoney();
		Norveren.SceneController.GetInstance().Dispatch(EVENT_ON_REAL_BUY_COMPLETED,new GameEvent(_buyedItem));
		GameEvent moneyEvt=new GameEvent(_userStorage.GetMoneyCount());
		moneyIndicator.OnUpdateMoney(moneyEvt);
		Norveren.SceneController.GetInstance().Dispatch(EVENT_ON_REAL_PURCHASE_SUCCESS,new GameEvent(_buyedProductGoogle));
	}
	/// <summary>
	/// Losing focus cancels the pending timeout. Regaining it starts a fresh 8 seconds only while a
	/// purchase is still locked, so time away from the app does not count.
	/// </summary>
	private void OnApplicationFocus(bool focusStatus) {
		Debug.Log("ShopController::OnApplicationFocus [focusState= "+focusStatus+"]");
		if(focusStatus) {
			_EnableInvokeTimeOutForSuccessPurchase();
		} else {
			CancelInvoke("_HandlerTimeOutForSuccessPurchase");
		}
	}
	private void _EnableInvokeTimeOutForSuccessPurchase() {
		if(!_isAvaliableBuy) {
			Invoke("_HandlerTimeOutForSuccessPurchase",TIME_TO_CHECK_SUCCESS_BUY);
		}
	}
	/// <summary>
	/// Does nothing if an outcome already cleared the lock. Otherwise it drops the RealPurchase
	/// reference, shows the error, unlocks, and detaches the coin success listener.
	/// </summary>
	private void _HandlerTimeOutForSuccessPurchase() {
		if(_isAvaliableBuy) {
			return;
		}
		_realPurchase=null;
		ShowError(UNEXPECTED_ERROR_IN_STORE);
		_isAvaliableBuy=true;
		_shopMagic.RemoveListener("on_purches_success",OnPurchaseSuccess);
		Dispatch(EVENT_ON_UNEXPECTED_MARKET_ERROR,new GameEvent());
	}
	/// <summary>
	/// First step of the ad reward chain: add one unit locally, then UpdateItem.
	/// _OnUpdateItemGetByAdvertising then synchronizes, and _OnSynchronizeItemGetByAdvertising
	/// dispatches the completion with the ad's item. Each step removes its own listener so it fires
	/// once per reward.
	/// </summary>
	private void _OnAdsFinishedSuccess(GameEvent evnt) {
		_userStorage.AddProductCount(_productByAdvertising,DEFAULT_ADVERTISING_REWARD);
		_userStorage.AddListener("on_update_item",_OnUpdateItemGetByAdvertising);
		_userStorage.UpdateItem(_productByAdvertising);
	}
	private void _OnUpdateItemGetByAdvertising(GameEvent evnt) {
		_userStorage.RemoveListener("on_update_item",_OnUpdateItemGetByAdvertising);
		_userStorage.AddListener("on_synchronize_item",_OnSynchronizeItemGetByAdvertising);
		_userStorage.SynchronizeItem(_productByAdvertising);
	}
	private void _OnSynchronizeItemGetByAdvertising(GameEvent evnt) {
		_userStorage.RemoveListener("on_synchronize_item",_OnSynchronizeItemGetByAdvertising);
		Dispatch(EVENT_ON_BUY_COMPLETED,new GameEvent(_gameObjectProductByAdvertising));
	}
	private void _OnAdsFailed(GameEvent evnt) {
		ShowError(World.GetLang("Sorry, something went wrong and the view wasn't counted."));
	}
	private void _OnVideoDontAvailable(GameEvent evnt) {
		ShowError(World.GetLang("Sorry, there are no available videos at the moment. Please, try again later"));
	}
}
