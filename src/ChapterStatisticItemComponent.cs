/**
 * This script attach to statistic item and send params to components for display statistic.
 */

using UnityEngine;
using Norveren.Cloud;
using Norveren.Cloud.User;
using Norveren;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

/// <summary>
/// Draws a row of avatars under one level point and toggles a full list of the same profiles.
/// Initialize requests the player's own profile, but only when this point is the level right after
/// the saved progress. Friend profiles are requested once that own avatar has loaded. The row is
/// redrawn after every friend download has finished.
/// </summary>
public class ChapterStatisticItemComponent : SceneComponent
{
    public  ChapterStatisticItemComponent ()
    {
    }

    /// <summary>
    /// Used as the local scale of each avatar item rather than as a pixel size.
    /// </summary>
    const float SIZE_AVATAR_ICON        = 50.0f;
    /// <summary>
    /// Reduced by 25 in _OffsetAvatarGrid, so the grid shifts left 25 units for each counted slot.
    /// </summary>
    const float AVATAR_POSITION_OFFSET  = 50.0f;
    /// <summary>
    /// The slot with this index becomes the friends button, so at most three avatars are drawn in
    /// front of it.
    /// </summary>
    const int   MAX_FRIENDS_TO_SHOW     = 4;
    const float AVATAR_SCALE_COEFFICIENT = 1.3f;
    const float AVATAR_COLLIDER_SCALE  = 1.5f;  

    private List<string> _idFriends = new List<string>();

    private UIGrid _friendsGridFullInfo;

    private GameObject _chapterAvatarPrefab;

    private ChapterStatisticComponent _chapterStatisticComponent;

    private LevelPointButton _levelPoint;

    private Texture _defaultTexture;

    /// <summary>
    /// Keyed by avatar link and later rebuilt so that the player's entry comes first when
    /// enumerated.
    /// </summary>
    private Dictionary <string, Texture> _dictTexturesAvatars = new Dictionary<string, Texture>();

    /// <summary>
    /// Stays empty until the own profile arrives, which is how OnClickFriendsButton tells whether
    /// to add the player's row.
    /// </summary>
    private Dictionary <string, object> _parametersProfilePlayer = new Dictionary<string, object>();

    private List<Dictionary <string, object>> _listParametersFriendsProfile = new List<Dictionary <string, object>>();

    private GameObject _avatarGrid;

    private Texture _playerAvatar;

    /// <summary>
    /// Compared against the number of requested ids to detect that the last friend avatar has
    /// finished.
    /// </summary>
    private int _loadedFriendsAvatarsCount;

    /// <summary>
    /// While set, GetFriendsProfile keeps postponing itself, so friend downloads never run
    /// alongside the player's.
    /// </summary>
    private bool _isLoadingOwnProfile;

    void Awake()
    {
        _defaultTexture = Resources.Load<Texture>("friends-button");

        _chapterAvatarPrefab     = (GameObject)Resources.Load("ChapterAvatar");
    }

    private void _InitOwnStatistic()
    {
        if (!_IsLevelPointCurrentMaxProgressPlayer())
            return;

        _isLoadingOwnProfile   = true;
        User user = UserStorageComponent.GetInstance().GetUser();
        if(user != null)
        {
            var profile = new Profile(user);
            profile.Get(String.Empty, this._OnGetOwnProfile);
        }
    }

    /// <summary>
    /// Example: a saved progress of 3 becomes 4, which matches only the point whose buttonValue is
    /// 4; a missing key defaults to 1 and matches point 2.
    /// </summary>
    private bool _IsLevelPointCurrentMaxProgressPlayer() 
    {
        string chapterName = PlayerPrefs.GetString("chapterName");
        string keyCurrentUnlocLevel = "currentProgressIn" + chapterName;           
        int indexCurrentUnlockLevel  = PlayerPrefs.GetInt (keyCurrentUnlocLevel, 1);
        indexCurrentUnlockLevel += 1;
        return indexCurrentUnlockLevel == _levelPoint.buttonValue;
    }

    private void _OnGetOwnProfile(System.Object  obj)
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null, so a late
        // callback does nothing.
        if (this == null)
            return;

        _parametersProfilePlayer = (Dictionary<string, object>)obj;
        string avatarLink = _parametersProfilePlayer["avatar"].ToString();
        StartCoroutine("_LoadPlayerAvatar", avatarLink);         
    }

    /// <summary>
    /// _levelPoint must be set before _InitOwnStatistic reads its buttonValue. The grid is created
    /// after that call, which still works because the grid is first used once a download finishes.
    /// </summary>
    public void Initialize(ChapterStatisticComponent chapterStatisticComponent, LevelPointButton levePoint, UIGrid friendsGridFullInfo)
    {
        
        _friendsGridFullInfo = friendsGridFullInfo;

        _levelPoint = levePoint;

        _chapterStatisticComponent = chapterStatisticComponent;

        _InitOwnStatistic();

        _avatarGrid = (GameObject)Instantiate(Resources.Load("AvatarsGrid"));
        _avatarGrid.transform.SetParent(_levelPoint.transform);
        _avatarGrid.transform.localScale    = Vector3.one;
        _avatarGrid.transform.localPosition = Vector3.zero;
        // Places the row 50 units below the level point; _OnFinishLoadFriendsAvatar restores this
        // before applying its own shift.
        _avatarGrid.transform.localPosition +=  50 * Vector3.down;
    }

    public void OnClickAvatar()
    {
    }

    public void SendFriendIds(List<string> idFriends)
    {
        // Replaces the earlier id list, and its count becomes the target that _LoadFriendsAvatar
        // compares with.
        _idFriends = idFriends;
        GetFriendsProfile();
    }

    public void GetFriendsProfile()
    {
        if(_isLoadingOwnProfile)
        {
            // Polls once a second until _LoadPlayerAvatar clears the flag.
            Invoke("GetFriendsProfile", 1.0f);
            return;
        }
        
        foreach(string idFriend in _idFriends)
        {
            _GetProfileFriend(idFriend);        
        }
    }

    private void _GetProfileFriend(string idFriendUser)
    {
        User user = UserStorageComponent.GetInstance().GetUser();
        if(user != null)
        {
            var profile = new Profile(user);
            profile.Get(idFriendUser, this._OnGetFriendProfile);
        }
    }
    
    private void _OnGetFriendProfile(System.Object obj)
    {
        Debug.Log("ChapterStatisticItemComponent::_OnGetFriendProfile ");
        if (this == null)
            return;     

        Dictionary <string, object> parametersProfile = (Dictionary <string, object>)obj;

        // Kept in arrival order, which is the order of the rows in the full friends list.
        _listParametersFriendsProfile.Add(parametersProfile);

        string friendAvatarLink = parametersProfile["avatar"].ToString();         
        StartCoroutine("_LoadFriendsAvatar", friendAvatarLink);        
     
    }

    IEnumerator _LoadFriendsAvatar(string friendAvatarLink)
    {        
        WWW wwwPlayer = new WWW(friendAvatarLink);
        // Yielding a WWW suspends the coroutine until the download completes.
        yield return wwwPlayer     ;
        // The link is the dictionary key, so profiles sharing one avatar link share one entry.
        _dictTexturesAvatars[friendAvatarLink] = wwwPlayer.texture;
        _loadedFriendsAvatarsCount++;
        // Completion is detected by counting finished downloads against requested ids, so a profile
        // that never answers leaves the avatars undrawn.
        if(_loadedFriendsAvatarsCount == _idFriends.Count)
        { 
            _OnFinishLoadFriendsAvatar();
        }

    }



    IEnumerator _LoadPlayerAvatar(string friendAvatarLink)
    {        
        WWW wwwPlayer = new WWW(friendAvatarLink);
        yield return wwwPlayer;
        _playerAvatar          = wwwPlayer.texture;
        _isLoadingOwnProfile   = false;
        // With no friend ids, nothing else would draw the row, so the player's avatar is drawn
        // alone here.
        if(_idFriends.Count == 0)
        {
            _OnFinishLoadFriendsAvatar();
        }
    }

    private void _OnFinishLoadFriendsAvatar()
    {
        int index = 0;
        // The player's row drawn before the friends' ids came is drawn again with them.
        foreach (Transform oldAvatarItem in _avatarGrid.transform.Cast<Transform>().ToList())
            DestroyImmediate(oldAvatarItem.gameObject);
        // _OffsetAvatarGrid adds to the position, so without this reset each redraw would push the
        // row further left.
        _avatarGrid.transform.localPosition = 50 * Vector3.down;
        //texture add to dict
        if(_playerAvatar != null)
        {
            string playerAvatarLink = _parametersProfilePlayer["avatar"].ToString();         
            // Removing the player's link and adding it again puts that entry at the end, and
            // Reverse then brings it to the front.
            _dictTexturesAvatars = _dictTexturesAvatars.Where(x => x.Key != playerAvatarLink).ToDictionary(x => x.Key, y => y.Value);
            _dictTexturesAvatars[playerAvatarLink] = _playerAvatar;
             _dictTexturesAvatars = _dictTexturesAvatars.Reverse().ToDictionary(x => x.Key, y => y.Value);      
        }

        foreach(Texture avatarTexture in _dictTexturesAvatars.Values)
        {            
            // Counting starts at 1, so the loop either draws every texture or stops at the fourth
            // item, which becomes the friends button.
            index++;
            GameObject avatarItem  = _InstantiateAvatarItem();
            if(index == MAX_FRIENDS_TO_SHOW)
            {
                _SetAsAvatarFriendsButton(avatarItem);
                break;
            }
            _SetAvatar(avatarItem, avatarTexture);
        }

        // Example: two textures give two avatars plus a button appended here, and the row shifts
        // 2×25=50 left. Five textures give three avatars plus a button from the loop, and the row
        // shifts (4−1)×25=75 left.
        if(_dictTexturesAvatars.Count < MAX_FRIENDS_TO_SHOW)
        {
            GameObject avatarItem  = _InstantiateAvatarItem();
            _SetAsAvatarFriendsButton(avatarItem);
            _OffsetAvatarGrid(0);
        }
        else
        {
            _OffsetAvatarGrid(1);
        }
        // Asks the NGUI grid to lay out the new children again.
        _avatarGrid.GetComponent<UIGrid>().repositionNow = true;
    }

    private void _SetAsAvatarFriendsButton(GameObject avatarItem)
    {
        _SetAvatar(avatarItem, _defaultTexture);
        UITexture avatarTexture = avatarItem.GetComponentInChildren<UITexture>();
        // Enlarges only the inner texture, so the button icon stands out from the avatars around
        // it.
        avatarTexture.transform.localScale = AVATAR_SCALE_COEFFICIENT * Vector3.one; 
        avatarItem.transform.Find("Border").gameObject.SetActive(false);
        // Clicking sends OnClickFriendsButton to this component's own game object; the box
        // collider added next is what receives the click.
        var uiButtonMessage = avatarItem.AddComponent<UIButtonMessage>();
        uiButtonMessage.functionName = "OnClickFriendsButton";
        BoxCollider boxCollider  = avatarItem.AddComponent<BoxCollider>();
        boxCollider.size = new Vector3(AVATAR_COLLIDER_SCALE, AVATAR_COLLIDER_SCALE, AVATAR_COLLIDER_SCALE); 
        uiButtonMessage.target = gameObject;
    }

    private GameObject _InstantiateAvatarItem()
    {
        GameObject avatarItem = Instantiate(_chapterAvatarPrefab);
        avatarItem.transform.SetParent(_avatarGrid.transform);
        return avatarItem;
    }

    private void _OffsetAvatarGrid(int  offsetCoeficient = 0)
    {
        var offsetAvatar = AVATAR_POSITION_OFFSET - 25.0f;
        // The count is clamped to 1..4, so an empty dictionary still shifts by one slot; an
        // offsetCoeficient of 1 leaves out the button slot once the row is full.
        var avatarItemsCount = Mathf.Clamp(_dictTexturesAvatars.Count, 1, MAX_FRIENDS_TO_SHOW) - offsetCoeficient;  
        _avatarGrid.transform.localPosition += Vector3.left * avatarItemsCount * offsetAvatar;
    }

    private void _SetAvatar(GameObject avatarItem, Texture texture)
    {
        UITexture avatarTexture = avatarItem.GetComponentInChildren<UITexture>();
        avatarTexture.mainTexture = texture;
        avatarItem.transform.localScale =  SIZE_AVATAR_ICON * Vector3.one;
        // The row's spacing comes from the grid's reposition, so this position is only a
        // placeholder.
        avatarItem.transform.localPosition = Vector3.one;
        Vector3 avatarPosition = avatarItem.transform.position;
        // Keeps each avatar one unit below the level point in world z, whatever z the prefab has.
        avatarPosition.z = _levelPoint.gameObject.transform.position.z - 1;
        avatarItem.transform.position = avatarPosition;  
    }
    
    public void OnClickFriendsButton()
    {

        // The panel is the grandparent of the full-info grid and is shown or hidden on alternate
        // clicks.
        var friendsListRoot = _friendsGridFullInfo.gameObject.transform.parent.gameObject;
        var friendsListPanel = friendsListRoot.transform.parent.gameObject;  
        friendsListPanel.SetActive(!friendsListPanel.activeSelf);

        Transform friendsHeader = friendsListPanel.transform.Find("FriendsPanelLabel");
        UILabel labelText = friendsHeader.gameObject.GetComponent<UILabel>();

        // The label passes through GetLang together with the level number.
        labelText.text = Game.World.GetLang("Your friends on\n the level " + _levelPoint.buttonValue);
        
        // The list is rebuilt on every click, whether the panel is being shown or hidden.
        _DestroyOldFriendList();
        if(_parametersProfilePlayer.Count  != 0)
        {
            string nameSurnameOwnPlayer = _parametersProfilePlayer["first_name"] + " " + _parametersProfilePlayer["last_name"];
            string avatarOwnPlayer = _parametersProfilePlayer["avatar"].ToString();
            // Textures are found by avatar link, the same key that the row dictionary uses.
            Texture avatarOwnTexture = _dictTexturesAvatars[avatarOwnPlayer];
            _AppendFriendsListItem(_parametersProfilePlayer, nameSurnameOwnPlayer, avatarOwnTexture);
        }

        foreach(var friendProfile in _listParametersFriendsProfile)
        {
            string nameSurnameFriend = friendProfile["first_name"] + " " + friendProfile["last_name"];
            string avatarFriend = friendProfile["avatar"].ToString();
            Texture avatarFriendTexture = _dictTexturesAvatars[avatarFriend];
            _AppendFriendsListItem(friendProfile, nameSurnameFriend, avatarFriendTexture);  
        }

        _friendsGridFullInfo.repositionNow = true;
    }

    private void _DestroyOldFriendList()
    {
        // DestroyImmediate removes the old items at once, so the sibling indices used by
        // _IsChangeSprite count only the new rows.
        var prevChildren = _friendsGridFullInfo.GetComponentsInChildren<FriendsListItemComponent>();
        foreach(var pervItem in prevChildren)
            DestroyImmediate(pervItem.gameObject);
    }

    private void _AppendFriendsListItem(Dictionary <string, object> parametersProfile, string name, Texture avaterTexture)
    {       
        var resource = Resources.Load( "Prefabs/FriendsChapterList");
        var item = (GameObject)Instantiate(resource);
        // Turns off the list item's button behaviours so the rows only display data.
        item.GetComponent<UIButton>().enabled = false;
        item.GetComponent<UIButtonOffset>().enabled = false;
        item.GetComponent<UIButtonScale>().enabled = false;
        FriendsListItemComponent friendsListItem = item.GetComponent<FriendsListItemComponent>();        
        item.transform.parent = _friendsGridFullInfo.transform;
        item.transform.localPosition = Vector3.zero;
        friendsListItem.SetFriend(parametersProfile,name, avaterTexture);       
        if (_IsChangeSprite(item))
        {
            item.transform.FindChild("Sprite").gameObject.SetActive(true);
        }
    }

    private bool _IsChangeSprite(GameObject listItem)
    {
        // Example: sibling index 0 gives (0+1)%2=1 and the Sprite is shown; index 1 gives 0 and it
        // is not, so every second row gets the Sprite.
        return (((listItem.transform.GetSiblingIndex() + 1) % 2) != 0);
    }
}
