/*
 * Supplies a fixed zone identifier string to the AdColonyComponent base class.
 */
using AdColonyAdvertising;
using Norveren;
using Game;
using UnityEngine;

public class MainSceneAdColonyComponent : AdColonyComponent 
{
	protected override string GetCurrentZoneId() 
	{
		return "YOUR_ADCOLONY_ZONE_ID";
	}
}
