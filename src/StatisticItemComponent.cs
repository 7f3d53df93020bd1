using UnityEngine;
using System.Collections;
using Norveren.Cloud.User;
using System.Collections.Generic;

// Компонент одного элемента статистики
public class StatisticItemComponent : Norveren.SceneComponent
{
    // выводимый аватар
    public UITexture avatar;

    // выводимый текст имени игрока
    public UILabel namePlayer;

    // выводимый текст рейтинга игрока
    public UILabel valueRaiting;

    // задний фон панели
    public UISprite background;
	
    // Id друга
    private string _friendId;

    // Цвет фона для статистики текущего игрока
    private Color32 colorOwnStatistic = new Color32(255, 211, 133, 255);

    // спрайты для заднего фона панели
    private string itemSpriteTwo = "grey";
    private string itemSpriteOne = "yellow";
    // Парсер статистических данных
    private ParcerStatisticData _parcerStatisticData;
    /// <summary>
    /// метод обновляет статистику
    /// <see cref="StatisticComponent.InstantiateStatisticItems(List{Dictionary{string, object}})"/>
    /// <param name="idFriendUser"></param>
    /// <param name="watchingObject"></param>
    /// <param name="raiting"></param>
    /// </summary>
    public void UpdateStatisticItem(string idFriendUser, string watchingObject, string raiting)
    {
        if (_IsChangeSprite())
        {
            background.spriteName = itemSpriteTwo;
        }

        _parcerStatisticData = new ParcerStatisticData();
        valueRaiting.text = _parcerStatisticData.ParceRaiting(raiting);

        _GetProfileFriend(idFriendUser);

        // The player's own row is recolored, and this overrides the striped background.
        if (idFriendUser == UserStorageComponent.GetInstance().GetUser().GetId())
        {
            _ChangeColorOfOwnStatistic();
        }
    }
	
    /// <summary>
    /// метод проверяет не нужно поменять спрайт заднего фона панели
    /// </summary>
    /// <returns></returns>
    private bool _IsChangeSprite()
    {
        // True for even sibling indexes (0, 2, …), which gives alternating row backgrounds; the
        // index is read before the parent's grid repositions.
        return !((transform.GetSiblingIndex() + 1) % 2 == 0);
    }
    // Устанавливает рейтинг
    public void SetRaiting(string raiting)
    {
        // This depends on UpdateStatisticItem having created the parser first; otherwise the
        // parser field is null.
        valueRaiting.text = _parcerStatisticData.ParceRaiting(raiting);
    }
    // Метод для получения необходимых данных друзей
    private void _GetProfileFriend(string idFriendUser)
    {
        _friendId = idFriendUser;
        User user = UserStorageComponent.GetInstance().GetUser();
        if (user != null)
        {
            Profile profile = new Profile(user);
            profile.Get(idFriendUser, _OnGetFriendProfile);
        }
    }
    // Методы инициализации данных о статистики друзей, в последней инициализируются компоненты элемента статистики
    private void _OnGetFriendProfile(object obj)
    {
        // The profile callback can arrive after the item was destroyed; Unity's overloaded ==
        // reports a destroyed object as null.
        if (this == null)
        {
            return;
        }
        Dictionary<string,object> result = (Dictionary<string, object>)obj;

        string friendAvatarLink = result["avatar"].ToString();
        string playerName = result["first_name"].ToString() + " " + result["last_name"].ToString();
        playerName = _parcerStatisticData.ParcePlayerName(playerName);
        namePlayer.text = playerName;
        // The coroutine is started by name so that OnDestroy's StopAllCoroutines can halt it.
        StartCoroutine("_LoadPlayersAvatars", friendAvatarLink);
    }

    public void OnDestroy()
    {
        StopAllCoroutines();
    }

    // Загрузка аватар
    private IEnumerator _LoadPlayersAvatars(string friendAvatarLink)
    {
        var wwwPlayer = new WWW(friendAvatarLink);
        yield return wwwPlayer;
        avatar.mainTexture = wwwPlayer.texture;
    }

    public string GetFriendId()
    {
        return _friendId;
    }

    private void _ChangeColorOfOwnStatistic()
    {
        background.spriteName = itemSpriteOne;
        background.color = colorOwnStatistic;
    }
}
