/*
 * Plays the tutorial end to end through a Play host: each test starts a fresh game in the main
 * menu, presses the tutorial panel to load the tutorial level, and then drives it with typed press
 * commands and frame runs. Step taps buttons or cells in order, runs frames and checks that a text
 * is shown. At reads the unit in a grid cell, so moves and fights can be checked against the
 * board.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The tutorial a new player is led into by the main menu's first launch, played with typed input.</summary>
    public class TutorialTests
    {
        private static Play Tutorial()
        {
            // A new Play resets the engine and the game's static fields, so each test starts from
            // a first launch.
            Play play = new Play("MainMobile");
            play.Run(1.5f);
            play.Do("press TutorialPanel");
            play.Run(1.5f);
            // Checking the level here makes a failed panel press fail at once, not at the first
            // Step.
            Assert.Equal("TutorialSingleMobile", Application.loadedLevelName);
            return play;
        }

        private static Unit At(int column, int row)
        {
            // Coordinates are (column, row), and a cell's unit is null when it is empty, so At(4,
            // 2) == null shows a unit was removed.
            return Grid.GetInstance().GetCellByCoordinates(new Vector2(column, row)).unit;
        }

        /// <summary>Taps the cells in turn, runs SECONDS, then checks the tip (or text) shown.</summary>
        private static void Step(Play play, string taps, float seconds, string shown)
        {
            // RemoveEmptyEntries lets taps be empty or hold extra spaces, and each tap runs its
            // own press and the frames it asks for.
            foreach (string tap in taps.Split(' ', System.StringSplitOptions.RemoveEmptyEntries))
            {
                play.Do("press " + tap);
            }
            play.Run(seconds);
            // The failure message joins every shown text with " | " to show what appeared instead.
            Assert.True(play.Shows(shown), shown + " not in: " + string.Join(" | ", play.Texts));
        }

        [Fact]
        public void TheTutorialPlaysThroughPhaseByPhaseRefusingWrongTapsAndItsNextReturnsToTheMenu()
        {
            Play play = Tutorial();
            Assert.Null(play.Find<Preloader>());
            Step(play, "Ready", 0.1f, "Text: Welcome!");
            Step(play, "Proceed Proceed", 0.1f, "Press Shuffle");
            Step(play, "Shuffle", 0.5f, "Tap your king on Cell(4.5)");
            // A wrong cell leaves the same tip shown, so the tap was refused.
            Step(play, "Cell(3.5)", 0.1f, "Tap your king on Cell(4.5)");
            Step(play, "Cell(4.5) Cell(4.6)", 1f, "Press Ready");
            Assert.True(At(4, 6).IsKing());
            Step(play, "Ready", 0.1f, "Label: Fireball");
            Assert.False(play.Shows("Label: Shuffle"));
            Step(play, "Cell(3.5) Cell(3.4)", 4f, "Paper comes!");
            Assert.Equal(3, At(3, 3).unitClass);
            Step(play, "Cell(3.4) Cell(3.3)", 2f, "you won the fight");
            Assert.True(At(3, 3).IsAllied());
            Step(play, "Proceed", 1f, "Press the fireball");
            Step(play, "Fireball Cell(4.1)", 1f, "Tap the enemy on Cell(4.2)");
            Step(play, "Cell(4.2)", 3f, "Tap Cell(3.3), then Cell(3.2)");
            Assert.True(At(4, 2) == null && At(4, 1) != null);
            // A wrong target leaves the tip unchanged and the cell empty.
            Step(play, "Cell(3.3) Cell(2.3)", 2f, "Tap Cell(3.3), then Cell(3.2)");
            Assert.True(At(2, 3) == null);
            Step(play, "Cell(3.3) Cell(3.2)", 3f, "walks toward your hole");
            Step(play, "Proceed", 3f, "A hole kills every attacker");
            Assert.True(At(1, 4) == null && At(1, 5).IsHole());
            Step(play, "Proceed Cell(3.2) Cell(3.1)", 3f, "Tie! Choose your weapon");
            Step(play, "Stone", 5f, "take the enemy king");
            Assert.True(At(3, 1).IsAllied());
            Step(play, "Cell(3.1) Cell(4.1)", 6f, "Coins: [FFA500]100");
            Assert.True(play.Shows("ReplayButtonLabel: Next") && play.Shows("Earn 2x BONUS"));
            // Log gathers every engine log line, so any logged exception or error fails the test.
            Assert.DoesNotContain(play.Log, line => line.StartsWith("Exception") || line.StartsWith("Error"));

            play.Do("press ReplayButton");
            play.Run(1f);
            Assert.Equal("MainMobile", Application.loadedLevelName);
        }

        [Fact]
        public void SurrenderAsksToSkipTheTutorialAndYesReturnsToTheMenu()
        {
            Play play = Tutorial();
            play.Do("press Surrender");
            Assert.True(play.Shows("Message: Skip Tutorial?"));
            play.Do("press Yes");
            play.Run(1f);
            Assert.Equal("MainMobile", Application.loadedLevelName);
            // After skipping, the menu comes back without its TutorialPanel.
            Assert.Null(GameObject.Find("TutorialPanel"));
        }
    }
}
