/*
 * Checks core rules the game rests on: the player race persists through PlayerPrefs into the next
 * run, the social component is a per-platform singleton that is remade after it is destroyed, a
 * dispatch uses the listeners it began with, and timers survive a cancel from inside another
 * callback. Play(null) starts the engine without loading a scene.
 */
using System.Collections.Generic;
using Game;
using Norveren.Event;
using Norveren.Social;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The rules of the core classes that the jobs rest on.</summary>
    public class CoreTests
    {
        [Fact]
        public void TheRaceSetInOneRunIsTheOneTheNextRunAndItsMainMenuStartWith()
        {
            // A fresh run without a scene starts with IRON.
            new Play(null);
            Assert.Equal(World.Race.IRON, World.GetPlayerRace());
            // Setting KOHR_AH leaves the stored prefs at the IRON values "0" and "Iron".
            World.SetPlayerRace(World.Race.KOHR_AH);
            Assert.Equal(("0", "Iron"), (PlayerPrefs.GetString("playersRace"), PlayerPrefs.GetString("playersRaceString")));
            World.SetPlayerRace(World.Race.PAPIRUS);
            string race = PlayerPrefs.GetString("playersRace");
            string name = PlayerPrefs.GetString("playersRaceString");

            // A new run reads the race from the copied prefs. Papirus is hero 1 in the swipe
            // panel, and its panel sits at x 0 to three decimal places.
            Play play = new Play("MainMobile", ("gameWasPlayed", "true"), ("playersRace", race), ("playersRaceString", name));
            Assert.Equal(World.Race.PAPIRUS, World.GetPlayerRace());
            Assert.Equal(1, play.Find<HeroesSwipePanelComponent>().GetCurrentHeroNumber());
            Assert.Equal(0f, GameObject.Find("Papirus").transform.localPosition.x, 3);
        }

        [Fact]
        public void TheSocialComponentFollowsThePlatformAndIsRemadeOnceDestroyed()
        {
            new Play(null);
            List<object> created = new List<object>();
            // Records every creation, so the total can be checked at the end.
            World.GetInstance().AddListener(World.EVENT_ON_CREATE_SOCIAL_COMPONENT, e => created.Add(e.Target));
            SocialComponent native = World.GetSocialComponentInstance();
            // The default platform gives the native component, and a second call returns the same
            // instance.
            Assert.IsType<NativeComponent>(native);
            Assert.Same(native, World.GetSocialComponentInstance());

            Object.Destroy(native);
            // Steps the engine so the destroy takes effect before the instance is asked for again.
            Engine.Step(0.1f);
            SocialComponent again = World.GetSocialComponentInstance();
            Assert.IsType<NativeComponent>(again);
            Assert.NotSame(native, again);

            foreach ((string platform, System.Type type) in new[] { ("Facebook", typeof(FacebookComponent)),
                ("GooglePlus", typeof(GooglePlusComponent)), ("GameCenter", typeof(GameCenterComponent)) })
            {
                // Changing the platform pref makes the next call return that platform's component
                // type.
                PlayerPrefs.SetString("SocialPlatform", platform);
                Assert.IsType(type, World.GetSocialComponentInstance());
            }
            Engine.Step(0.1f);
            Assert.Single(Object.FindObjectsOfType<SocialComponent>());
            // One component is left after the step. Five were created: the native one, its remake
            // and one for each of the three platforms.
            Assert.Equal(5, created.Count);
        }

        [Fact]
        public void ADispatchReachesTheListenersItBeganWithWhateverTheyRemoveOrAdd()
        {
            EventDispatcher dispatcher = new EventDispatcher();
            List<string> calls = new List<string>();
            EventCallback second = e => calls.Add("second");
            EventCallback first = null;
            // During the first dispatch this removes itself and second and adds a new listener.
            // Second still runs, and the new listener runs only on the next dispatch.
            first = e =>
            {
                calls.Add("first");
                dispatcher.RemoveListener("x", first);
                dispatcher.RemoveListener("x", second);
                dispatcher.AddListener("x", f => calls.Add("added"));
            };
            dispatcher.AddListener("x", first);
            dispatcher.AddListener("x", second);

            dispatcher.Dispatch("x");
            Assert.Equal(new[] { "first", "second" }, calls);
            dispatcher.Dispatch("x");
            Assert.Equal(new[] { "first", "second", "added" }, calls);
        }

        [Fact]
        public void ATimerCallbackThatCancelsAnEarlierOneLeavesTheRestToRunOnce()
        {
            Play play = new Play(null);
            int repeats = 0, cancels = 0, later = 0;
            Tantrum.Timer.InvokableVoid repeat = () => repeats++;
            // Repeats every 10 seconds, so it would not fire within the 0.5-second run anyway. The
            // callback at 0.1 seconds cancels it, and the other callback due at 0.1 seconds still
            // runs once, which gives (0, 1, 1).
            Tantrum.Timer.InvokeTimeout(repeat, 10f, true);
            Tantrum.Timer.InvokeTimeout(() => { cancels++; Tantrum.Timer.CancelInvoke(repeat); }, 0.1f);
            Tantrum.Timer.InvokeTimeout(() => later++, 0.1f);
            play.Run(0.5f);
            Assert.Equal((0, 1, 1), (repeats, cancels, later));
        }
    }
}
