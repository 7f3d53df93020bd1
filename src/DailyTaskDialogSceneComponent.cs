/*
 * Shows the daily gift dialog. Each call removes the previous gift items, activates the dialog and
 * creates one DailyGiftItem prefab per reward entry inside the grid, doubling values on a double
 * bonus. Each item is filled by child index: its name label, its count label and its icon sprite.
 */
using Norveren;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DailyTaskDialogSceneComponent : SceneComponent
{
	[SerializeField]
	private UILabel _titleDialog;
	[SerializeField]
	private UIGrid _giftGrid;
    [SerializeField]
    private GameObject adColonyBonusButton;

    /// <summary>
    /// Child indexes inside the DailyGiftItem prefab; the order of its children must match them.
    /// </summary>
    private const int GIFT_NAME  = 0;
    private const int GIFT_COUNT = 1;
    private const int GIFT_ICON = 2;
    /// <summary>
    /// This shares the value 2 with GIFT_ICON but is unrelated: it is the multiplier applied to
    /// each reward value.
    /// </summary>
    private const int DOUBLE_BONUS = 2;
    private const string COINS = "coins";
    private const string MAGIC = "magic";
    private const string ICON = "_icon";
    private const string MONEY_ICON = "10000 coins pack";

	private MainSceneController _mainSceneController;
	private List<GameObject> _instantiatedGifts = new List<GameObject>();

    public void InitializeDailyTaskDialog(Dictionary<string,int> reward, bool isDoubleBonus = false)
    {
		_mainSceneController = (MainSceneController) SceneController.GetInstance();
        // A listener is added on every call, which hides the bonus button when that event fires.
        _mainSceneController.AddListener("on_click_adcolony_bonus_button", _OnClickAdColonyBonusButton);

		// Items from an earlier call are destroyed first, so repeated calls don't pile items up in
		// the grid.
		_ResetInstantiatedGifts();
       	gameObject.SetActive(true);
        foreach (string giftName in reward.Keys)
        {
            int value = reward[giftName];
            if (isDoubleBonus)
            {
                value *= DOUBLE_BONUS;
            }
            _InstantiateGiftItem(giftName, value);
        }
    }

    /// <summary>
    /// A name containing "magic" shows the text after its first underscore: for example,
    /// "magic_fire" gives the label "fire" and the icon "fire_icon". Such a name needs at least one
    /// underscore, or split[1] is out of range. Every other name shows "coins", with the icon
    /// "10000 coins pack_icon" in lowercase.
    /// </summary>
    private void _InstantiateGiftItem(string giftName, int giftValue)
    {
        string magicName = COINS;
        if (giftName.Contains(MAGIC))
        {
            String[] split = giftName.Split('_');
            magicName = split[1];  
        }
        string prefabPath = "Prefabs/DailyGiftItem";
        GameObject newGiftItem = (GameObject) Instantiate(Resources.Load(prefabPath));
        newGiftItem.transform.parent = _giftGrid.transform;
	
		// Setting this flag makes the UIGrid lay out its children again, including the item just
		// added.
		_giftGrid.repositionNow = true;
		_instantiatedGifts.Add(newGiftItem);
        UILabel giftLabel = newGiftItem.transform.GetChild(GIFT_NAME).gameObject.GetComponent<UILabel>();
        giftLabel.text = magicName;

        UILabel giftValueLabel = newGiftItem.transform.GetChild(GIFT_COUNT).gameObject.GetComponent<UILabel>();
        giftValueLabel.text = giftValue.ToString();
        if (magicName.Equals(COINS))
        {
            magicName = MONEY_ICON;
        }
        UISprite giftIcon = newGiftItem.transform.GetChild(GIFT_ICON).gameObject.GetComponent<UISprite>();
        giftIcon.spriteName = magicName.ToLower()+ICON;
    }
 
	/// <summary>
	/// Hides the dialog and then asks the scene controller to open the daily task panel.
	/// </summary>
	public void OnClickButtonYes()
	{
		gameObject.SetActive(false);
		_mainSceneController.OpenDailyTaskPanel();
	}

    private void _OnClickAdColonyBonusButton(Norveren.Event.GameEvent evnt)
    { 
        adColonyBonusButton.SetActive(false);
    }

	private void _ResetInstantiatedGifts()
	{
		foreach(GameObject giftGameObject in _instantiatedGifts)
		{
			DestroyImmediate(giftGameObject);
		}
		_instantiatedGifts.Clear();
	}
}
