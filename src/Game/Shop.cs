using Norveren.Event;
using Game.Inventory;

namespace Game {
	/// <summary>
	/// Base for shops that list, sell and hand rewards to an inventory.
	/// </summary>
	public abstract class Shop : EventDispatcher {
		public const string EVENT_UNAVALIABLE_FOR_BUY = "no_avaliable_buy";
		public const string EVENT_LOAD_PRODUCTS = "on_get_merchendize_list";
		public const string EVENT_PURCHASE_COMPLETED = "on_purches_success";

		public abstract void Buy(string thingObj);
		public abstract void GetMerchendizeList(string typeThing);
		public abstract string GetTypeThings ();
		public abstract string GetTypeCoins ();
		public abstract Game.Inventory.Inventory GetInventory ();
	}
}
