// Tests of the social jobs against the cloud and game server stand-ins: friends and their platform,
// a match with a friend, a challenge received, sharing, the ranking and the chapter map's friends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using CloudServer;
using Facebook.Unity;
using Norveren.Cloud.User;
using Soomla.Profile;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SocialTests : IDisposable
    {
        /// <summary>
        /// The constructor hands its Port and InvitePort to the game through environment variables,
        /// and Dispose stops it.
        /// </summary>
        private readonly GameServer.Server _server = new GameServer.Server(0, 0, 10);
        private readonly CloudTests.CloudRun _cloud = new CloudTests.CloudRun();
        /// <summary>
        /// Set only by Start. OpenFriends, Until, Logged and Profile all read it, so a test has to
        /// call Start before any of them.
        /// </summary>
        private Play _play;

        /// <summary>
        /// Wires both servers together before any game runs, and makes Bob, with friends Ann and
        /// Carl, the default account. The Facebook and Google log-outs make each test start signed
        /// out of both platforms.
        /// </summary>
        public SocialTests()
        {
            _server.FindUser = _cloud.Server.FindUser;
            Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + _server.Port);
            Environment.SetEnvironmentVariable("GAME_INVITE_SERVER", "127.0.0.1:" + _server.InvitePort);
            // The account is one "code|name|" entry; the friends are such entries joined by ';'.
            // Here that gives two friends, fb-ann and fb-carl.
            Account("fb-bob|Bob Stone|", "fb-ann|Ann Lee|;fb-carl|Carl Moe|");
            FB.LogOut();
            SoomlaProfile.Logout(Provider.GOOGLE);
        }

        /// <summary>
        /// Clearing the account here stops a failed test's settings from carrying into the next
        /// one, because the environment belongs to the process.
        /// </summary>
        public void Dispose()
        {
            Account(null, null);
            Environment.SetEnvironmentVariable("GAME_INVITE_SERVER", null);
            _server.Stop();
            _cloud.Dispose();
        }

        /// <summary>The account the sign-in stand-ins log in, and its friends.</summary>
        private static void Account(string account, string friends)
        {
            Environment.SetEnvironmentVariable("GAME_SOCIAL_ACCOUNT", account);
            Environment.SetEnvironmentVariable("GAME_SOCIAL_FRIENDS", friends);
        }

        /// <summary>A later launch of the main menu, run until the cloud account is in; with CODE, by a player who chose Facebook and logged in as CODE before.</summary>
        private Play Start(string code = null)
        {
            // The race "0" set here is the race the game sends in its fight request ("race":"0" in
            // the match test).
            List<(string, string)> prefs = new List<(string, string)> { ("gameWasPlayed", "true"), ("playersRace", "0") };
            if (code != null)
            {
                // With these prefs the friends screen goes straight to the list without asking for
                // a platform, as the match test shows: it waits for Ann without pressing Facebook.
                prefs.AddRange(new[] { ("SocialPlatform", "Facebook"), ("NOT FIRST PLATFORM CHOOSE", ""), ("USER_ID", code), ("CLOUD_NETWORK_ID", "1") });
            }
            _play = new Play("MainMobile", prefs.ToArray());
            // Until fails the test after 10 s of game time if no cloud user has loaded. The 1.5 s
            // that follow let the menu settle before the test acts.
            Until(() => UserStorageComponent.GetInstance().GetUser() != null);
            _play.Run(1.5f);
            return _play;
        }

        private void OpenFriends()
        {
            // Do runs only the frames that the command asks for; the extra second lets the friends
            // screen load.
            _play.Do("call OnClickFriendsButton");
            _play.Run(1f);
        }

        /// <summary>Frames, with the time a socket needs between them, until DONE holds.</summary>
        private void Until(Func<bool> done, float seconds = 10f)
        {
            // Run never sleeps, so the 1 ms pause gives socket threads real time between frames.
            // With the default 10 s this makes at most 300 rounds of 1/30 s each, and it stops as
            // soon as done holds.
            for (float t = 0; t < seconds && !done(); t += 1f / 30f)
            {
                Thread.Sleep(1);
                _play.Run(1f / 30f);
            }
            // done is checked once more so a timeout fails. The message shows the last 25 log
            // lines and the screen texts, taken from a copy of the log because socket threads may
            // still be adding to it.
            Assert.True(done(), string.Join("\n", _play.Log.ToArray().TakeLast(25).Concat(_play.Texts)));
        }

        /// <summary>
        /// Searches a copy of the log, for the same reason as in Until.
        /// </summary>
        private bool Logged(string text) => _play.Log.ToArray().Any(line => line.Contains(text));

        /// <summary>The profile the Facebook player CODE's game would have saved.</summary>
        private void Profile(string code, string first, string last)
        {
            // Signs in to the cloud as CODE on network "1", the network the tests pass to AddUser,
            // and saves the names. Dialogs and lists then show "Bob Stone" or "Ann Lee" instead of
            // a bare code. The half second lets the save finish.
            User.LogIn(code, code, "1", user => new Profile((User)user).Set(new Dictionary<string, object>
            {
                ["first_name"] = first, ["last_name"] = last, ["name"] = first + " " + last, ["avatar"] = "", ["avatar_hash"] = "", ["code"] = code
            }, result => { }));
            _play.Run(0.5f);
        }

        /// <summary>
        /// Picks the screen texts labelled NAME and strips the label: "X: X at 2.2" becomes "X at
        /// 2.2". Order is kept, which the ranking and friends asserts rely on.
        /// </summary>
        private static List<string> Rows(string name) => Host.Commands.Texts().Where(t => t.StartsWith(name + ": ")).Select(t => t.Substring(name.Length + 2)).ToList();

        /// <summary>
        /// Only Ann has a cloud account, so she should land in the in-game grid and Carl in the
        /// other. The second visit must skip the platform choice, and logging out must bring it
        /// back.
        /// </summary>
        [Fact]
        public void TheFirstVisitAsksForAPlatformThenListsTheFriendsInTheGameAddsThemAsCloudFriendsAndALogoutAsksAgain()
        {
            string ann = _cloud.Server.AddUser("fb-ann", "1");
            Start();
            OpenFriends();
            Assert.True(_play.Shows("Title: Choose your social network"));
            _play.Do("press Facebook");
            Until(() => _play.Shows("Name: Ann Lee"));
            FriendsSceneController friends = _play.Find<FriendsSceneController>();
            // Maps each friend's label to the name of its grid object, two parents up.
            // ToDictionary throws on a duplicate label, so a friend shown in both grids fails the
            // test.
            Dictionary<string, string> grids = friends.friendsInGameGrid.GetComponentsInChildren<FriendsListItemComponent>(true).Concat(friends.friendsNotInGameGrid.GetComponentsInChildren<FriendsListItemComponent>(true))
                .ToDictionary(f => f.label.text, f => f.transform.parent.parent.name);
            Assert.Equal(new Dictionary<string, string> { ["Ann Lee"] = "FriendsInGame", ["Carl Moe"] = "FriendsNotInGame" }, grids);
            // %5B0%5D is the URL-encoded "[0]". The trailing "&" keeps an id such as 1 from
            // matching a request for 12.
            Until(() => Logged("friends/bulk/add/?friendsIDs%5B0%5D=" + ann + "&"));

            _play.Do("call OnClickReturnButton");
            _play.Run(1f);
            _play.Do("call OnClickFriendsButton");
            Until(() => _play.Shows("Name: Ann Lee"));
            Assert.False(_play.Shows("Choose your social network"));

            _play.Do("call OnClickExitAccountButton");
            Assert.True(_play.Shows("NotifyNoAccount: Log in") && !_play.Shows("Name: Ann Lee"));
            Assert.Equal("Native", PlayerPrefs.GetString("SocialPlatform"));
            _play.Do("call OnClickReturnButton");
            _play.Run(1f);
            _play.Do("call OnClickFriendsButton");
            _play.Run(1f);
            Assert.True(_play.Shows("Title: Choose your social network"));
        }

        /// <summary>
        /// Bob asks Ann, who never answers. The test checks the fight and invite requests, play on
        /// the board while waiting, and the give-up after a minute.
        /// </summary>
        [Fact]
        public void AFriendInTheGameIsAskedToPlayTheBoardIsPlayedWhileWaitingAndAloneAMinuteTheMatchIsGivenUp()
        {
            _cloud.Server.AddUser("fb-ann", "1");
            _cloud.Server.AddUser("fb-bob", "1");
            Start("fb-bob");
            OpenFriends();
            Until(() => _play.Shows("Name: Ann Lee"));
            _play.Do("press Friend(Clone)");
            Assert.True(_play.Shows("Message: Would you like to play with Ann Lee?"));
            _play.Do("press Yes");
            Until(() => Logged("\"plugin\":\"SocialGame\",\"method\":\"fight\",\"params\":{\"race\":\"0\",\"id_social_friend\":\"fb-ann\"}") && Logged("\"method\":\"invite\""));
            Assert.True(World.IsSocialMode());
            Assert.True(_play.Shows("Waiting for  Ann Lee..."));

            // One O before the move and two a second after it show that the opponent answered the
            // X at 2.2.
            Assert.Single(Rows("O"));
            _play.Do("press Gomoku(2.2)");
            Assert.Equal(new[] { "X at 2.2" }, Rows("X"));
            _play.Run(1f);
            Assert.Equal(2, Rows("O").Count);

            // Sixty seconds of game time with no join from Ann; the game must leave social mode
            // and, on Close, go back to the friends scene.
            _play.Run(60f);
            Assert.True(_play.Shows("Sorry, your friend is probably asleep"));
            Assert.False(World.IsSocialMode());
            _play.Do("press Close");
            _play.Run(2f);
            Assert.Equal("FriendsMobile", Application.loadedLevelName);
        }

        /// <summary>
        /// Bob's profile is saved first so the dialog can name him. The invite service must
        /// register Ann before the raw client challenges her.
        /// </summary>
        [Fact]
        public void AChallengeFromTheInviteServiceOrAPushShowsItsDialogInAnySceneYesJoinsTheFriendsMatchAndNoCancels()
        {
            string ann = _cloud.Server.AddUser("fb-ann", "1");
            string bob = _cloud.Server.AddUser("fb-bob", "1");
            Start("fb-ann");
            Profile("fb-bob", "Bob", "Stone");
            Until(() => Logged("\"id_user\":\"" + ann + "\",\"type\":\"register\""));
            _play.Run(0.5f);

            using TcpClient friend = new TcpClient("127.0.0.1", _server.Port);
            // Each request is a JSON object ended by '^', with an empty sid. Bob signs in, then
            // sends the fight against fb-ann.
            void Send(string plugin, string method, string parameters) =>
                friend.GetStream().Write(Encoding.UTF8.GetBytes("{\"plugin\":\"" + plugin + "\",\"method\":\"" + method + "\",\"params\":" + parameters + ",\"sid\":\"\"}^"));
            Send("User", "signin", "{\"code\":\"fb-bob\",\"id_network\":\"1\"}");
            Send("SocialGame", "fight", "{\"race\":\"1\",\"id_social_friend\":\"fb-ann\"}");
            Until(() => _play.Shows("Message: Would you like to accept challenge from Bob Stone?"));
            // Single throws unless exactly one invite was logged, and that invite must carry Bob's
            // cloud id.
            Assert.Contains("\"from\":\"" + bob + "\"", _play.Log.Single(line => line.Contains("\"type\":\"invite\"")));
            _play.Do("press Yes");
            Until(() => Logged("\"method\":\"join\""));
            Assert.Equal("OnlinePlayboardMobile", Application.loadedLevelName);
            Assert.Equal("fb-bob", World.SocialFriendId);

            List<string> events = new List<string>();
            World.GetInstance().AddListener("on_invite_canceled", e => events.Add("canceled"));
            // A push arrives during the match. Answering No must fire on_invite_canceled once and
            // leave the running match's friend, fb-bob, in place.
            AndroidPushMessagesImplementor.DeliverMessage("{\"type\":\"invite\",\"code\":\"fb-carl\",\"name\":\"Carl Moe\",\"id_user\":\"7\"}");
            _play.Run(0.1f);
            Assert.True(_play.Shows("Message: Would you like to accept challenge from Carl Moe?"));
            Assert.Equal("7", World.FriendCloudId);
            _play.Do("press No");
            _play.Run(0.1f);
            Assert.False(_play.Shows("Carl Moe"));
            Assert.Equal(new[] { "canceled" }, events);
            Assert.Equal("fb-bob", World.SocialFriendId);
        }

        /// <summary>
        /// earnedMoney is private, so reflection sets it to 300 before the win panel opens. The
        /// first bonus try must fail and keep the button, and the second must post and double the
        /// coins.
        /// </summary>
        [Fact]
        public void EarningTwiceTheCoinsLogsInPostsAndDoublesThemAndAFailedPostAsksToTryAgain()
        {
            Start();
            PlayerPrefs.SetString("chapterName", "Chapter_0");
            PlayerPrefs.SetString("opponentsRace", "1");
            PlayerPrefs.SetInt("levelNumber", 1);
            Engine.LoadScene("SinglePlayboardMobile");
            _play.Run(2f);
            SinglePlayerController match = _play.Find<SinglePlayerController>();
            typeof(SinglePlayerController).GetField("earnedMoney", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(match, 300);
            _play.Do("call ShowWinPanel");
            Assert.True(_play.Shows("BonusButtonLabel: Earn 2x BONUS"));

            // The account is signed out on the network between the login and the post.
            _play.Do("press BonusButton");
            // The account is cleared only after the Facebook log-in succeeds, so only the post
            // fails.
            Until(() => FB.IsLoggedIn);
            Account(null, null);
            Until(() => _play.Shows("Thanks: Please try again"));
            Assert.True(_play.Shows("BonusButtonLabel: Earn 2x BONUS"));

            Account("fb-bob|Bob Stone|", "");
            _play.Do("press BonusButton");
            Until(() => _play.Shows("Thanks: Thank You for Sharing!"));
            Assert.False(_play.Shows("Earn 2x BONUS"));
            // After the second try the score label reaches 600, twice the 300 earned, and Facebook
            // stays saved as the platform.
            Assert.Equal(1300, UserStorageComponent.GetInstance().GetMoneyCount());
            _play.Run(4.5f);
            Assert.True(_play.Shows("ScoresLabel: Coins: [FFA500]600"));
            Assert.Equal("Facebook", PlayerPrefs.GetString("SocialPlatform"));
        }

        /// <summary>
        /// Bob's own row must sit between Ann's and Carl's when sorted by coins. When sorted by
        /// win/lose, Carl, who has wins but no lose_cnt, does not appear in the two rows.
        /// </summary>
        [Fact]
        public void TheRankingPutsThePlayerAmongTheFriendsByCoinsAndByWinsWithTheirMedals()
        {
            _cloud.Server.AddUser("fb-bob", "1", ("money", 1200), ("win_cnt", 2), ("lose_cnt", 1));
            string ann = _cloud.Server.AddUser("fb-ann", "1", ("money", 1500), ("win_cnt", 1), ("lose_cnt", 3));
            string carl = _cloud.Server.AddUser("fb-carl", "1", ("money", 900), ("win_cnt", 4));
            Start("fb-bob");
            // Makes Ann and Carl Bob's cloud friends directly, without going through a platform's
            // friend list.
            Friends.AddBulk(UserStorageComponent.GetInstance().GetUser(), new List<int> { int.Parse(ann), int.Parse(carl) });
            _play.Run(0.5f);

            _play.Do("press StatisticsPanel");
            // The medal "3" appears only once all three rows are built.
            Until(() => _play.Shows("MedalLbel: 3"));
            _play.Run(1.5f);
            Assert.Equal(new[] { "Coins", "Win/Lose" }, Rows("Label"));
            Assert.Equal(new[] { "1500", "1200", "900" }, Rows("Value"));
            Assert.Equal(new[] { "1", "2", "3" }, Rows("MedalLbel"));
            Assert.Equal(new[] { "golden", "silver", "bronze" }, GameObject.Find("StatisticmoneyPanel").GetComponentsInChildren<StatisticItemComponent>()
                .Select(item => item.transform.Find("MedalSprite").GetComponent<UISprite>().spriteName));
            // Row 1 is Bob (1200 coins), the player, and only his row is checked for the yellow
            // background.
            Assert.Equal("yellow", GameObject.Find("StatisticmoneyPanel").GetComponentsInChildren<StatisticItemComponent>()[1].background.spriteName);

            _play.Do("call Statistic.OnClickHeaderButton win_cnt/lose_cnt");
            _play.Run(0.1f);
            Assert.Equal(new[] { "2/1", "1/3" }, Rows("Value"));
            Assert.Equal(new[] { "1", "2" }, Rows("MedalLbel"));
        }

        /// <summary>
        /// Ann and Dee reached iron level 3, Carl reached papirus level 3, Eve iron level 1 and Dan
        /// iron level 999. Only Ann, Dee and Eve get saved profiles.
        /// </summary>
        [Fact]
        public void TheChapterMapShowsTheFriendsOnTheLevelTheyReachedInTheRaceAndListsThem()
        {
            _cloud.Server.AddUser("fb-bob", "1");
            string dan = _cloud.Server.AddUser("fb-dan", "1", ("iron_max_level", 999));
            string ann = _cloud.Server.AddUser("fb-ann", "1", ("iron_max_level", 3));
            string carl = _cloud.Server.AddUser("fb-carl", "1", ("papirus_max_level", 3));
            string dee = _cloud.Server.AddUser("fb-dee", "1", ("iron_max_level", 3));
            string eve = _cloud.Server.AddUser("fb-eve", "1", ("iron_max_level", 1));
            Start("fb-bob");
            Profile("fb-ann", "Ann", "Lee");
            Profile("fb-dee", "Dee", "Moe");
            Profile("fb-eve", "Eve", "Fox");
            Friends.AddBulk(UserStorageComponent.GetInstance().GetUser(), new List<int> { int.Parse(dan), int.Parse(ann), int.Parse(carl), int.Parse(dee), int.Parse(eve) });
            _play.Run(0.5f);
            _play.Do("call OnClickSingleButton");
            // The ?. keeps the wait false until LevelPoint3 exists, and it waits there for exactly
            // two textures.
            Until(() => Application.loadedLevelName == "ChapterMobile" && GameObject.Find("LevelPoint3")?.GetComponentsInChildren<UITexture>().Length == 2);

            // Single fails unless the level point has exactly one button message: the friends
            // button.
            UIButtonMessage friends = GameObject.Find("LevelPoint3").GetComponentsInChildren<UIButtonMessage>().Single();
            Assert.Equal("OnClickFriendsButton", friends.functionName);
            friends.SendMessage("OnClick");
            Assert.True(_play.Shows("FriendsPanelLabel: Your friends on  the level 3"));
            // Sorted because the test fixes which friends are listed, not their order.
            Assert.Equal(new[] { "Ann Lee", "Dee Moe" }, Rows("Name").OrderBy(n => n));
            _play.Run(2f);
            Assert.Equal(2, GameObject.Find("LevelPoint1").GetComponentsInChildren<UITexture>().Length);
            Assert.Empty(GameObject.Find("LevelPoint4").GetComponentsInChildren<UITexture>());
        }

        /// <summary>The saved platform's log-in from the ranking fails: closing the message offers the platforms.</summary>
        [Fact]
        public void ASavedPlatformThatFailsFromTheRankingOffersThePlatformsOnClose()
        {
            Account(null, null);
            _cloud.Server.AddUser("fb-bob", "1");
            Start("fb-bob");
            _play.Do("press StatisticsPanel");
            _play.Run(1f);
            _play.Do("press InviteButton");
            Until(() => _play.Shows("Message: Couldn't connect to social network, please try again"));
            _play.Do("press Close");
            _play.Run(0.5f);
            Assert.True(_play.Shows("Title: Choose your social network"));
        }

        /// <summary>
        /// Every platform fails differently with no account. The ranking, the share and an accepted
        /// challenge must then ask for a log-in and leave the saved platform at Native.
        /// </summary>
        [Fact]
        public void WithoutAnAccountTheLoginsFailAsEachPlatformSaysAndTheRankingShareAndChallengeAskForOne()
        {
            Account(null, null);
            Start();
            OpenFriends();
            _play.Do("press Facebook");
            Until(() => _play.Shows("NotifyNoAccount: Log in"));
            Assert.True(_play.Shows("Title: Choose your social network"));
            _play.Do("press GameCenter");
            Until(() => _play.Shows("Message: Fail to authorize GameCenter"));
            // Checks that the GameCenter failure opens only one message.
            Assert.Single(Rows("Message"));
            _play.Do("press Close");
            _play.Do("call OnClickSwitchPlatworm");
            _play.Do("press GooglePlus");
            // Nineteen seconds without the notice and the notice after 1.5 s more place the Google
            // failure between 19 and 20.5 s of game time.
            _play.Run(19f);
            Assert.False(_play.Shows("NotifyNoAccount"));
            _play.Run(1.5f);
            Assert.True(_play.Shows("NotifyNoAccount: Log in"));
            Assert.Equal("Native", PlayerPrefs.GetString("SocialPlatform"));

            _play.Do("call OnClickReturnButton");
            _play.Run(2.5f);
            _play.Do("press StatisticsPanel");
            _play.Run(1f);
            Assert.True(_play.Shows("Info: You need to login to social platform"));
            _play.Do("press LoginButton");
            _play.Do("press Facebook");
            Until(() => _play.Shows("Message: Couldn't connect to social network, please try again"));
            Assert.Equal("Native", PlayerPrefs.GetString("SocialPlatform"));

            AndroidPushMessagesImplementor.DeliverMessage("{\"type\":\"invite\",\"code\":\"fb-carl\",\"name\":\"Carl Moe\",\"id_user\":\"7\"}");
            _play.Run(0.1f);
            // With no account, accepting the pushed challenge must show the log-in request instead
            // of starting social mode.
            _play.Do("press Yes");
            Assert.True(_play.Shows("Please, log in the Social Account with Battle Board to play with your friends"));
            Assert.False(World.IsSocialMode());

            _play.Do("call OnClickFacebookButton");
            _play.Run(3f);
            // The cancelled Facebook log-in for the share must not thank the player.
            Assert.True(Logged("FacebookComponent::_OnLogIn [Cancelled]"));
            Assert.False(Logged("Thank you"));

            // A later log-in from the friends posts nothing for the cancelled share.
            int posts = 0;
            // Counts posts made after the later log-in; the share cancelled earlier must stay
            // unposted.
            World.GetSocialComponentInstance().AddListener("api_post_to_wall_success", e => posts++);
            Account("fb-bob|Bob Stone|", "");
            OpenFriends();
            _play.Do("press Facebook");
            Until(() => Logged("GameUser::_OnSocialLoginSuccess"));
            _play.Run(3f);
            Assert.Equal(0, posts);
        }

        /// <summary>
        /// Gus is added on network "2" and Ann on "1". On Google Plus only Gus appears, and the
        /// invite list holds Ann.
        /// </summary>
        [Fact]
        public void OnGooglePlusTheInviteButtonTurnsToTheOthersToMailThemAndOnGameCenterEveryFriendPlays()
        {
            Account("g-bob|Bob Stone|", "g-ann|Ann Lee|;g-gus|Gus Hill|");
            _cloud.Server.AddUser("g-gus", "2");
            _cloud.Server.AddUser("g-ann", "1");
            Start();
            OpenFriends();
            _play.Do("press GooglePlus");
            Until(() => _play.Shows("Name: Gus Hill"));
            Assert.False(_play.Shows("Name: Ann Lee"));
            _play.Do("press InviteButton");
            Assert.Equal(new[] { "Ann Lee" }, Rows("Name"));
            Assert.True(_play.Shows("Invite your friends to the game"));
            _play.Do("press Friend(Clone)");
            // Pressing Ann in the invite list opens a mail link with an empty recipient and body.
            Assert.Equal("mailto:?subject=BattleBoard&body=", Engine.LastOpenedUrl);

            _play.Do("call OnClickSwitchPlatworm");
            _play.Do("press GameCenter");
            // Under GameCenter both friends are listed and the platform user id stays g-bob.
            Until(() => Rows("Name").Count == 2);
            Assert.Equal(new[] { "Ann Lee", "Gus Hill" }, Rows("Name"));
            Assert.Equal("g-bob", World.GetSocialComponentInstance().UserId);
            // Assert.Single with a predicate makes sure the whole test issued exactly one user
            // search to the cloud, across both platform switches.
            Assert.Single(_play.Log.ToArray(), line => line.StartsWith("Cloud API: ") && line.Contains("/users/search/"));
        }
    }
}
