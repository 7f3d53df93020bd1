using Norveren;
using Norveren.Event;
using UnityEngine;

namespace AdColonyAdvertising
{
	/// <summary>
	/// Plays a rewarded video from the scene's ad zone (GetCurrentZoneId). This build has no ad
	/// network, so no video is ever available: every request answers "on_ads_dont_available" at
	/// once, and "on_ads_finished_success" / "on_ads_failed" never come.
	/// </summary>
	public abstract class AdColonyComponent : SceneComponent
	{
		public const string EVENT_ON_ADS_DONT_AVAILABLE = "on_ads_dont_available";

		protected abstract string GetCurrentZoneId();

		public void PlayAdvertisingVideo(bool showPrePopup, bool showPostPopup)
		{
			Debug.Log("AdColonyComponent::PlayAdvertisingVideo [no video available in zone " + GetCurrentZoneId() + "]");
			Dispatch(EVENT_ON_ADS_DONT_AVAILABLE, new GameEvent());
		}
	}
}
