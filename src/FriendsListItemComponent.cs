/*
 * One row in the friends list. It shows a friend's name and avatar and keeps the Friend it was
 * given. When clicked, it dispatches ON_CLICK with that Friend as the event target, so the scene
 * controller that listens can tell which friend was chosen.
 */
using System.Collections.Generic;

using Norveren.Social;

using UnityEngine;
using Norveren;
using Norveren.Event;


public class FriendsListItemComponent : NorverenMonoBehaviour {

	public const string ON_CLICK = "friends_list_item_click";
    
    private Friend _friend;

	[SerializeField]public UILabel label;
	[SerializeField]public UITexture photo;

	public void SetFriend(Friend friend)
	{
		this._friend = friend;

		// The name appears at once, while the avatar arrives later through the OnLoadAvatar
		// callback.
		this.SetName(friend.Get("name"));

		this._friend.LoadAvatar(OnLoadAvatar);
	}

    /// <summary>
    /// Wraps raw profile data in a new Friend and sets the name and texture directly, with no
    /// asynchronous avatar load.
    /// </summary>
    public void SetFriend(Dictionary<string,object> parametersProfile,string name,Texture texture)
    {
        _friend = new Friend(parametersProfile);

        this.SetName(name);
        this.SetAvatar(texture);
    }

	public Friend GetFriend()
	{
		return _friend;
	}

	public void OnLoadAvatar(object result)
	{
        // A result that is not a Texture fails the cast and only logs a warning, leaving the row's
        // current avatar in place.
        try
        {
            var photo = (Texture)result;
            this.SetAvatar(photo);
        }
        catch
        {
         Debug.LogWarning("Missing Load Avatar");
        }
	}

	public void SetName(string name)
	{
		this.label.text = name;
	}

	public void SetAvatar(Texture photo)
	{
		this.photo.mainTexture = photo;
	}

	private void OnClick()
	{
		GameEvent evt = new GameEvent(this._friend);
		
		this.Dispatch(FriendsListItemComponent.ON_CLICK, evt);
	}

}
