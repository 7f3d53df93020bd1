/*
 * Supplies the AdColony zone identifier that the base advertising component uses.
 */
using AdColonyAdvertising;

public class ShopAdColonyComponent : AdColonyComponent {
	protected override string GetCurrentZoneId(){
		return "YOUR_ADCOLONY_ZONE_ID";
	}
}
