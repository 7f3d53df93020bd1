/*
 * Drives shop purchases as chains of one-shot event listeners on the shop and on user storage. An
 * in-game purchase runs: confirm dialog, storage item update, shop Buy, purchase success, item
 * synchronisation and finally EVENT_ON_BUY_COMPLETED. When the shop reports that a buy is not
 * possible, a second dialog offers a real-money coin purchase through RealPurchase. On success,
 * that purchase rewards the first coins product and refreshes money before
 * EVENT_ON_REAL_BUY_COMPLETED. The product being bought and the coins product are kept in fields
 * between these steps.
 */
using Product = Norveren.Cloud.Shop.Product;
using Norveren.Cloud.User;
using Norveren.Event;
using Game;
using Game.UI;
using UnityEngine;

public class ShopModule : EventDispatcher
{
    public const float MAXIMUM_TIME_FOR_SUCCESS_BUY = 10f;
    public const string EVENT_ON_BUY_COMPLETED = "shop_module_on_buy";
    public const string EVENT_ON_REAL_BUY_COMPLETED = "shop_module_on_real_buy_completed";
    public const string EVENT_ON_ACCEPT_BUY = "shop_module_on_accept_buy";
    public const string EVENT_ON_ACCEPT_REAL_BUY = "on_accept_real_buy";
    public const string EVENT_ON_UNSUCCESS_BUY = "shop_module_on_unaccept_buy";

    private Shop _shop;
    private Dialog _buyDialog;
    private Product _currentBuyProduct;
    private Product _buyedCoins;
    private UserStorageComponent _userStorage;
    private Dialog _dialogRealBuy;
    private Product _realCoins;

    /// <summary>
    /// The first on_get_merchendize_list reply, for the shop's own type, only triggers a second
    /// request for coins; the handler swap makes that second reply land in _OnGetCoinsList.
    /// </summary>
    public ShopModule(UserStorageComponent userStorage, Shop shop)
    {
        _shop = shop;
        _userStorage = userStorage;
        _shop.AddListener("no_avaliable_buy", _HandlerUnAvaliableForBuy);
        _shop.AddListener("on_get_merchendize_list", _OnGetMerchendizeList);
        _shop.GetMerchendizeList(_shop.GetTypeThings());
    }

    /// <summary>
    /// A dialog left from an earlier call is destroyed first and _currentBuyProduct is overwritten,
    /// so only the latest product can be confirmed.
    /// </summary>
    public void BuyThing(Product productObj)
    {
        if (_buyDialog != null)
        {
            Object.Destroy(_buyDialog.gameObject);
        }
        _buyDialog = Dialog.CreateInstance("Exit");
        string text = World.GetLang("Want to buy?");
        _buyDialog.SetText(text);
        _currentBuyProduct = productObj;
        _buyDialog.AddListener("on_click_yes", _OnClickYes);
    }

    private void _OnGetMerchendizeList(GameEvent evt)
    {
        _shop.RemoveListener("on_get_merchendize_list", _OnGetMerchendizeList);
        _shop.AddListener("on_get_merchendize_list", _OnGetCoinsList);
        _shop.GetMerchendizeList("coins");
    }

    private void _OnGetCoinsList(GameEvent evt)
    {
        var merchendizeList = (System.Collections.Generic.List<Product>) evt.Target;
        // Only the first coins product is kept, and every real purchase uses it; it stays null
        // until this reply arrives.
        _realCoins = merchendizeList [0];
    }

    private void _RealBuy(Product product, int count)
    {
        RealPurchase realPurchase = RealPurchase.GetRealPurchaseComponent();
        realPurchase.AddListener(RealPurchase.EVENT_ON_SUCCESS_REAL_BUY,OnSuccessRealPurchase);
        var productId = product.obj;
        realPurchase.BuyItem(productId);
        _buyedCoins = product;
    }

    private void _HandlerUnAvaliableForBuy(GameEvent evt)
    {
        Dispatch(EVENT_ON_UNSUCCESS_BUY, new GameEvent());
        if (_dialogRealBuy != null)
            {
                Object.Destroy(_dialogRealBuy.gameObject);
            }

        // The shop's message plus the question is localised as one key.
        string text = evt.Target.ToString();
        text += "Do you want to buy coins?";
        text = World.GetLang(text);
        _dialogRealBuy = Dialog.CreateInstance("Exit");
        _dialogRealBuy.SetText(text);
        _dialogRealBuy.AddListener("on_click_yes", _OnAcceptRealBuy);
    }

    /// <summary>
    /// Swapping listeners makes the next on_update_item event start the real purchase instead of
    /// calling _shop.Buy for the pending item.
    /// </summary>
    private void _OnAcceptRealBuy(GameEvent evt)
    {
        Dispatch(EVENT_ON_ACCEPT_REAL_BUY, new GameEvent());
        _userStorage.RemoveListener("on_update_item", _OnUpdateItem);
        _userStorage.AddListener("on_update_item", _OnUpdateMoney);
        _userStorage.UpdateMoney();
        Object.Destroy(_dialogRealBuy.gameObject);
    }

    private void _OnUpdateMoney(GameEvent evt)
    {
        _userStorage.RemoveListener("on_update_item", _OnUpdateMoney);
        _RealBuy(_realCoins, 0);
    }

    /// <summary>
    /// Storage is updated before the shop Buy runs; _OnUpdateItem removes itself and then buys
    /// _currentBuyProduct.obj.
    /// </summary>
    private void _OnClickYes(GameEvent evt)
    {
        Dispatch(EVENT_ON_ACCEPT_BUY, new GameEvent(_currentBuyProduct));
        Object.Destroy(_buyDialog.gameObject);
        _shop.AddListener("on_purches_success", OnPurchaseSuccess);
        _userStorage.AddListener("on_update_item", _OnUpdateItem);
        _userStorage.UpdateItem(_currentBuyProduct);
    }

    private void _OnUpdateItem(GameEvent evt)
    {
        _userStorage.RemoveListener("on_update_item", _OnUpdateItem);
        _shop.Buy(_currentBuyProduct.obj);
    }

    private void OnPurchaseSuccess(GameEvent evt)
    {
        _userStorage.AddListener("on_synchronize_item", _OnSynchronizeBuyedItem);
        _userStorage.SynchronizeItem(_currentBuyProduct);
    }

    private void _OnSynchronizeBuyedItem(GameEvent evt)
    {
        _userStorage.RemoveListener("on_synchronize_item", _OnSynchronizeBuyedItem);
        GameEvent ev = new GameEvent(_currentBuyProduct);
        Dispatch(EVENT_ON_BUY_COMPLETED, ev);
    }

    /// <summary>
    /// Grants _realCoins through the inventory, then refreshes money and reports completion once
    /// storage answers.
    /// </summary>
    private void OnSuccessRealPurchase(GameEvent evnt)
    {
        _shop.GetInventory().DoReward(_realCoins);
        _userStorage.AddListener("on_update_item", _OnUpdateBuyedMoney);
        _userStorage.UpdateMoney();
    }

    private void _OnUpdateBuyedMoney(GameEvent evt)
    {
        _userStorage.RemoveListener("on_update_item", _OnUpdateBuyedMoney);
        Dispatch(EVENT_ON_REAL_BUY_COMPLETED, new GameEvent());
    }
}
