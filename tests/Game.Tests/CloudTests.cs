/*
 * Runs the game's cloud account, storage and shop flows end to end. Each test opens a CloudRun,
 * which starts a local cloud server and points the engine's host map at it. It then drives a scene
 * through Play and compares what the screen shows and what UserStorageComponent holds with the
 * counts the server stored, read with Server.Count. The server stays up only inside the using
 * block, and disposing it restores the earlier host map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CloudServer;
using Game;
using Norveren.Cloud.User;
using Norveren.Event;
using StandIn;
using UnityEngine;
using Xunit;
using Product = Norveren.Cloud.Shop.Product;

namespace Game.Tests
{
    /// <summary>The cloud account, its storage and the shop, against the cloud stand-in.</summary>
    public class CloudTests
    {
        /// <summary>The cloud stand-in on a free loopback port, with the game's fixed hosts pointed at it while it lives.</summary>
        internal sealed class CloudRun : IDisposable
        {
            public readonly Cloud Server = new Cloud();
            /// <summary>
            /// Holds the map that was in force before construction. The constructor assigns a new
            /// dictionary instead of editing this one, so Dispose can put it back unchanged.
            /// </summary>
            private readonly Dictionary<string, string> _hostMap = Engine.HostMap;

            public CloudRun()
            {
                // Started before the map is built, because the next line reads Server.Address.
                Server.Start();
                // Maps every host in Cloud.Hosts to the server's address, ignoring letter case. A
                // later Remove on Engine.HostMap therefore changes only this run's copy.
                Engine.HostMap = Cloud.Hosts.ToDictionary(host => host, host => Server.Address, StringComparer.OrdinalIgnoreCase);
            }

            public void Dispose()
            {
                // Puts the earlier map back first, so no later request is sent to a server that
                // has stopped.
                Engine.HostMap = _hostMap;
                Server.Stop();
            }
        }

        /// <summary>A later launch of the main menu, run until the storage is synchronized.</summary>
        private static Play Online(params (string key, string value)[] prefs)
        {
            // gameWasPlayed is appended after the caller's prefs. The three-second run gives login
            // or signup and the storage sync time to finish before the caller asserts.
            Play play = new Play("MainMobile", prefs.Append(("gameWasPlayed", "true")).ToArray());
            play.Run(3f);
            return play;
        }

        /// <summary>
        /// Null when the game is offline, as the end of the first test checks.
        /// </summary>
        private static User CloudUser => UserStorageComponent.GetInstance().GetUser();

        [Fact]
        public void ANewPlayerSignsUpStoresTheStarterSetAndItsResultsAndTheFileKeepsThemOffline()
        {
            string id;
            using (CloudRun cloud = new CloudRun())
            {
                // No user on the server matches this device, so the launch must sign up. The new
                // account gets 1000 money and 3 magic_teleport.
                Play play = Online();
                Assert.Contains(play.Log, line => line.Contains("/user/signup/"));
                id = PlayerPrefs.GetString("CLOUD_USER_ID");
                Assert.Equal(1000, cloud.Server.Count(id, "money"));
                Assert.Equal(3, cloud.Server.Count(id, "magic_teleport"));
                Assert.True(play.Shows("Coins: Coins: [FFA500]1000"));
                // The preloader text is gone once the sync has ended.
                Assert.False(play.Shows("PreloaderText"));

                // Two single-game wins and one PvP loss give the server win_cnt 2 and lose_cnt 1.
                World.GetInstance().Dispatch("OnSingleGameFinished", new GameEvent(true));
                World.GetInstance().Dispatch("OnPvpGamerFinished", new GameEvent(false));
                World.GetInstance().Dispatch("OnSingleGameFinished", new GameEvent(true));
                UserStorageComponent.GetInstance().UpdateMaximumLevelStatistic(false, 3);
                play.Run(0.5f);
                UserStorageComponent.GetInstance().UpdateMaximumLevelStatistic(false, 4);
                // Money goes from 1000 to 1250 locally, and UpdateMoney sends that total to the
                // server.
                UserStorageComponent.GetInstance().AddMoney(250);
                UserStorageComponent.GetInstance().UpdateMoney();
                play.Run(0.5f);
                // The counts come back in the order of the key array: win_cnt, lose_cnt,
                // iron_max_level, papirus_max_level, money.
                Assert.Equal(new long?[] { 2, 1, 1, 4, 1250 }, new[] { "win_cnt", "lose_cnt", "iron_max_level", "papirus_max_level", "money" }.Select(obj => cloud.Server.Count(id, obj)));
                Engine.Quit();
            }

            // The local save is named "data" plus the user id plus ".txt", under the persistent
            // data path.
            string file = Path.Combine(Application.persistentDataPath, "data" + id + ".txt");
            // Runs outside the using block, so the hosts are no longer mapped and the game works
            // offline with the id taken from prefs. Coins and wins must come from the file, and
            // CloudUser must be null.
            Play offline = new Play(null, ("gameWasPlayed", "true"), ("CLOUD_USER_ID", id));
            File.Copy(file, Path.Combine(Application.persistentDataPath, "data" + id + ".txt"));
            Engine.LoadScene("MainMobile");
            offline.Run(2f);
            Assert.True(offline.Shows("Coins: Coins: [FFA500]1250"));
            Assert.Equal(2, UserStorageComponent.GetInstance().GetProductCount("win_cnt"));
            Assert.Null(CloudUser);
        }

        [Fact]
        public void TheShopSellsForStoredCoinsOnlyWhenThereAreEnoughAndNothingForUnpaidMoneyOrVideos()
        {
            using CloudRun cloud = new CloudRun();
            // The account is tied to the device id, so Online must log in rather than sign up.
            string id = cloud.Server.AddUser(Engine.DeviceId, "0", ("money", 1000), ("magic_fireball", 3), ("magic_teleport", 0));
            Play play = Online();
            Assert.Contains(play.Log, line => line.Contains("/user/login/"));
            Assert.DoesNotContain(play.Log, line => line.Contains("/user/signup/"));
            play.Do("call OnClickShopButton");
            play.Run(3f);
            Assert.Equal("ShopMobile", Application.loadedLevelName);
            Assert.True(play.Shows("Name: Lightning") && play.Shows("Price: 1200 coins") && play.Shows("Name: 1000 coins pack") && play.Shows("Price: 0.99$"));

            // The first item costs 200 coins: server money falls from 1000 to 800 and
            // magic_fireball rises from 3 to 4.
            play.Do("press BuyButton#1");
            Assert.True(play.Shows("Message: Want to buy?"));
            play.Do("press Yes");
            play.Run(1f);
            Assert.Equal(800, cloud.Server.Count(id, "money"));
            Assert.Equal(4, cloud.Server.Count(id, "magic_fireball"));
            // Gives the screen extra time to show the new coin and item counts.
            play.Run(3f);
            Assert.True(play.Shows("Coins: Coins: [FFA500]800") && play.Shows("Count: 4"));

            // This item needs 1200 coins against 800 stored, so the purchase is refused and
            // magic_teleport stays at 0.
            play.Do("press BuyButton#4");
            play.Do("press Yes");
            play.Run(1f);
            Assert.True(play.Shows("Message: You need  1200 coins"));
            Assert.Equal(0, cloud.Server.Count(id, "magic_teleport"));
            play.Do("press Close");

            // The coins pack is priced in money. The log records the purchase, but stored coins
            // stay at 800 both locally and on the server.
            play.Do("press BuyButton#5");
            play.Do("press Yes");
            play.Run(1f);
            Assert.Contains("coins_1000BUYED ", play.Log);
            Assert.Equal(800, UserStorageComponent.GetInstance().GetMoneyCount());
            Assert.Equal(800, cloud.Server.Count(id, "money"));
            // No video is available, so it grants nothing and magic_fireball stays at 4.
            play.Do("press VideoButton#1");
            play.Run(1f);
            Assert.True(play.Shows("Sorry, there are no available videos at the moment. Please, try again later"));
            Assert.Equal(4, UserStorageComponent.GetInstance().GetProductCount("magic_fireball"));

            play.Do("call OnClickReturnButton");
            play.Run(3f);
            Assert.Equal("MainMobile", Application.loadedLevelName);
            Assert.True(play.Shows("Coins: Coins: [FFA500]800"));
        }

        [Fact]
        public void InAMatchASpellComesFromStockAndAtZeroIsBoughtWithCoinsOrOffersCoinsForUnpaidMoney()
        {
            using CloudRun cloud = new CloudRun();
            // 250 coins, one fireball, no freeze and one teleport.
            string id = cloud.Server.AddUser(Engine.DeviceId, "0", ("money", 250), ("magic_fireball", 1), ("magic_freeze", 0), ("magic_teleport", 1));
            Play play = Online(("playersRace", "0"), ("chapterPlayed_Chapter_0", "true"));
            // Chapter 0 progress is set to 3 before the level map opens, so level point 4 can be
            // chosen.
            PlayerPrefs.SetInt("currentProgressInChapter_0", 3);
            play.Do("call OnClickSingleButton");
            play.Run(3f);
            play.Do("call OnClickLevelPointButton 4");
            play.Run(6f);
            play.Do("call OnClickReadyButton 1");
            play.Run(1f);
            // A spell with zero stock shows "+" instead of a count.
            Assert.True(play.Shows("FireBallCount: 1") && play.Shows("FreezeCount: +"));

            // Targets the first cell that holds a unit that is not allied.
            Cell enemy = UnityEngine.Object.FindObjectsOfType<Cell>().First(c => c.GetUnitBase() != null && !c.GetUnitBase().IsAllied());
            play.Do("call OnClickFireballButton");
            play.Do("press " + enemy.name);
            play.Run(1f);
            Assert.Null(enemy.GetUnitBase());
            // Killing the unit raises local coins from 250 to 350.
            Assert.Equal(350, UserStorageComponent.GetInstance().GetMoneyCount());
            Assert.True(play.Shows("FireBallCount: +"));
            Assert.Equal(0, UserStorageComponent.GetInstance().GetProductCount("magic_fireball"));

            // With zero stock, clicking the spell offers a purchase instead of casting. Paying 200
            // of 350 coins leaves the server at 150 coins and 1 fireball.
            play.Do("call OnClickFireballButton");
            Assert.True(play.Shows("Message: Want to buy?"));
            play.Do("press Yes");
            play.Run(1f);
            Assert.Equal(new long?[] { 150, 1 }, new[] { cloud.Server.Count(id, "money"), cloud.Server.Count(id, "magic_fireball") });
            Assert.True(play.Shows("FireBallCount: 1"));

            // Freeze costs 400 coins and only 150 are stored, so the game offers coins instead.
            // Accepting that offer pays nothing and only writes the unchanged 150 back to the
            // server.
            play.Do("call OnClickFreezeButton");
            play.Do("press Yes");
            play.Run(1f);
            Assert.True(play.Shows("Message: You need  400 coins Do you want to buy coins?"));
            play.Do("press Yes");
            play.Run(1f);
            Assert.Contains(play.Log, line => line.Contains("/storage/update/?count=150&object=money"));
            Assert.Equal(new long?[] { 150, 0 }, new[] { cloud.Server.Count(id, "money"), cloud.Server.Count(id, "magic_freeze") });
            Assert.True(play.Shows("FreezeCount: +"));
            Assert.Equal(150, UserStorageComponent.GetInstance().GetMoneyCount());
        }

        [Fact]
        public void APurchaseNeedsEveryPriceStoredAndTheCloudSellsNoMarketItemForStoredProducts()
        {
            using CloudRun cloud = new CloudRun();
            // 200 coins cover one fireball exactly. gold is an extra stored product that must
            // survive the later purchase attempts.
            string id = cloud.Server.AddUser(Engine.DeviceId, "0", ("money", 200), ("magic_fireball", 0), ("gold", 10));
            Play play = Online();
            ShopMagic shop = new ShopMagic(CloudUser);
            List<string> refusals = new List<string>();
            int bought = 0;
            // Refusal messages are recorded by their text, and completed purchases are counted.
            shop.AddListener(Shop.EVENT_UNAVALIABLE_FOR_BUY, e => refusals.Add((string)e.Target));
            shop.AddListener(Shop.EVENT_PURCHASE_COMPLETED, e => bought++);
            // Loads the magic merchandise list and waits for the server's answer before buying.
            shop.GetMerchendizeList("magic");
            play.Run(0.5f);

            // Freeze needs 400 coins against 200, so the refusal arrives at once, before any run.
            shop.Buy("magic_freeze");
            Assert.Equal(new[] { "You need \n400 coins\n" }, refusals);
            // Spends all 200 coins, leaving 0 on the server and locally.
            shop.Buy("magic_fireball");
            play.Run(0.5f);
            Assert.Equal(1, bought);
            Assert.Equal(new long?[] { 0, 1 }, new[] { cloud.Server.Count(id, "money"), cloud.Server.Count(id, "magic_fireball") });
            Assert.Equal(0, UserStorageComponent.GetInstance().GetMoneyCount());
            // A second fireball with no coins left is refused straight away.
            shop.Buy("magic_fireball");
            Assert.Equal(2, refusals.Count);

            List<object> answers = new List<object>();
            // Asks the server directly for products "4" and "5". Both answers must carry status
            // false.
            new Norveren.Cloud.Shop(CloudUser).Purchase("4", answers.Add);
            new Norveren.Cloud.Shop(CloudUser).Purchase("5", answers.Add);
            play.Run(0.5f);
            Assert.All(answers, answer => Assert.False((bool)((Dictionary<string, object>)answer)["status"]));
            // A product the server never stored counts as 0, so money, magic_teleport and gold
            // must read 0, 0 and 10.
            Assert.Equal(new long[] { 0, 0, 10 }, new[] { "money", "magic_teleport", "gold" }.Select(obj => cloud.Server.Count(id, obj) ?? 0));
        }

        [Fact]
        public void TheCloudTakesSignedQueriesOfEveryFormRefusesAChangedOneAndReconnectsAnExpiredSession()
        {
            using CloudRun cloud = new CloudRun();
            // The friend's code holds a space and an ampersand, so the search query must escape
            // them.
            string friend = cloud.Server.AddUser("friend code&1", "0");
            Play play = Online();
            object found = null, profile = null, added = null, products = null;
            // Searches for one existing code and one unknown code. Only the friend comes back.
            new Search().SearchUser(0, r => found = r, new List<string> { "friend code&1", "nobody" });
            // A name with brackets must come back unchanged.
            new Profile(CloudUser).Set(new Dictionary<string, object> { ["name"] = "Ann [Lee]", ["first_name"] = "Ann" }, r => profile = r);
            Friends.AddBulk(CloudUser, new List<int> { int.Parse(friend) }, r => added = r);
            play.Run(0.5f);
            Assert.Equal(friend, ((List<Dictionary<string, object>>)found).Single()["id"]);
            Assert.Equal("Ann [Lee]", ((Dictionary<string, object>)profile)["name"]);
            Assert.Equal(new List<object> { friend }, ((Dictionary<string, object>)added)["friends"]);
            // These calls pass no callback, so the run must log no NullReferenceException.
            new Profile(CloudUser).Set(new Dictionary<string, object> { ["name"] = "Ann Lee" });
            new Profile(CloudUser).Get();
            Friends.Load(CloudUser);
            new Norveren.Cloud.Dictionary("daily_tasks");
            play.Run(0.5f);
            Assert.DoesNotContain(play.Log, line => line.Contains("NullReferenceException"));

            // Takes the last logged search URL without its log prefix.
            string search = play.Log.Last(line => line.Contains("/users/search/")).Substring("Cloud API: ".Length);
            // Changes one parameter but keeps the old signature. The server must answer with "403"
            // in the body.
            WWW changed = new WWW(search.Replace("nobody", "anybody"));
            // Waits up to ten seconds for the direct request to finish.
            SpinWait.SpinUntil(() => changed.isDone, 10000);
            Assert.Contains("\"403\"", changed.text);

            // Ends all sessions on the server. The storage call must log in again and still return
            // the six stored products, which gives two auth lines in the log: the first login and
            // the reconnect.
            cloud.Server.ExpireSessions();
            new Storage(CloudUser).GetAllProducts(r => products = r);
            play.Run(0.5f);
            Assert.Equal(6, ((List<Product>)products).Count);
            Assert.Equal(2, play.Log.Count(line => line.StartsWith("Cloud API: https://api.service.example/auth/")));
        }

        /// <summary>An auth request that gets no answer sends the game offline at once, not after the time limit.</summary>
        [Fact]
        public void ALostAuthRequestGoesOfflineAtOnce()
        {
            using CloudRun cloud = new CloudRun();
            // Removes the auth host from this run's map only, so auth requests get no answer.
            Engine.HostMap.Remove("api.service.example");
            Play play = new Play("MainMobile", ("gameWasPlayed", "true"));
            // Twelve seconds leaves room for a time-limit message, and the test asserts that none
            // appears.
            play.Run(12f);
            Assert.Contains(play.Log, l => l.StartsWith("Cloud API Response [No Internet]"));
            Assert.DoesNotContain(play.Log, l => l.Contains("Cloud does not answer") || l.Contains("NullReferenceException"));
        }
    }
}
