/*
 * Drives the daily-task feature through the main menu: stars reach it either as progress events or
 * as stars collected in campaign matches, a day completes at ten, and the day's gift from the
 * seven-day table goes into the inventory or money. The PlayerPrefs keys carry the day's state
 * between runs. Menu writes the test's prefs after building the Play and before loading
 * MainMobile, so the scene's start reads them. Matches, Marked and Starting read the result back
 * from the scene and from the texts Play collects. The tests share the World, Grid, PlayerPrefs
 * and storage singletons, so each test begins with a new Play.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CloudServer;
using Game;
using Norveren.Event;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The daily tasks, their gifts and the inventory in the main menu.</summary>
    public class DailyTests
    {
        /// <summary>
        /// Read once, when the class loads; the tests build the stored "day:dayOfYear" values from
        /// it, such as "1:" + Today for day 1 done today and Today - 1 for yesterday.
        /// </summary>
        private static readonly int Today = DateTime.Now.DayOfYear;

        /// <summary>A later launch of the main menu, its UI camera on, with PREFS (ints or strings, as the game writes them).</summary>
        private static Play Menu(params (string key, object value)[] prefs)
        {
            // The Play starts with no scene and the two prefs of a later launch with race 0; the
            // caller's prefs are set after this line, so they can overwrite these.
            Play play = new Play(null, ("gameWasPlayed", "true"), ("playersRace", "0"));
            foreach ((string key, object value) in prefs)
            {
                // Ints go through SetInt and every other value is cast to string, so a value of
                // another type throws InvalidCastException here.
                if (value is int number)
                {
                    PlayerPrefs.SetInt(key, number);
                }
                else
                {
                    PlayerPrefs.SetString(key, (string)value);
                }
            }
            // The scene loads only after all prefs are written; three seconds is past the 1.5
            // seconds after which MainMenuTests finds the UI camera on.
            Engine.LoadScene("MainMobile");
            play.Run(3f);
            return play;
        }

        /// <summary>
        /// Campaign matches from the main menu: each collects its level's three stars as killed
        /// starred units do, then goes back to the menu. Returns the completion notices each showed.
        /// </summary>
        private static List<int> Matches(Play play, int count)
        {
            // One entry per match: the number of completion notices shown. With a ten-star day and
            // three stars a match, the stars reach 3, 6, 9 and then 12, so four matches give {0,
            // 0, 0, 1}.
            List<int> notices = new List<int>();
            for (int i = 0; i < count; i++)
            {
                play.Do("call OnClickSingleButton");
                play.Run(2f);
                play.Do("press LevelPoint1");
                play.Run(3f);
                // Flying every Star in the scene to the panel counts as collecting it; the half
                // second after this lets the notice appear before it is counted.
                foreach (Star star in UnityEngine.Object.FindObjectsOfType<Star>())
                {
                    star.FlyToStarsPanel();
                }
                play.Run(0.5f);
                notices.Add(play.Texts.Count(t => t == "Message: Daily task completed!"));
                // The notice is counted before the reload, while the match scene's texts are still
                // there.
                Engine.LoadScene("MainMobile");
                play.Run(3f);
            }
            return notices;
        }

        private static Transform Day(int day, string child)
        {
            // GameObject.Find returns null for a missing or inactive object, so this throws
            // NullReferenceException when the day's row is not shown.
            return GameObject.Find("Day" + day).transform.Find(child);
        }

        private static int Marked()
        {
            // Counts days 1 to 7 whose "Completed" sprite is enabled; after day 1 is done it is 1.
            return Enumerable.Range(1, 7).Count(day => Day(day, "Completed").GetComponent<UISprite>().enabled);
        }

        private static List<string> Starting(Play play, params string[] prefixes)
        {
            // Keeps the matching texts in their order, so the list assertions also check order;
            // "Gift" matches "GiftName" and "GiftCount" but not "DayGift".
            return play.Texts.Where(t => prefixes.Any(t.StartsWith)).ToList();
        }

        [Fact]
        public void TheTableShowsTenStarsOfMatchesGrantTheDaysGiftIntoTheInventoryAndTheNextDayShowsTheNextGift()
        {
            Play play = Menu();
            Assert.Equal(new[] { "DayGift: x1", "DayGift: x100", "DayGift: x200", "DayGift: x1", "DayGift: x300", "DayGift: x1", "DayGift: Each magic x1" }, Starting(play, "DayGift"));
            Assert.Equal("Today", Day(1, "DayLabel").GetComponent<UILabel>().text);
            Assert.True(play.Shows("CollectedStars: 0"));
            // Single requires exactly one Timer text, in the form hh:mm:ss.
            Assert.Matches(@"^Timer: \d\d:[0-5]\d:[0-5]\d$", Starting(play, "Timer").Single());

            // The tenth star completes the day in the fourth match, whose notice shows once; the menu grants the gift.
            Assert.Equal(new[] { 0, 0, 0, 1 }, Matches(play, 4));
            Assert.Equal(new[] { "GiftName: fireball", "GiftCount: 1" }, Starting(play, "Gift"));
            Assert.True(play.Shows("ChallengeInfo: Next challenge in:") && !play.Shows("CollectedStars"));
            Assert.Equal(1, Marked());
            // Each magic starts at 3, as the inventory below shows for the others, so one fireball
            // gift makes 4.
            Assert.Equal(4, UserStorageComponent.GetInstance().GetProductCount("magic_fireball"));
            // Day 1 is recorded as done on today's day of the year; current_day_key holds the day
            // of the year itself.
            Assert.Equal("1:" + Today, PlayerPrefs.GetString("daily_task_completed"));
            Assert.Equal(1, PlayerPrefs.GetInt("last_completed_daily_task_day"));
            Assert.Equal(Today, PlayerPrefs.GetInt("current_day_key"));

            // The video bonus: the ads stand-in has no video, so nothing more is granted.
            play.Do("press BonusButton");
            play.Run(0.5f);
            Assert.True(play.Shows("Message: Sorry, there are no available videos at the moment. Please, try again later"));
            Assert.False(play.Shows("x2 for a video"));
            Assert.Equal(4, UserStorageComponent.GetInstance().GetProductCount("magic_fireball"));
            play.Do("press OkButton");
            Assert.Null(GameObject.Find("DailyGiftDialog"));
            play.Do("call OnClickInventoryButton");
            // The inventory lists fireball, teleport, lightning and freeze in that order.
            Assert.Equal(new[] { "Name: fireball", "Count: x4", "Name: teleport", "Count: x3", "Name: lightning", "Count: x3", "Name: freeze", "Count: x3" }, Starting(play, "Name", "Count"));

            // The next day's run: the PlayerPrefs this run left, the day of the year one back, without the pending-gift flag
            // that only the cloud's confirmation clears (offline it stays, and each start grants the gift again).
            play = Menu(("daily_task_completed", "1:" + (Today - 1)), ("last_completed_daily_task_day", 1), ("current_day_key", Today - 1), ("player_started_first_daily_task", Today - 1));
            // With day 1 done yesterday, day 2 is today's, and the stars start again at zero.
            Assert.Equal("Today", Day(2, "DayLabel").GetComponent<UILabel>().text);
            Assert.Equal(1, Marked());
            Assert.True(play.Shows("CollectedStars: 0") && !play.Shows("GiftName"));
            Assert.Equal(new[] { 0, 0, 0, 1 }, Matches(play, 4));
            Assert.Equal(new[] { "GiftName: coins", "GiftCount: 100" }, Starting(play, "Gift"));
            // 1000 coins, as the offline menu shows at start, plus the day 2 gift of 100.
            Assert.Equal(1100, UserStorageComponent.GetInstance().GetMoneyCount());
            Assert.Equal(2, Marked());
        }

        [Fact]
        public void OnlineTheInventoryFollowsTheCloudStorageAndTheCloudsSevenDayTableGivesTheGiftStoredInTheCloud()
        {
            using (CloudTests.CloudRun cloud = new CloudTests.CloudRun())
            {
                Cloud server = cloud.Server;
                // The cloud account the game reads: 500 money and the magic counts; magic_flash is
                // shown as lightning in the inventory.
                string id = server.AddUser(Engine.DeviceId, "0", ("money", 500), ("magic_fireball", 7), ("magic_flash", 1), ("magic_freeze", 0), ("magic_teleport", 2));
                // Day 4 was done yesterday, so today is day 5.
                Play play = Menu(("daily_task_completed", "4:" + (Today - 1)));
                play.Do("call OnClickInventoryButton");
                Assert.Equal(new[] { "Name: fireball", "Count: x7", "Name: lightning", "Count: x1", "Name: freeze", "Count: x0", "Name: teleport", "Count: x2" }, Starting(play, "Name", "Count"));
                // The cloud's gift table is kept in listGiftsData, and it differs from the offline
                // table checked in the first test.
                Assert.Contains("\"money\":100", PlayerPrefs.GetString("listGiftsData"));

                for (int i = 0; i < 10; i++)
                {
                    // Ten progress events complete the day without playing a match.
                    World.GetInstance().Dispatch(DailyTaskProgressManager.EVENT_ON_UPDATE_DAILY_PROGRESS, new GameEvent(1));
                }
                Engine.LoadScene("MainMobile");
                play.Run(3f);
                Assert.Equal(new[] { "DayGift: x100", "DayGift: x1", "DayGift: x200", "DayGift: Each magic x1", "DayGift: x400", "DayGift: x1", "DayGift: x500" }, Starting(play, "DayGift"));
                // Day 5 of the cloud table is x400, granted as coins.
                Assert.Equal(new[] { "GiftName: coins", "GiftCount: 400" }, Starting(play, "Gift"));
                Assert.Empty(Starting(play, "Name", "Count"));
                // 500 on the server plus 400 gives 900; the cleared reward_player flag shows that
                // the cloud confirmed the grant.
                Assert.Equal(900, server.Count(id, "money"));
                Assert.False(PlayerPrefs.HasKey("reward_player"));

                // A further start grants nothing more and shows the cloud's 900.
                Engine.LoadScene("MainMobile");
                play.Run(3f);
                Assert.False(play.Shows("GiftName"));
                Assert.True(play.Shows("Coins: Coins: [FFA500]900"));
                Assert.Equal(900, server.Count(id, "money"));
            }
        }

        /// <summary>A gift still pending at a start reaches the cloud once, though the storage is not there yet when it is granted.</summary>
        [Fact]
        public void APendingGiftAtAColdStartReachesTheCloudOnce()
        {
            using (CloudTests.CloudRun cloud = new CloudTests.CloudRun())
            {
                string id = cloud.Server.AddUser(Engine.DeviceId, "0", ("money", 500), ("magic_fireball", 7));
                // Day 1 is done today and reward_player is still set, as a start with a gift not
                // yet confirmed finds it.
                Play play = Menu(("daily_task_completed", "1:" + Today), ("last_completed_daily_task_day", 1), ("reward_player", ""));
                play.Run(1f);
                // 7 fireballs on the server plus the day 1 gift makes 8, and only once.
                Assert.Equal(8, cloud.Server.Count(id, "magic_fireball"));
                Assert.False(PlayerPrefs.HasKey("reward_player"));
            }
        }

        [Fact]
        public void StarsCountToTenOnceADayAndTheTenthCompletesTheNextDay()
        {
            // Day 2 was done yesterday, so the stars below count toward day 3.
            new Play(null, ("daily_task_completed", "2:" + (Today - 1)));
            PlayerPrefs.SetInt("last_completed_daily_task_day", 2);
            PlayerPrefs.SetInt("current_day_key", Today);
            int completed = 0;
            World.GetInstance().AddListener(DailyTaskProgressManager.EVENT_ON_DAILY_TASK_COMPLETED, e => completed++);
            Action<int> stars = n =>
            {
                for (int i = 0; i < n; i++)
                {
                    World.GetInstance().Dispatch(DailyTaskProgressManager.EVENT_ON_UPDATE_DAILY_PROGRESS, new GameEvent(1));
                }
            };

            // Nine stars are stored, but no gift is pending and no completion event has fired.
            stars(9);
            Assert.Equal(9, PlayerPrefs.GetInt("collected_stars"));
            Assert.False(PlayerPrefs.HasKey("reward_player") || completed > 0);
            // The tenth star records day 3 as done today, sets the pending gift and resets the
            // count to 0.
            stars(1);
            Assert.Equal("3:" + Today, PlayerPrefs.GetString("daily_task_completed"));
            Assert.True(PlayerPrefs.HasKey("reward_player"));
            Assert.Equal(0, PlayerPrefs.GetInt("collected_stars"));
            // Once the day is done, twelve more stars add nothing and fire no second completion.
            stars(12);
            Assert.Equal(0, PlayerPrefs.GetInt("collected_stars"));
            Assert.Equal(1, completed);
        }

        [Theory]
        [InlineData(3, 2, 4, 1, 0)] // day 3 done two days ago: back to day 1, its stars and pending gift dropped
        [InlineData(7, 1, 0, 7, 0)] // the last day done yesterday: it is today's again
        [InlineData(0, 1, 6, 1, 0)] // the first day started yesterday, unfinished: its stars dropped
        [InlineData(0, 0, 6, 1, 6)] // ... started today: its stars kept
        public void AtStartAMissedDayRestartsTheLastDayStaysAndStarsOfAnUnfinishedEarlierDayAreDropped(int doneDay, int daysAgo, int stars, int today, int shownStars)
        {
            List<(string, object)> prefs = new List<(string, object)> { ("collected_stars", stars) };
            // A doneDay of 0 means no day is finished yet, so only the date the first task started
            // is set.
            prefs.Add(doneDay > 0 ? ("daily_task_completed", doneDay + ":" + (Today - daysAgo)) : ("player_started_first_daily_task", Today - daysAgo));
            // The pending-gift flag is set only when the last done day is more than a day back;
            // the final assertion checks that the start drops it.
            if (daysAgo > 1)
            {
                prefs.Add(("reward_player", ""));
            }
            Play play = Menu(prefs.ToArray());
            Assert.Equal("Today", Day(today, "DayLabel").GetComponent<UILabel>().text);
            // Every day before today's is marked; for the first row, the restart at day 1 leaves
            // none marked.
            Assert.Equal(today - 1, Marked());
            Assert.Equal(today - 1, PlayerPrefs.GetInt("last_completed_daily_task_day"));
            Assert.True(play.Shows("CollectedStars: " + shownStars));
            Assert.Equal(shownStars, PlayerPrefs.GetInt("collected_stars"));
            Assert.False(PlayerPrefs.HasKey("reward_player") || play.Shows("GiftName"));
        }
    }
}
