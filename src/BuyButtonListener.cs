/*
 * Buy button that passes its product and parent view to the controller's buy handler.
 */
using UnityEngine;

public class BuyButtonListener : ButtonListenerGetProductRequest {
	protected override void OnClickButton (){
		var productView = transform.parent.gameObject;
		controller.OnClickBuyButton (productObj, productView);
	}
}
