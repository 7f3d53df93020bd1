/*
 * A SocialComponent that only sets a fixed user name and avatar value in Awake.
 */
using Norveren.Event;
using Norveren.Social;
using UnityEngine;

public class NativeComponent : SocialComponent
{
	public NativeComponent()
	{

	}

	public void Awake()
	{
		this.UserName = "Native Native";
		this.UserAvatarLink = "NativeAvatar";
	}
}
