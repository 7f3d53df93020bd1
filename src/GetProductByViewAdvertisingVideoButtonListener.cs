using UnityEngine;

public class GetProductByViewAdvertisingVideoButtonListener : ButtonListenerGetProductRequest {
	protected override void OnClickButton (){
		// The button's parent is passed as the product view.
		GameObject productView = transform.parent.gameObject;
		controller.OnClickGetProductByViewAdvertisingVideoButton (productObj, productView);
	}
}
