/*
 * Applies shop products to user storage through their reward, withdrow and need dictionaries, each
 * mapping an item key to a numeric amount. DoReward adds amounts and creates items that are
 * missing. DoWithdraw subtracts amounts, clamping at zero and skipping missing items. TryNeed
 * checks that every needed item is stored in a sufficient quantity, then asks storage to update
 * those items. It dispatches EVENT_ON_AVALIABLE_PURCHESE when storage raises
 * on_update_concrete_items.
 */
using System.Collections.Generic;
using Product = Norveren.Cloud.Shop.Product;
using Norveren.Event;

namespace Game.Inventory {
	public class InventoryMagic : Inventory{		
		private UserStorageComponent _userStorage;

		public InventoryMagic(UserStorageComponent userStorage){	
			_userStorage = userStorage;
		}

		public override void DoReward (Product buyedProduct){
			Dictionary<string, object> reward = buyedProduct.reward;
			
			foreach (var key in reward.Keys){
				
				if (_userStorage.GetProduct (key) != null) {
					// Amounts are converted through decimal and truncated to int, so a reward of
					// 2.7 adds 2.
					_userStorage.GetProduct (key).count+= (int)System.Convert.ToDecimal (reward [key]);
				} else {
					// An unknown key becomes a new stored product whose title and obj are both the
					// key.
					Product newProduct = new Product();
					newProduct.title = key;
					newProduct.obj = key;
					newProduct.count = (int)System.Convert.ToDecimal(reward[key]);
					_userStorage.AddProduct(newProduct);
				}
			}
		}

		public override bool DoWithdraw (Product buyedProduct){
			Dictionary<string, object> withdrow = buyedProduct.withdrow;
			foreach (var key in withdrow.Keys) {
				Product productFromStorage = _userStorage.GetProduct (key);

				if (productFromStorage != null) {
					if (productFromStorage.count >= (int)System.Convert.ToDecimal (withdrow [key])) {
						productFromStorage.count -= (int)System.Convert.ToDecimal (withdrow [key]);
					} else {
						// Example: a stored count of 3 with a withdrawal of 5 ends at 0 rather
						// than -2.
						productFromStorage.count = 0;
					}
				}
			}

			// The result is true on every path that completes.
			return true;
		}

		public override bool TryNeed (Product product){
			
			Dictionary<string, object> dicNeed = product.need;

			List<Product> productsFromFridge = _userStorage.GetAllProducts ();
			// An empty storage fails at once, even when need has no keys.
			if (productsFromFridge.Count == 0) {
				return false;
			}

			foreach (var productNeedName in dicNeed.Keys) {

				// проверяем на то, что ингридиент вообще есть в холодильнике
				if (_userStorage.GetProduct (productNeedName) != null) {	
				}else {
					return false;
				}
			}

			// This second pass runs only after every key was found, so GetProduct is not null
			// here; a stored count of 2 against a need of 3 returns false.
			foreach (var productNeedName in dicNeed.Keys) {
				int needCount = (int)System.Convert.ToDecimal (_userStorage.GetProduct (productNeedName).count);
								if (needCount >= (int)System.Convert.ToDecimal (dicNeed [productNeedName])) {
				} else {
					return false;
				}
			}

			// The listener is attached before UpdateItems so that an event raised during that call
			// is still caught.
			_userStorage.AddListener ("on_update_concrete_items", _OnUpdateNeedProducts);
			List<Product> products = new List<Product> ();
			foreach (var productNeedName in dicNeed.Keys) {
				products.Add (_userStorage.GetProduct (productNeedName));
			}
			_userStorage.UpdateItems (products);
			
			return true;
		}

		private void _OnUpdateNeedProducts(GameEvent evt){
			// The handler removes itself first, so each successful TryNeed yields one dispatch.
			_userStorage.RemoveListener ("on_update_concrete_items", _OnUpdateNeedProducts);
			Dispatch (EVENT_ON_AVALIABLE_PURCHESE, new GameEvent ());
		}
	}

}
