/*
 * Abstract inventory that dispatches events. Subclasses grant a product's reward, take its
 * withdrawal, and check whether its needs are met.
 */
using Product = Norveren.Cloud.Shop.Product;

namespace Game.Inventory {
	public abstract class Inventory :  Norveren.Event.EventDispatcher{
		public const string EVENT_ON_AVALIABLE_PURCHESE = "on_purchase_avaliable";

		public abstract void DoReward (Product product);
		public abstract bool DoWithdraw (Product product);
		public abstract bool TryNeed(Product product);
	}
		
}
