/*
 * Runs the main menu scene MainMobile offline through Play and checks what a player sees and what
 * is written to PlayerPrefs. It covers the first launch and a later one, the race carousel, the
 * panels and button groups, sound options that last into the next run, Escape handling, and the
 * buttons that load other scenes. Later marks the run as a later launch and waits 1.5 seconds,
 * after which the UI camera is on and presses reach the buttons. Active relies on GameObject.Find,
 * which finds only active objects.
 */
using System.Collections.Generic;
using Game;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The main menu, MainMobile, as a player uses it: offline, as no host is reachable.</summary>
    public class MainMenuTests
    {
        /// <summary>A later launch, its UI camera on.</summary>
        private static Play Later(params (string key, string value)[] prefs)
        {
            // gameWasPlayed is added after the caller's prefs.
            List<(string, string)> all = new List<(string, string)>(prefs) { ("gameWasPlayed", "true") };
            Play play = new Play("MainMobile", all.ToArray());
            play.Run(1.5f);
            return play;
        }

        private static bool Active(string name)
        {
            return GameObject.Find(name) != null;
        }

        [Fact]
        public void AFirstLaunchShowsTheTutorialAsIronAndItsTapLoadsTheTutorial()
        {
            // A first launch starts as Iron, though playersRace is given as "1", and its money
            // indicator is off and it has no Preloader.
            Play play = new Play("MainMobile", ("playersRace", "1"));
            Assert.True(play.Shows("TapLabel: Tap to screen"));
            Assert.Equal("true", PlayerPrefs.GetString("gameWasPlayed"));
            Assert.Equal(World.Race.IRON, World.GetPlayerRace());
            Assert.Equal("Iron", PlayerPrefs.GetString("playersRaceString"));
            Assert.False(play.Find<MoneyIndicator>().enabled);
            Assert.Null(play.Find<Preloader>());

            play.Do("press TutorialPanel");
            play.Run(0.1f);
            Assert.Equal("TutorialSingleMobile", Application.loadedLevelName);
        }

        [Fact]
        public void ALaterLaunchStartsTheWorldOfflineAndOpensTheUiAfterOneAndAHalfSeconds()
        {
            Play play = new Play("MainMobile", ("gameWasPlayed", "true"));
            Assert.Contains("InternetServicesComponent [STATE]= False", play.Log);
            Assert.True(play.Shows("PreloaderText: Offline Mode"));
            Assert.True(play.Shows("Coins: Coins: [FFA500]1000"));
            Assert.False(Active("TutorialPanel"));
            // Before the UI camera comes on, a press is ignored and logged.
            play.Do("press ArrowLeft");
            Assert.Contains("press: ignored, the UI camera is off", play.Log);

            play.Run(1.5f);
            Assert.True(play.Find<UICamera>().enabled);
            Assert.False(play.Shows("Offline Mode"));
            Assert.DoesNotContain(play.Log, line => line.StartsWith("Exception") || line.StartsWith("Error"));
        }

        [Fact]
        public void TheCarouselSetsTheRaceAndThePanelsAndButtonGroupsSwitch()
        {
            Play play = Later();
            List<string> races = new List<string>();
            Norveren.SceneController.GetInstance().AddListener("on_change_race", e => races.Add((string)e.Target));
            BackgroundComponent background = play.Find<BackgroundComponent>();

            // A swipe to the left selects Papirus; after 1.2 seconds its carousel item sits at x
            // 0, Iron at -2, and only the Papirus background is visible.
            play.Do("call OnClickSwipeToLeft");
            play.Run(1.2f);
            Assert.Equal(World.Race.PAPIRUS, World.GetPlayerRace());
            Assert.Equal("Papirus", PlayerPrefs.GetString("playersRaceString"));
            Assert.Equal(0f, GameObject.Find("Papirus").transform.localPosition.x, 3);
            Assert.Equal(-2f, GameObject.Find("Iron").transform.localPosition.x, 3);
            Assert.Equal(1f, background.papirusBackgroundPanel.alpha, 3);
            Assert.Equal(0f, background.ironBackgroundPanel.alpha, 3);
            // The swipe back to Iron raises a second race event and stores playersRace "0".
            play.Do("call OnClickSwipeToRight");
            Assert.Equal(new[] { "papirus", "iron" }, races);
            Assert.Equal("0", PlayerPrefs.GetString("playersRace"));

            play.Do("call OnClickFastBattleButton");
            // 1.1 seconds covers the switch of button groups: Back takes the place of Options and
            // back again.
            play.Run(1.1f);
            Assert.True(Active("ButtonBack") && !Active("ButtonOptions"));
            play.Do("call OnClickBackButton");
            play.Run(1.1f);
            Assert.True(!Active("ButtonBack") && Active("ButtonOptions"));

            play.Do("call OnClickInventoryButton");
            Assert.True(Active("InventoryPanel") && !Active("DailyTasksPanel"));
            play.Do("call OnClickDailyTasksButton");
            Assert.True(Active("DailyTasksPanel") && !Active("InventoryPanel"));
            Assert.True(play.Shows("DayLabel: Today"));

            UISprite arrow = GameObject.Find("ArrowLeft").GetComponent<UISprite>();
            Vector3 hero = GameObject.Find("HeroWrapper").transform.position;
            // The mission panel slides up to y 0, hides the left arrow and moves the hero; closing
            // it returns the panel to y -300.
            play.Do("press MissionPanel");
            play.Run(1.2f);
            Assert.Equal(0f, GameObject.Find("MissionPanel").transform.localPosition.y, 3);
            Assert.False(arrow.enabled);
            Assert.NotEqual(hero, GameObject.Find("HeroWrapper").transform.position);
            play.Do("call OnClickCloseInventory");
            play.Run(1f);
            Assert.Equal(-300f, GameObject.Find("MissionPanel").transform.localPosition.y, 3);
            Assert.True(arrow.enabled);
        }

        [Fact]
        public void SoundAndMusicSwitchedInTheOptionsStayOffInTheNextRun()
        {
            Play play = Later();
            UISprite music = GameObject.Find("MusicButton").GetComponent<UISprite>();
            UISprite sound = GameObject.Find("SoundButton").GetComponent<UISprite>();
            Assert.Equal(("music_on", "sound_on"), (music.spriteName, sound.spriteName));
            play.Do("call OptionsPanel.OnClickOptionsButton");
            play.Do("call OptionsPanel.OnClickMusicButton");
            play.Do("call OptionsPanel.OnClickSoundButton");
            Assert.Equal(("music_off", "sound_off"), (music.spriteName, sound.spriteName));
            Assert.Equal(0f, SoundManager.GetInstanse().GetComponent<AudioSource>().volume);
            Assert.Equal(0f, play.Find<MoneyIndicator>().GetComponent<AudioSource>().volume);

            // The volumes the first run saved are copied into the new run's prefs before the scene
            // loads.
            float musicVolume = PlayerPrefs.GetFloat("musicVolume", 1f);
            float soundVolume = PlayerPrefs.GetFloat("soundVolume", 1f);
            play = new Play(null, ("gameWasPlayed", "true"));
            PlayerPrefs.SetFloat("musicVolume", musicVolume);
            PlayerPrefs.SetFloat("soundVolume", soundVolume);
            Engine.LoadScene("MainMobile");
            play.Run(0.1f);
            music = GameObject.Find("MusicButton").GetComponent<UISprite>();
            sound = GameObject.Find("SoundButton").GetComponent<UISprite>();
            Assert.Equal(("music_off", "sound_off"), (music.spriteName, sound.spriteName));
            Assert.Equal(0f, SoundManager.GetInstanse().GetComponent<AudioSource>().volume);
            Assert.Equal(0f, play.Find<MoneyIndicator>().GetComponent<AudioSource>().volume);
            play.Do("call OptionsPanel.OnClickMusicButton");
            Assert.Equal("music_on", music.spriteName);
            // Turning music back on stores 1 as its volume.
            Assert.Equal(1f, PlayerPrefs.GetFloat("musicVolume", 0f));
        }

        [Fact]
        public void EscapeAsksToExitClosesTheOpenDialogOrPanelAndYesQuits()
        {
            Play play = Later();
            // A first Escape opens the exit dialog and a second closes it.
            play.Do("key Escape");
            play.Run(0.5f);
            Assert.True(play.Shows("Message: Exit game?"));
            play.Do("key Escape");
            play.Run(0.1f);
            Assert.False(play.Shows("Exit game?"));

            play.Do("call OnClickFacebookButton");
            Assert.True(play.Shows("No internet connection."));
            // Escape also closes an open message or slides the mission panel down, without asking
            // to exit.
            play.Do("key Escape");
            play.Run(0.1f);
            Assert.False(play.Shows("No internet connection."));

            play.Do("press MissionPanel");
            play.Run(1f);
            play.Do("key Escape");
            play.Run(1f);
            Assert.Equal(-300f, GameObject.Find("MissionPanel").transform.localPosition.y, 3);
            Assert.False(play.Shows("Exit game?"));

            play.Do("key Escape");
            play.Run(0.1f);
            play.Do("press ExitDialog(Clone)/Yes");
            // Quit is requested between 0.9 and 1.1 seconds after Yes.
            play.Run(0.9f);
            Assert.False(Engine.QuitRequested);
            play.Run(0.2f);
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void TheForumSettingsAndSceneButtonsDoTheirPart()
        {
            Play play = Later();
            play.Do("call OnClickWebButton");
            Assert.Contains("OpenURL: http://forum-host.example/forums/", play.Log);
            play.Do("call OnClickFacebookButton");
            play.Do("press Settings");
            Assert.Contains("SETTINGS", play.Log);
            Assert.DoesNotContain(play.Log, line => line.StartsWith("Exception"));

            foreach ((string button, string scene) in new[] { ("OnClickPapirusRaceButton", "ChapterMobile"), ("OnClickShopButton", "ShopMobile"),
                ("OnClickArenaButton", "OnlinePlayboardMobile"), ("OnClickFriendsButton", "FriendsMobile"), ("OnClickIronRaceButton", "ChapterMobile") })
            {
                // Each button starts a new later launch with race "1" and shows the Loading text
                // before its scene loads.
                play = Later(("playersRace", "1"));
                play.Do("call " + button);
                Assert.True(play.Shows("PreloaderText: Loading"));
                play.Run(0.1f);
                Assert.Equal(scene, Application.loadedLevelName);
                // Only ChapterMobile sets chapterName, as "Chapter_" plus the race; the other
                // scenes leave it empty.
                Assert.Equal(scene == "ChapterMobile" ? "Chapter_" + PlayerPrefs.GetString("playersRace") : "", PlayerPrefs.GetString("chapterName"));
            }
            // The last button, Iron, leaves playersRace at "0".
            Assert.Equal("0", PlayerPrefs.GetString("playersRace"));
        }
    }
}
