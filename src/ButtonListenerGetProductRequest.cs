/*
 * Base class for product buttons. It caches the ShopController on Start, keeps the product passed
 * to SetProduct, and forwards OnClick to the subclass's OnClickButton.
 */
using UnityEngine;
using Product = Norveren.Cloud.Shop.Product;

public abstract class ButtonListenerGetProductRequest : Norveren.SceneComponent {
	protected ShopController controller;
	protected Product productObj;

	void Start(){
		controller = (ShopController)Norveren.SceneController.GetInstance ();
	}

	public void OnClick(){
		OnClickButton ();
	}

	public void SetProduct (Product obj){
		productObj = obj;
	}

	protected abstract void OnClickButton ();
}
