/*
 * Wraps the cloud shop for magic items. Every loaded product list is gathered into one list, which
 * is used to look products up by obj. Buy checks the inventory's needs and dispatches a readable
 * shortfall message. The inventory's purchase-available event starts the cloud purchase, and its
 * reply applies withdrawal and reward and signals completion.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Norveren.Event;
using static Norveren.Cloud.ApiClient;
using Norveren.Cloud.User;
using Game.Inventory;
using Game;
public class ShopMagic : Game.Shop{
	public const string TYPE_THINGS="magic";
	public const string TYPE_THINGS_COINS="coins";
	private Norveren.Cloud.Shop _shop;
	private InventoryMagic _inventory;
	private List<Norveren.Cloud.Shop.Product> _listhings;
	private UserStorageComponent _userStorage;
	/// <summary>
	/// Product chosen by the last Buy; _OnAvaliablePurchase and _OnPurchase act on it.
	/// </summary>
	private Norveren.Cloud.Shop.Product _buyedProduct;
	public ShopMagic(User user) {
		_shop=new Norveren.Cloud.Shop(user);
		_userStorage=UserStorageComponent.GetInstance();
		_inventory=new InventoryMagic(_userStorage);
		_inventory.AddListener("on_purchase_avaliable",_OnAvaliablePurchase);
	}
	public override string GetTypeThings() {
		return TYPE_THINGS;
	}
	public override string GetTypeCoins(){
		return TYPE_THINGS_COINS;
	}
	public override Inventory GetInventory() {
		return _inventory;
	}
	/// <summary>
	/// Throws if the obj is not among the loaded products. Amounts are truncated to int, and the
	/// key "money" is shown as "coins", so a need of {"money": 150.9} gives "You need \n150
	/// coins\n".
	/// </summary>
	public override void Buy(string thingObj){
		_buyedProduct=GetThing(thingObj);
		if (_buyedProduct==null) {
			throw new Exception("This Product not exist in shop");
		}
		if (!_inventory.TryNeed(_buyedProduct)) {
			Dictionary<string,object> auxNeed=new Dictionary<string, object>();
			auxNeed=_buyedProduct.need;
			string messegeProduct= "You need \n";
			foreach(string key in auxNeed.Keys) {
			 	string obj= key;
				string money =((int)Convert.ToDecimal(auxNeed[key])).ToString();
			 	if(obj=="money") {
				 	obj=TYPE_THINGS_COINS;
			 	}
			 	messegeProduct+= World.GetLang(money+" "+obj+"\n");
			}
			GameEvent evt=new GameEvent();
			evt.Target= messegeProduct;
			Dispatch(EVENT_UNAVALIABLE_FOR_BUY,evt);
			Debug.Log("ShopMagic::Buy[Need:false]");
		}
	}
	/// <summary>
	/// Purchases whichever product the last Buy stored; the server reply goes to _OnPurchase.
	/// </summary>
	private void _OnAvaliablePurchase(GameEvent evt) {
		Debug.Log("ShopMAgic::_OnAvaliablePurchase");
		_shop.Purchase(_buyedProduct.id,_OnPurchase);
	}
	public override void GetMerchendizeList(string typeThing) {
		_shop.GetMerchandize(typeThing, new HandlerPostReceive(_OnGetThingList));
	}
	/// <summary>
	/// A null reply is ignored and dispatches nothing. The first list object becomes the
	/// accumulator that later lists are appended to, so GetThing searches every loaded category,
	/// e.g. magic then coins.
	/// </summary>
	private void _OnGetThingList(object obj) {
		if (obj==null) { return; }
		if (_listhings!=null) {
			List<Norveren.Cloud.Shop.Product> listThing=(List<Norveren.Cloud.Shop.Product>)obj;
			GameEvent evt= new GameEvent();
			evt.Target= listThing;
			Dispatch(EVENT_LOAD_PRODUCTS,evt);
			_listhings.AddRange((List<Norveren.Cloud.Shop.Product>)obj);
		}else{
			_listhings=(List<Norveren.Cloud.Shop.Product>)obj;
			GameEvent evt=new GameEvent();
			evt.Target= _listhings;
			Dispatch(EVENT_LOAD_PRODUCTS,evt);
		}
	}
	/// <summary>
	/// Withdrawal and reward are applied to the local inventory before the reply status is read.
	/// The completion event is dispatched only when status is true.
	/// </summary>
	private void _OnPurchase(object obj) {
		_inventory.DoWithdraw(_buyedProduct);
		_inventory.DoReward(_buyedProduct);
		Dictionary<string,object> dict= new Dictionary<string, object>();
		dict=(Dictionary<string,object>)obj;
		if ((bool)dict["status"]==true) {
			Dictionary<string,object> reward= (Dictionary<string,object>)dict["reward"];
			foreach(string key in reward.Keys) {
				_HandlerReward(key);
			}
			Dispatch(EVENT_PURCHASE_COMPLETED,new GameEvent());
		}
	}
	private void _HandlerReward(string thing) {
		Debug.Log("Reward::"+thing);
	}
	/// <summary>
	/// Linear search by obj returning the first match or null; at least one product list must have
	/// loaded, since iterating a null list throws.
	/// </summary>
	public Norveren.Cloud.Shop.Product GetThing(string thingObj) {
		foreach(Norveren.Cloud.Shop.Product thing in _listhings) {
			if (thing.obj.Equals(thingObj)==true) {
				return thing;
			}
		}
		return null;
	}
}
