/*
 * Renders the strip of daily-task days. Each entry in _dailyTaskDays is a day object, looked up by
 * the child names DayGift, DayLabel, Completed and DaySprite. Gift labels come from the checks on
 * DailyTasksComponent. The progress call marks finished days and highlights the current one, and
 * Update refreshes the countdown label once InitializeTimer has created the timer. Opening the
 * gift dialog is handed to DailyTaskDialogSceneComponent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Norveren;

public class DailyTaskViewSceneComponent : SceneComponent
{

    private const string DAY_GIFT_LABEL_CHILD                    = "DayGift";
    private const string CURRENT_DAY_LABEL_CHILD                 = "DayLabel";
    private const string COMPLETED_SPRITE_CHILD                  = "Completed";
    private const string CURRENT_DAILY_TASK_SPRITE_DAY           = "DaySprite";
    private const string NEXT_CHALLENGE_INFO_LABEL               = "Next challenge in:";
    private const string ONE_RANDOM_MAGIC_GIFT_LABEL             = "x1";
    private const string EACH_MAGIC_GIFT_LABEL                   = "Each magic x1";
    private const string TODAY_LABEL                             = "Today";
    private const int    NEW_LOCAL_SCALE_X                       = 60;
    private const int    NEW_LOCAL_SCALE_Y                       = 80;

    [SerializeField]
    private UILabel _collectedStarsLabel;
    [SerializeField]
    private UILabel _challengeInfoLabel;
    [SerializeField]
    private List<GameObject> _dailyTaskDays = new List<GameObject>();
    [SerializeField]
    private DailyTaskDialogSceneComponent _dailyTaskDialog;
    [SerializeField]
    private UILabel timeLabel;

    private DailyTasksComponent _dailyTaskComponent;
    private RealTimer _realTimer;
    /// <summary>
    /// The RGBA bytes of the highlight colour given to the current day's sprite.
    /// </summary>
    private enum GreenColor
    {
        R = 94,
        G = 176,
        B = 0,
        A = 255
    }

    /// <summary>
    /// This keeps the component for later label checks. dayIndex must be a valid index into
    /// _dailyTaskDays.
    /// </summary>
    public void InitializeDaysLabels(DailyTask.Gift gift, int dayIndex, DailyTasksComponent dailyTaskComponent)
    {
        _dailyTaskComponent = dailyTaskComponent;

        Transform giftDayTransform    = _dailyTaskDays[dayIndex].transform;
        Transform dayLabelTransform   = giftDayTransform.FindChild(DAY_GIFT_LABEL_CHILD);
        UILabel  dayLabel             = dayLabelTransform.GetComponent<UILabel>();
        dayLabel.text                 = _MakeStringForDayGiftLabel(gift);
    }

	/// <summary>
	/// Until InitializeTimer runs there is no timer, and the label is left alone; after that it is
	/// rewritten every frame.
	/// </summary>
	void Update () {
		if (_realTimer == null) {
			return;
		}
		timeLabel.text = _realTimer.GetCurrentTime ();
	}

    /// <summary>
    /// The checks run in order, money first. A reward of 150.0 under "money" becomes "x150": the
    /// value is converted to double and then truncated to int. Money-only and money-plus-magic
    /// gifts both show just the amount.
    /// </summary>
    private string _MakeStringForDayGiftLabel(DailyTask.Gift gift)
    {
        if (_dailyTaskComponent.IsOnlyMoneyGift(gift))
        {
            return "x" + (int)System.Convert.ToDouble(gift.reward["money"]);
        }
        else
        if (_dailyTaskComponent.IsMoneyAndMagicGift(gift))
        {
            return "x" + (int)System.Convert.ToDouble(gift.reward["money"]);
        }
        else
        if (_dailyTaskComponent.IsOnlyOneMagicGift(gift))
        {
            return ONE_RANDOM_MAGIC_GIFT_LABEL;
        }

        return EACH_MAGIC_GIFT_LABEL;
    }

    public void InitializeCollectedStarsLabel(int starsCount)
    {
        _collectedStarsLabel.text = starsCount.ToString();
    }

	public void InitializeTimer()
	{
		_realTimer = new RealTimer ();
	}

    /// <summary>
    /// On the same day, the highlighted day is the one just finished. For example, with
    /// lastCompleted 3 the index is 2, the info label switches to the countdown text and the star
    /// counter is hidden. Otherwise index 3 is marked "Today". In both cases days 0 to 2 show their
    /// Completed sprite.
    /// </summary>
    public void InitializeDailyTasksViewDueToCurrentPlayerProgress(int lastCompletedDailyTaskDay, bool isPlayerOnSameDay)
    {
        int currentDailyTaskDay      = lastCompletedDailyTaskDay;
        if (isPlayerOnSameDay)
        {
            currentDailyTaskDay     = lastCompletedDailyTaskDay - 1;
            _challengeInfoLabel.text = NEXT_CHALLENGE_INFO_LABEL;
            _collectedStarsLabel.gameObject.SetActive(false);
        }

        Transform dayLabelTransform             = _dailyTaskDays[currentDailyTaskDay].transform.Find(CURRENT_DAY_LABEL_CHILD);
        dayLabelTransform.gameObject.GetComponent<UILabel>().text = TODAY_LABEL;
        
        for (int i = 0; i < lastCompletedDailyTaskDay; i++)
        {
            Transform day             = _dailyTaskDays[i].transform;
            Transform completedSprite = day.FindChild(COMPLETED_SPRITE_CHILD);
            completedSprite.GetComponent<UISprite>().enabled = true;
        }

        Transform currentDaySpriteTransform        = _dailyTaskDays[currentDailyTaskDay].transform.Find(CURRENT_DAILY_TASK_SPRITE_DAY);
        // Width and height become 60 and 80, and z is copied from this component's own scale.
        currentDaySpriteTransform.localScale       = new Vector3(NEW_LOCAL_SCALE_X, NEW_LOCAL_SCALE_Y, gameObject.transform.localScale.z);
        UISprite currentDaySprite                  = currentDaySpriteTransform.GetComponent<UISprite>();
        currentDaySprite.color                     = new Color32((byte)GreenColor.R,(byte)GreenColor.G,(byte)GreenColor.B,(byte)GreenColor.A);
    }

    public int GetDailyTaskDaysCount()
    {
        return _dailyTaskDays.Count;
    }

    /// <summary>
    /// The reward and the double-bonus flag are passed straight to the dialog, which doubles the
    /// values itself.
    /// </summary>
    public void ActivateDailyTaskGiftDialog(Dictionary<string,int> reward, bool isDoubleBonus = false)
    {
        _dailyTaskDialog.InitializeDailyTaskDialog(reward, isDoubleBonus);
    }


}
