/*
 * Fills the shop's magic item views and updates them as purchases progress. OnStart subscribes to
 * ShopController events. The on_get_merchendize_item event supplies a view and its Product, which
 * are written into the view's children, picked by sibling index: description, price, icon, name,
 * bought count, and the product for the buy and get buttons. Purchase events carry the item view
 * as their target. That view is stored in _buyedItem and used to show or hide its LoadingAnimation
 * child. A completed buy also refreshes the count label from user storage.
 */
using UnityEngine;
using Product = Norveren.Cloud.Shop.Product;
using Norveren.Event;

public class MagicViewComponent : Norveren.SceneComponent {
	/// <summary>
	/// MAGIC_NAME and MAGIC_COST share index 1; the cost label is instead reached as child 1 of the
	/// buy button.
	/// </summary>
	private const int MAGIC_NAME = 1;
	private const int MAGIC_COST = 1;
	private const int MAGIC_ICON = 2;
	private const int MAGIC_DESCRIPTION = 3;
	private const int BUY_BUTTON = 4;
	private const int GET_BUTTON = 8;
	private const int BUY_COUNT = 5;
	private const int COUNT_LABEL_OF_BUYED_ITEMS = 6;
	/// <summary>
	/// The distance the buy button moves down when the get button is hidden.
	/// </summary>
	private const int OFFSET_PAID_CONTENT_BUY_BUTTON = 15;

	private const int DURATION_IMMEDIATE = 0;
	private const float DURATION = 0.3f;
	private const float DURATION_ONE_SEC = 1f;
	private const float DURATION_TWO_SEC = 2f;

	private const int ALPHA_NOT_VISIBLE = 0;
	private const int ALPHA_VISIBLE = 1;

	private const string BUYED_ITEM_COUNT = "x";
	private const string REAL_CURRENCY = "$";
	private const int HIDE_DESCRIPTION_BUYBUTTON = 3;
	private const string GAME_CURRENCY = " coins";

	private ShopController _controller;

	private GameObject _buyedItem;
	private UserStorageComponent _userSrorage;

	public override void OnStart (){
		_userSrorage = UserStorageComponent.GetInstance ();
		_controller = (ShopController)Norveren.SceneController.GetInstance ();

		_controller.AddListener ("on_get_merchendize_item", _OnGetMerchendizeItem);
		_controller.AddListener ("on_accept_buy_shop", _OnAcceptBuy);
		_controller.AddListener ("on_buy_shop", OnBuyCompleted);
		_controller.AddListener ("on_unavaliable_for_buy_shop", _OnUnavaliableForBuy);
		_controller.AddListener ("on_real_buy_shop", _OnRealBuyCompleted);
		_controller.AddListener ("on_real_buy_canceled_shop", _OnRealBuyCanceled);
		_controller.AddListener ("on_unexepted_market_error", _OnUnexeptedMarketError);
		
		Debug.Log (_controller);
	}

	private void _ShowBuyPreloader(){
		_buyedItem.transform.Find("LoadingAnimation").gameObject.SetActive(true);
	}

	private void _HideBuyPreloader(){
		_buyedItem.transform.Find("LoadingAnimation").gameObject.SetActive(false);
	}

	private void _OnRealBuyCanceled(GameEvent evt){
		_buyedItem = (GameObject)evt.Target;
		_HideBuyPreloader ();
	}

	private void _OnRealBuyCompleted(GameEvent evt){
		_buyedItem = (GameObject)evt.Target;
		_HideBuyPreloader ();
	}

	private void _OnUnexeptedMarketError(GameEvent evt){
		// This handler does not read the event target, so it acts on the view stored by the
		// previous purchase event.
		_HideBuyPreloader ();
	}

	private void _OnUnavaliableForBuy(GameEvent evt){
		_buyedItem = (GameObject)evt.Target;
		_HideBuyPreloader ();
	}

	/// <summary>
	/// This is the only handler that shows the preloader; every other purchase handler hides it.
	/// </summary>
	private void _OnAcceptBuy(GameEvent evt){
		_buyedItem = (GameObject)evt.Target;
		_ShowBuyPreloader ();
	}

	// При удачной покупке оружия или маргии
	private void OnBuyCompleted(GameEvent evt){
		_buyedItem = (GameObject)evt.Target;

		_HideBuyPreloader ();

		UILabel merchendizeBuyCount = _buyedItem.transform.GetChild(COUNT_LABEL_OF_BUYED_ITEMS).gameObject.GetComponent<UILabel>();

		// The view's GameObject name serves as the storage key here, whereas the initial fill
		// looks up product.obj.
		string count = _userSrorage.GetProduct(_buyedItem.name).count.ToString();
		
		merchendizeBuyCount.text = count;
	}

	private void _OnGetMerchendizeItem (GameEvent evt){
		// The target is an object array holding the item view at index 0 and its Product at index
		// 1.
		var parameters = (object[])evt.Target;

		var magicItemPrefab = ((GameObject)parameters [0]);
		Product productInfo = (Product)parameters [1];

		_InitializeMagicCommonElements(magicItemPrefab, productInfo);
	}

	private void _InitializeMagicCommonElements(GameObject magicItemPrefab, Product product){
		// Описание маргии.
		UILabel magicDescriptionLabel = magicItemPrefab.transform.GetChild (MAGIC_DESCRIPTION).gameObject.GetComponent<UILabel> ();
		magicDescriptionLabel.text = product.description;

		// Стоимость маргии.
		UILabel magicCostLabel = magicItemPrefab.transform.GetChild (BUY_BUTTON).GetChild (1).gameObject.GetComponent<UILabel>();

		UILabel buyCountLabel;

		Transform buyButton = magicItemPrefab.transform.GetChild (BUY_BUTTON);
		// Устанавливаем Requert на кнопку покупки
		buyButton.GetComponent<ButtonListenerGetProductRequest> ().SetProduct (product);

		Transform getButton = magicItemPrefab.transform.GetChild (GET_BUTTON);
		getButton.GetComponent<ButtonListenerGetProductRequest> ().SetProduct (product);


		// Количество покупок
		buyCountLabel = magicItemPrefab.transform.GetChild (COUNT_LABEL_OF_BUYED_ITEMS).gameObject.GetComponent<UILabel> ();

		var productFromCart = UserStorageComponent.GetInstance ().GetProduct (product.obj);
		// When the product is not in storage, the count label keeps its existing text.
		if (productFromCart != null) {
			buyCountLabel.text = productFromCart.count.ToString ();
		}

		// Paid content hides the get button and the count, and is priced from need["gold"] with a
		// "$" suffix. Other products show need["money"] truncated to int with " coins"; for
		// example, 120.0 gives "120 coins".
		if (_IsProductPaidContentCategory (product)) {
			_DisableGetButton(buyButton, getButton);

			// Скроем количество покупок для платного контента	
			buyCountLabel.gameObject.SetActive (false);
			magicCostLabel.text = product.need ["gold"].ToString () + REAL_CURRENCY;
		} else {
			magicCostLabel.text = ((int)System.Convert.ToDecimal (product.need ["money"])).ToString() + GAME_CURRENCY;
		}

		// Устанавливаем правильную иконку
		magicItemPrefab.transform.GetChild (MAGIC_ICON).gameObject.GetComponent<UISprite> ().spriteName = product.title.ToLower() + "_icon";

		// Имя магии.
		UILabel magicNameLabel = magicItemPrefab.transform.GetChild (MAGIC_NAME).gameObject.GetComponent<UILabel> ();

		string magicName = product.title;

		// Only the label shows "Lightning"; the icon still uses the "Flash" title.
		if (product.title == "Flash") {
			magicName = "Lightning";
		}
		magicNameLabel.text = magicName;
	}

	private void _DisableGetButton (Transform buyButton, Transform getButton) {
		getButton.gameObject.SetActive (false);
		// The offset is added to the current local position, so each call moves the button another
		// 15 units down.
		buyButton.transform.localPosition += Vector3.down * OFFSET_PAID_CONTENT_BUY_BUTTON;
	}

	private bool _IsProductPaidContentCategory(Product product){
		return product.category == "paid_content";
	}
}
