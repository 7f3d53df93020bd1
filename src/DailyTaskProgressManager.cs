/*
 * Counts stars toward the daily task in PlayerPrefs. If the stored completion record shows a task
 * was already completed on the current day of the year, stars are ignored. Reaching 10 stars
 * writes a new completion record, clears the reward flag and the star count, and dispatches
 * EVENT_ON_DAILY_TASK_COMPLETED through the World.
 */
using Game;
using System;
using System.Text;
using UnityEngine;
using Norveren.Event;

public class DailyTaskProgressManager
{
    public const string EVENT_ON_UPDATE_DAILY_PROGRESS = "on_update_daily_progress";
    public const string EVENT_ON_DAILY_TASK_COMPLETED = "on_daily_task_completed";

    public const int DEFAULT_STARS_COUNT = 1;

    public DailyTaskProgressManager()
    { 
    }

    public void UpdateProgress(int starsCount)
    { 
        // The record is stored as "completedCount:day", with "0" meaning no task has been
        // completed yet. Only the day part after the colon is checked.
        string lastCompletedDailyTask = PlayerPrefs.GetString("daily_task_completed","0");
        if (lastCompletedDailyTask != "0")
        {
            string[] completedInfo = lastCompletedDailyTask.Split(':');
            int lastPlayedDay      = Convert.ToInt32(completedInfo[1]); 
            
            if (_IsLastPlayedDayCurrentDay(lastPlayedDay))
            {
                Debug.Log("DailyTaskProgress::UpdateProgress [Player completed task on this day. Return]");
                return;
            }
        }
        int collectedStars = PlayerPrefs.GetInt("collected_stars", 0);
        collectedStars += starsCount;
        PlayerPrefs.SetInt("collected_stars", collectedStars);
        Debug.Log("DailyTaskProgress::UpdateProgress [collectedStars " + collectedStars + " ]");
		PlayerPrefs.Save();
        
        // Example: 8 stored stars plus 3 gives 11, which reaches 10. With
        // last_completed_daily_task_day 2 and current_day_key 45 the record becomes "3:45", and
        // the star count is reset to 0.
        if (collectedStars >= 10){
            int lastCompletedDay = PlayerPrefs.GetInt("last_completed_daily_task_day");
            int currentDay       = PlayerPrefs.GetInt("current_day_key");
            PlayerPrefs.SetString("daily_task_completed", lastCompletedDay + 1 + ":" + currentDay);
            PlayerPrefs.SetString ("reward_player", string.Empty);
			PlayerPrefs.SetInt("collected_stars",0);
			PlayerPrefs.Save();
			
			GameEvent evnt = new GameEvent ();
			World.GetInstance ().Dispatch (EVENT_ON_DAILY_TASK_COMPLETED, evnt);
        }
    }

    /// <summary>
    /// Only the day of the year is compared, so the same calendar date in another year also counts
    /// as the same day.
    /// </summary>
    private bool _IsLastPlayedDayCurrentDay(int lastPlayedDay)
    {
        return lastPlayedDay == DateTime.Now.DayOfYear;
    }
}
