using UnityEngine;
using Norveren.Cloud.User;
using System;
using System.Collections.Generic;
using System.Linq;

// Компонент экрана статистики игроков. Компонент контролирует состояния:
//   - проверка наличия интернет соединения;
//   - преобразование и отображение данных от сервера в соответсвующие панели;
public class StatisticComponent : Norveren.SceneComponent
{
    public GameObject background;
    // Префаб прелоадера
    public GameObject preloader;
    // Родитель для панелей со статисткой и панели хедеров (панель хедоров, от которой наследуюся панели со статистикой)
    public Transform parentStatisticPanels;
    // Анимация загрузки
    public GameObject loadingAnimation;
    // Текст загрузки
    public UILabel preloaderLabel;
    // Текст информационного сообщения
    public UILabel infoLabel;
    // Камера статистики
    public GameObject cameraStatistics;
    // Кнопки
    public GameObject loginButton;
    public GameObject inviteButton;
    // Флаг загрузки статистики
    private bool _isAllLoaded;   
    // Словарь, который хранит в себе имя объекта и панель статистика для него 
    // (для быстрого поиска панели для необходимого объекта )
    private Dictionary<string, UIDraggablePanel> _statisticPanels = new Dictionary<string, UIDraggablePanel>();

    // Словарь, который хранит в себе имя объекта и кнопку для него
    // (для быстрого поиска кнопки для необходимого объекта)
    private Dictionary<string, StatisticHeaderItemComponent> _statisticHeaderButtons = new Dictionary<string, StatisticHeaderItemComponent>();
    // Статистика текущего пользователя
    private Statistics _statistics;
    // Панель с кнопками, для выбора необходимой статистики
    private GameObject _panelHeaders;
    // Текущий пользователь
    private User _user;
    // Необходимый спрайт кнопки
    private string activeButtonSprite = "buttonTwo";
    // Необходимый спрайт кнопки
    private string inactiveButtonSprite = "buttonOne";
    // Имена спрайтов медалей
    private string goldenMetal = "golden";
    private string silverMetal = "silver";
    private string bronzeMetal = "bronze";
    private string stealMetal = "steal";

    // Панель позиция для "Заголовков" статистики
    private Vector3 _panelHeaderLocalPosition = new Vector3(-80.71996f, 1097f, -101.6068f); 
    // Панель позиция для панелей статистики
    private Vector3 _statisticPanelLocalPosition = new Vector3(0f, 938f, -199.9999f);
    // Панель со статистикой
    public BottomSlidingPanelComponent slidingPanel;
    // Флаг первого непосредственного открытия панели
    private bool _isFirstPress = true;

    private void Start()
    {
       slidingPanel.OnPanelStartOpening += HandlePanelOpened;
    }
    private void HandlePanelOpened()
    {
        // Loading runs only on the first opening; later openings reuse the panels that were built.
        if(_isFirstPress)
        {
            _isFirstPress = false;
            Initialize();
            preloader.SetActive(true);
        }
    }
    /// <summary>
    /// Метод вызывается при нажатии на кнопку название объекта статистики:
    /// <see cref="StatisticHeaderItemComponent.OnClick()"/>
    /// в соответствии с названием объекта активирует соответствующую панель и
    /// меняет спрайт выбранной кнопки
    /// <param name="watchingObj"></param>
    /// </summary>
    public void OnClickHeaderButton(string watchingObj)
    {
        _DisableStatisticPanels();
        _EnableStatisticPanel(watchingObj);
        ChangeColorOnSelectedHeaderButton(watchingObj);
    }
	/// <summary>
    /// Метод вызывается когда игрок выбирает соответствующуеб кнопку статистики:
    /// <see cref="StatisticComponent.OnClickHeaderButton(string)"/>
    /// поменять спрайт выбранной кнопки и спрайт предыдущей
	/// </summary>
	/// <param name="watchingObj"></param>
    private void ChangeColorOnSelectedHeaderButton(string watchingObj)
    {
        // меняем спайры на предыдущих кнопках
        foreach (StatisticHeaderItemComponent button in _statisticHeaderButtons.Values)
        {
            button.GetComponentInChildren<UISprite>().spriteName = inactiveButtonSprite;
        }
        StatisticHeaderItemComponent choosedButton = _statisticHeaderButtons[watchingObj];
        choosedButton.GetComponentInChildren<UISprite>().spriteName = activeButtonSprite;
    }

    public void OnClickStatisticButton()
    {
        
    }

    public void OnClickLoginButton()
    {

    }

    /// <summary>
    /// Метод инициализирует дальнейшую работу приложения в части вывода данных с сервера, если есть связь с интернетом и
    /// пользователь авторизован. В других случаях выводится соответствующее информационное сообщение.
    /// </summary>
    public void Initialize()
    {
        if(!InternetServiceComponent.GetInstance().IsInternetEnabled())
        {
            _DeativatePreloader();
            infoLabel.gameObject.SetActive(true);
            infoLabel.text = Game.World.GetLang("Ranking works only with internet");
            return;
        }
        // "Native" means no social login, so friends cannot be loaded.
        if(Game.World.GetSocialPlatform().Equals("Native"))
        {
            _DeativatePreloader();
            loginButton.SetActive(true);
            infoLabel.gameObject.SetActive(true);
            infoLabel.text = Game.World.GetLang("You need to login to social platform");
            return;
        }
        _user = UserStorageComponent.GetInstance().GetUser();
        Friends.Load(_user, _OnLoadFriends);
    }
    private void _OnLoadFriends(object obj)
    {
        // Both a null reply and an empty friend list lead to the same invite message.
        if (obj == null)
        {
            _HandlerNoCloudFriends();
            return;
        }
        var result = (List<Friends.InfoFriend>)obj;
        if (_IsListEmpty(result))
        {
            _HandlerNoCloudFriends();
            return;
        }
		
        _statistics = new Statistics(_user);
        _statistics.GetWatchingObjects(_OnGetWatchingObjects);
    }
    private bool _IsListEmpty(List<Norveren.Cloud.User.Friends.InfoFriend> result)
    {
        return result.Count == 0;
    }
    private void _HandlerNoCloudFriends()
    {
        _DeativatePreloader();
		infoLabel.text = Game.World.GetLang("Sorry, there is no statistics available at the moment. Start playing and invite friends to add competition to the game!");
        infoLabel.gameObject.SetActive(true);
        inviteButton.SetActive(true);
    }
    private void _OnGetStatisticFriendsData(object obj)
    {
        List<Dictionary<string, object>> statisticData = (List<Dictionary<string, object>>)obj;
        CreateOwnStatisticsData(statisticData);
        
        // Own entries are appended before filtering and sorting, so the player is ranked together
        // with friends in each list.
        List<Dictionary<string, object>> moneyData = statisticData.FindAll(x => x.ContainsValue("money"));
        // Rows are matched by any value equal to the name, not only by the "object" key; a row
        // whose other field held "money" would be picked up too.
        List<Dictionary<string, object>> winLoseData = statisticData.FindAll(x => x.ContainsValue("win_cnt") || x.ContainsValue("lose_cnt"));

        _SortList(moneyData);
        _SortList(winLoseData);

        // Money rows come first, then win/lose rows; each block keeps its own descending order,
        // and items are later routed to panels by their "object" value.
        moneyData.AddRange(winLoseData);
        InstantiateStatisticItems(moneyData);

    }
    private void _OnGetWatchingObjects(object obj)
    {
        WatchingObjectsFilter watchingObjectFilter = new WatchingObjectsFilter();
        List<Dictionary<string, object>> watchingObjectsData = (List<Dictionary<string, object>>) obj;
        List<string> watchingObjectsToStatistic = new List<string>();
        foreach (Dictionary<string, object> watchingObject in watchingObjectsData)
        {
            string neededWatchingObject = watchingObjectFilter.FormatNeededObject(watchingObject["object"].ToString());
            // Objects the filter does not know are dropped, and the raw object name (not the
            // display text) is kept as the tab key.
            if (neededWatchingObject == string.Empty)
            {
                continue;
            }
            watchingObjectsToStatistic.Add(watchingObject["object"].ToString());
        }

        _InstantiateStatisticHeaderPanel(watchingObjectsToStatistic);
        InstantiateStatisticPanels(watchingObjectsToStatistic);
        
        // Friend data is requested only after the panels exist, because items are placed into
        // those panels.
        _statistics.GetFriends(_OnGetStatisticFriendsData);
    }

    /// <summary>
    /// Добавляем в статистику данные текущего пользователя из локального хранилища.
    /// </summary>
    /// <param name="statisticData"></param>
    private void CreateOwnStatisticsData(List<Dictionary<string, object>> statisticData)
    {
		Dictionary<string, object> cash = new Dictionary<string, object> ();
        cash.Add("id_friend",_user.GetId());
        cash.Add("object","money");
        cash.Add("value",UserStorageComponent.GetInstance().GetProductCount("money"));
        statisticData.Add(cash);

        Dictionary<string, object> losManyCount = new Dictionary<string, object>();
        losManyCount.Add("id_friend", _user.GetId());
        losManyCount.Add("object", "lose_cnt");
        losManyCount.Add("value", UserStorageComponent.GetInstance().GetProductCount("lose_cnt"));
        statisticData.Add(losManyCount);

        Dictionary<string, object> winManyCount = new Dictionary<string, object>();
        winManyCount.Add("id_friend", _user.GetId());
        winManyCount.Add("object", "win_cnt");
        winManyCount.Add("value", UserStorageComponent.GetInstance().GetProductCount("win_cnt"));
        statisticData.Add(winManyCount);
    }

    // Сортировка элементов по убыванию значения
    private void _SortList(List<Dictionary<string, object>> entryList)
    {
        // каждый элемент сравниваем со всеми элементами, стоящими после него.
        // если порядок верный -- не трогаем, нет -- меняем местами 
        for (int i = 0; i < entryList.Count - 1; i++)
        {
            for (int j = i + 1; j < entryList.Count; j++)
            {
                Dictionary<string,object> item1 = entryList[i];
                Dictionary<string,object> item2 = entryList[j];

                // Values are parsed as double and then rounded to int, so a value such as "12.7"
                // compares as 13.
                int value1 = Convert.ToInt32(Convert.ToDouble(item1["value"]));
                int value2 = Convert.ToInt32(Convert.ToDouble(item2["value"]));
                if (value1 < value2)
                {
                    var tmp = item1;
                    entryList[i] = item2;
                    entryList[j] = tmp;
                }
            }
        }
    }
    /// <summary>
    /// Создаем заголовки статистики, которые выводяться вверху
    /// <param name="watchedObject"></param>
    /// </summary>
    private void _InstantiateStatisticHeaderPanel(List<string> watchedObject)
    {
        ParcerStatisticData parcerStatisticData = new ParcerStatisticData();

        // Создание панели с заголовками (винрейт, кличество побед, количество монет и тд)
        _panelHeaders = (GameObject)Instantiate(Resources.Load("Prefabs/StatisticHeaderPanel"));
        _panelHeaders.transform.parent = parentStatisticPanels;
        _panelHeaders.transform.localPosition = _panelHeaderLocalPosition;

        // Инициализация каждого заголовка
        foreach (string statisticObject in watchedObject)
        {
            GameObject statisticItemButton = (GameObject)Instantiate(Resources.Load("Prefabs/StatisticHeaderItem"));
            StatisticHeaderItemComponent statisticItemComponent = statisticItemButton.GetComponent<StatisticHeaderItemComponent>();
            statisticItemComponent.SetLabel(statisticObject);
            statisticItemComponent.SetSprite(statisticObject);
            statisticItemButton.transform.parent = _panelHeaders.transform.GetChild(0);
            statisticItemButton.gameObject.name = statisticObject;
            // Dictionary.Add throws if the server returns the same object twice.
            _statisticHeaderButtons.Add(statisticObject, statisticItemComponent);
        }
        _panelHeaders.GetComponentInChildren<UIGrid>().repositionNow = true;
    }

    /// <summary>
    /// Создание и разделения панелей по секциям: по каждому объекту отдельная вкладка
    ///<param name="watchedObject"></param>
    /// </summary>
    public void InstantiateStatisticPanels(List<string> watchedObject)
    {
        foreach (string obj in watchedObject)
        {
            _InstantiateDraggablePanel(obj);
        }
    }

    /// <summary>
    /// Основной метод для инициализации необходимых панелей. 
    /// Заранее отделяет виды статистики по объектам, потом выполняет необходимые действия.
    /// <param name="statisticData"></param>
    /// </summary>
    public void InstantiateStatisticItems(List<Dictionary<string, object>> statisticData)
    {

        // Создание итемов в панелях
        foreach (Dictionary<string, object> statistic in statisticData)
        {
            // Rows for objects that have no panel are skipped.
            if (!_statisticPanels.ContainsKey(statistic["object"].ToString()))
            {
                continue;
            }
            _InstantiateItem(statistic);
        }

        _RepositionItemsInGrid();
        _DisableStatisticPanels();
        _AutoClickPanel();
        // Medals are taken from sibling index, so they assume items were parented in sorted order:
        // index 0 is gold, 1 silver, 2 bronze, and the rest steel.
        _UpdateMedals();
    }
    private void _UpdateMedals()
    {
        foreach (UIDraggablePanel panel in _statisticPanels.Values)
        {
            StatisticItemComponent[] items = panel.GetComponentsInChildren<StatisticItemComponent>();
            foreach (StatisticItemComponent item in items)
            {
                if (item.transform.GetSiblingIndex() == 0)
                {
                    item.transform.Find("MedalSprite").GetComponent<UISprite>().spriteName = goldenMetal;
                }
                else if (item.transform.GetSiblingIndex() == 1)
                {
                    item.transform.Find("MedalSprite").GetComponent<UISprite>().spriteName = silverMetal;
                }
                else if (item.transform.GetSiblingIndex() == 2)
                {
                    item.transform.Find("MedalSprite").GetComponent<UISprite>().spriteName = bronzeMetal;
                }
                else
                {
                    item.transform.Find("MedalSprite").GetComponent<UISprite>().spriteName = stealMetal;
                }
                UILabel medalText = item.transform.Find("MedalLbel").GetComponent<UILabel>();
                // The displayed place is 1-based, e.g. sibling index 0 shows "1".
                medalText.text = (item.transform.GetSiblingIndex() + 1).ToString(); 
            }
        }
    }
    /// <summary>
    /// Вызов метода эмуляции нажатия на кнопку первого элемента  
    /// при старте сцены статистики, после завершения загрузки
    /// </summary>
    private void _AutoClickPanel()
    {
        // Relies on the dictionary's first key being the first tab; this is called before the
        // win/lose merge, so that key is never the merged name.
        OnClickHeaderButton(_statisticPanels.First().Key);
        // The panels are looked up directly, so they are merged only when both "win_cnt" and
        // "lose_cnt" exist.
        if (_statisticPanels.ContainsKey("win_cnt") && _statisticPanels.ContainsKey("lose_cnt"))
        {
            _ConcatenatePanels("win_cnt", "lose_cnt");
        }
        _isAllLoaded = true;
        // The delay gives the grids a frame to reposition before the screen is shown.
        Invoke("_DisablePreloader", 1.0f);
    }

    /// <summary>
    /// Отключение прелоадера
    /// </summary>
    private void _DisablePreloader()
    {
        preloader.SetActive(false);
        // The statistics camera follows the background's visibility at the moment the preloader
        // closes.
        cameraStatistics.SetActive(background.activeSelf);
    }

    /// <summary>
    /// Метод деактивации компонентов рейтинга, который добавяться в панель 
    /// <see cref="StatisticComponent._InstantiateDraggablePanel(string)"/>
    /// </summary>
    private void _DisableStatisticPanels()
    {
        foreach (string key in _statisticPanels.Keys)
        {
            _statisticPanels[key].GetComponent<UIPanel>().enabled = false;
            // All() is used only to visit every collider; the lambda returns true so that no
            // element stops the loop.
            _statisticPanels[key].GetComponentsInChildren<BoxCollider>().All(x =>
            {
                x.enabled = false;
                return true;
            });
        }
    }
	
    /// <summary>
    /// Метод активации компонентов рейтинга, который добавяться в панель 
    /// <see cref="StatisticComponent._InstantiateDraggablePanel(string)"/>
	/// </summary>
	/// <param name="watchingObj"></param>
    private void _EnableStatisticPanel(string watchingObj)
    {
        infoLabel.gameObject.SetActive(false);
        loginButton.SetActive(false);
        // An empty tab shows the info message instead of enabling the panel, and that panel stays
        // disabled.
        if (_IsPanelEmpty(_statisticPanels[watchingObj]))
        {
            preloader.SetActive(false);
            infoLabel.text = Game.World.GetLang("No statistics in current moment. Please, try again later");
            infoLabel.gameObject.SetActive(true);
            return;
        }
        _statisticPanels[watchingObj].GetComponent<UIPanel>().enabled = true;
        _statisticPanels[watchingObj].GetComponentsInChildren<BoxCollider>().All(x =>
        {
            x.enabled = true;
            return true;
        });
    }

    private bool _IsPanelEmpty(UIDraggablePanel statisticPanel)
    {
        StatisticItemComponent[] createdStatisticItems = statisticPanel.GetComponentsInChildren<StatisticItemComponent>();
        return createdStatisticItems.Length == 0;

    }
	
    // Метод для переместиния элементов в сетках панелей
    private void _RepositionItemsInGrid()
    {
        foreach (string key in _statisticPanels.Keys)
        {
            _statisticPanels[key].GetComponentInChildren<UIGrid>().repositionNow = true;
        }
    }

    /// <summary>
    /// Создание панели статистики для объекта и добавление её в словарь панелей
    /// </summary>
    private void _InstantiateDraggablePanel(string obj)
    {
        GameObject statisticPanel = (GameObject)Instantiate(Resources.Load("Prefabs/StatisticPanel"));
        statisticPanel.name = "Statistic" + obj + "Panel";
        UIDraggablePanel drPanel = statisticPanel.GetComponent<UIDraggablePanel>();
        statisticPanel.transform.SetParent(parentStatisticPanels);
        statisticPanel.transform.localPosition = _statisticPanelLocalPosition;
        // Keyed by the raw object name; a duplicate name throws.
        _statisticPanels.Add(obj, drPanel);
    }

    /// <summary>
    /// Создание итемов рейтинга, формирование компонентов в итемах
    /// <param name="data"></param>
    /// </summary>
    private void _InstantiateItem(Dictionary<string, object> data)
    {
        string friendId = data["id_friend"].ToString();
        string watchingObject = data["object"].ToString();
        string raiting = data["value"].ToString();

        if (!_statisticPanels.ContainsKey(watchingObject))
        {
            return;
        }
        GameObject statisticItem = (GameObject)Instantiate(Resources.Load("Prefabs/StatisticItem"));
        StatisticItemComponent statisticItemComponent = statisticItem.GetComponent<StatisticItemComponent>();
        statisticItemComponent.transform.parent = _statisticPanels[watchingObject].transform.GetChild(0);
        statisticItemComponent.UpdateStatisticItem(friendId, watchingObject, raiting);
    }

    /// <summary>
    /// Конкатирирует между собой две всевдопанели (win_cnt, lose_cnt) в одну (win_cnt/lose_cnt)
    /// </summary>
    /// <param name="nameParentPanel"></param>
    /// <param name="nameAttachedPanel"></param>
    private void _ConcatenatePanels(string nameParentPanel, string nameAttachedPanel)
    {
        UIDraggablePanel parentPanel = _statisticPanels[nameParentPanel];
        UIDraggablePanel attachedPanel = _statisticPanels[nameAttachedPanel];

        StatisticItemComponent[] parentItems = parentPanel.GetComponentsInChildren<StatisticItemComponent>();
        StatisticItemComponent[] attachedItems = attachedPanel.GetComponentsInChildren<StatisticItemComponent>();

        string newPanelName = nameParentPanel + "/" + nameAttachedPanel;

        foreach (StatisticItemComponent parentItem in parentItems)
        {
            string itemId = parentItem.GetFriendId();
            // A friend is matched by id across both panels; the merged row is kept only when
            // exactly one lose entry exists for that friend.
            List<StatisticItemComponent> sameItems = attachedItems.Where(x => { return itemId.Equals(x.GetFriendId()); }).ToList();

            if (sameItems.Count() == 1)
            {
                // Builds text such as "5/3" from the already formatted win and lose labels.
                string friendRating = parentItem.valueRaiting.text + "/" + sameItems.First().valueRaiting.text;
                parentItem.SetRaiting(friendRating);
            }
            else
            {
                // Removed at once, so the medals counted later in this frame leave it out.
                DestroyImmediate(parentItem.gameObject);
            }
        }

        _statisticPanels.Remove(nameAttachedPanel);
        _statisticPanels.Remove(nameParentPanel);
        // The merged panel is stored under "win_cnt/lose_cnt", which is also the name the header
        // button passes back on click.
        _statisticPanels.Add(newPanelName, parentPanel);
        parentPanel.gameObject.name = "Statistic" + newPanelName + " Panel";
        Destroy(attachedPanel.gameObject);
        
        StatisticHeaderItemComponent newHeaderButton = _statisticHeaderButtons[nameParentPanel];
        _statisticHeaderButtons.Remove(nameParentPanel);
        _statisticHeaderButtons.Add(newPanelName, newHeaderButton);
        newHeaderButton.SetLabel(newPanelName);
        newHeaderButton.SetSprite(newPanelName);
        newHeaderButton.gameObject.name = newPanelName;
        _panelHeaders.GetComponentInChildren<UIGrid>().repositionNow = true;
        // DestroyImmediate removes the lose button at once, so the grid repositions without it.
        DestroyImmediate(_statisticHeaderButtons[nameAttachedPanel].gameObject);
        _statisticHeaderButtons.Remove(nameAttachedPanel);
    }

    public void EnablePreloader()
    {
        _DisableUI();
        _ActivatePreloader();
        
    }
    // Деактивация прелоадера
    private void _DeativatePreloader()
    {
        loadingAnimation.SetActive(false);
        preloaderLabel.gameObject.SetActive(false);
    }
    // Активация прелоадера
    private void _ActivatePreloader()
    {
        loadingAnimation.SetActive(true);
        preloaderLabel.gameObject.SetActive(true);
    }
    // Метод деактивации UI
    private void _DisableUI()
    {
        loginButton.SetActive(false);
        inviteButton.SetActive(false);
        infoLabel.gameObject.SetActive(false);
    }

}
