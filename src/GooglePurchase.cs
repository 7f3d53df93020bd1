/*
 * Turns a Soomla market purchase into this component's success or cancel events. BuyItem
 * subscribes both handlers to Soomla's store events and starts the purchase. Whichever handler
 * fires unsubscribes itself and dispatches EVENT_ON_SUCCESS_REAL_BUY with the product id, or
 * EVENT_ON_CANCELED_REAL_BUY.
 */
using System.Collections.Generic;
using Norveren;
using Norveren.Event;
using UnityEngine;

public class GooglePurchase : RealPurchase
{
    public override void BuyItem(string productId)
    {
        // Subscribed on each call. Each handler removes only itself when it fires.
        Soomla.Store.StoreEvents.OnMarketPurchase += OnSuccessPurchase;
        Soomla.Store.StoreEvents.OnMarketPurchaseCancelled += OnCanceledPurchase;

        // productId is passed as both arguments.
        Soomla.Store.SoomlaStore.BuyMarketItem(productId, productId);
    }

    private void OnCanceledPurchase(Soomla.Store.PurchasableVirtualItem obj)
    {
        Soomla.Store.StoreEvents.OnMarketPurchaseCancelled -= OnCanceledPurchase;

        GameEvent evt = new GameEvent();
        Dispatch(EVENT_ON_CANCELED_REAL_BUY, evt);
    }

    private void OnSuccessPurchase(Soomla.Store.PurchasableVirtualItem arg1, string productId, Dictionary<string, string> arg3)
    {
        Soomla.Store.StoreEvents.OnMarketPurchase -= OnSuccessPurchase;

        // The event carries the product id reported by the store.
        GameEvent evt = new GameEvent(productId);
        Dispatch(EVENT_ON_SUCCESS_REAL_BUY, evt);
    }
}
