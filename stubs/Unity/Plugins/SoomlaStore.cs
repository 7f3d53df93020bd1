// Stand-in of the Soomla Store plugin (in-app billing): every purchase answers cancelled unless a test chooses otherwise.
using System.Collections.Generic;

namespace Soomla.Store
{
    /// <summary>
    /// A product sold through the market.
    /// </summary>
    public class PurchasableVirtualItem
    {
        public PurchasableVirtualItem(string itemId)
        {
            ItemId = itemId;
        }

        public string ItemId { get; private set; }
    }

    /// <summary>
    /// The plugin's answers, as static delegate fields.
    /// </summary>
    public static class StoreEvents
    {
        public static System.Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase;
        public static System.Action<PurchasableVirtualItem> OnMarketPurchaseCancelled;
    }

    /// <summary>
    /// How the market answers a purchase.
    /// </summary>
    public enum MarketAnswer
    {
        Cancelled,
        Purchased
    }

    /// <summary>
    /// Billing with no market behind it: a purchase is answered on the next frame, cancelled
    /// unless a test has set TestAnswer.
    /// </summary>
    public static class SoomlaStore
    {
        /// <summary>
        /// Only tests set this; the game never does.
        /// </summary>
        public static MarketAnswer TestAnswer = MarketAnswer.Cancelled;

        public static void BuyMarketItem(string productId, string payload)
        {
            PurchasableVirtualItem item = new PurchasableVirtualItem(productId);
            MarketAnswer answer = TestAnswer;

            PluginCallbacks.NextFrame(() =>
            {
                if (answer == MarketAnswer.Purchased)
                {
                    if (StoreEvents.OnMarketPurchase != null)
                    {
                        StoreEvents.OnMarketPurchase(item, payload, new Dictionary<string, string>());
                    }
                    return;
                }

                if (StoreEvents.OnMarketPurchaseCancelled != null)
                {
                    StoreEvents.OnMarketPurchaseCancelled(item);
                }
            });
        }
    }
}
