/*
 * Plays the offline campaign through the scripted Play harness: each test builds a Play with given
 * player prefs, loads a scene, taps objects by name, advances simulated time, then checks the
 * board, PlayerPrefs, the UserStorageComponent singleton and the log. Match opens a Chapter_0
 * level straight at its playboard, and Board, At and Units read that level's grid. Put fixes unit
 * classes so that a fight's outcome is known in advance, and Move makes a move as two taps.
 * PlayToTheEnd plays the player's side by a greedy rule until a result dialog appears. Prefs that
 * a scene reads must be set before that scene loads, so the setup order matters.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The campaign as a player plays it offline: the chapter map and matches against the AI.</summary>
    public class CampaignTests
    {
        /// <summary>A match of LEVEL of the iron chapter, started at its scene as the map leaves the settings; the round begun.</summary>
        private static Play Match(int level, bool ready = true, params (string key, string value)[] prefs)
        {
            // The caller's prefs come first and the fixed race and chapter entries are appended
            // after them. The scene argument is null because the playboard is loaded explicitly
            // below, once levelNumber is stored.
            Play play = new Play(null, prefs.Concat(new[] { ("playersRace", "0"), ("opponentsRace", "1"), ("chapterName", "Chapter_0") }).ToArray());
            // This is stored before LoadScene so that the board that loads is the requested level,
            // as the chapter map would leave it.
            PlayerPrefs.SetInt("levelNumber", level);
            Engine.LoadScene("SinglePlayboardMobile");
            // Two seconds of simulated time let the board be laid out before Ready can be pressed.
            play.Run(2f);
            // With ready false the round is not started, so tests can look at the board before the
            // round, the tutorial popups that stop time, or the AI scoring reached by reflection.
            if (ready)
            {
                play.Do("press Ready");
            }
            return play;
        }

        private static Grid Board(Play play)
        {
            // The grid is fetched from the controller on every call rather than cached, so it
            // follows whichever level is currently loaded, for example after NextButton moves on
            // to level 2.
            return play.Find<SinglePlayerController>().GetGrid();
        }

        private static Cell At(Play play, int column, int row)
        {
            // The Vector2 is (column, row), so At(play, 1, 3) is column 1, row 3.
            return Board(play).GetCellByCoordinates(new Vector2(column, row));
        }

        private static List<Cell> Units(Play play, bool allied)
        {
            // Only the side is filtered. Every cell holding a unit of that side counts, kings
            // included, which is why callers add IsWarrior where they mean warriors only.
            return Board(play).GetCells().Values.Where(c => c.HasUnit() && c.unit.IsAllied() == allied).ToList();
        }

        /// <summary>Gives CELL's unit the class CLASS by swapping classes with a unit of its side that has it.</summary>
        private static void Put(Play play, Cell cell, int unitClass)
        {
            // First throws when no unit of that side has the class. If CELL already has it, other
            // can be CELL itself and the swap changes nothing.
            Cell other = Units(play, cell.unit.IsAllied()).First(c => c.unit.unitClass == unitClass);
            // This must run before the next line, or CELL's old class is lost. Example: CELL is
            // stone and scissors is wanted, so the scissors unit becomes stone and CELL becomes
            // scissors; the side keeps the same set of classes.
            other.unit.unitClass = cell.unit.unitClass;
            cell.unit.unitClass = unitClass;
        }

        private static void Move(Play play, Cell from, Cell to)
        {
            // The first tap selects the unit and the second names the target cell; cells are
            // pressed by their GameObject name.
            play.Do("press " + from.name);
            play.Do("press " + to.name);
        }

        private static bool NoErrors(Play play)
        {
            // Any log line starting with Exception or Error fails the check; every other line is
            // ignored.
            return !play.Log.Any(line => line.StartsWith("Exception") || line.StartsWith("Error"));
        }

        /// <summary>
        /// Plays the player's side until a result window shows: next to the AI's king a warrior takes
        /// it; otherwise the move nearest to it that does not lose a known fight; a tie takes stone.
        /// </summary>
        private static void PlayToTheEnd(Play play)
        {
            SinglePlayerController controller = play.Find<SinglePlayerController>();
            // The loop is bounded at 400 rounds of one simulated second, so a match that never
            // ends still returns; it stops as soon as a DialogResultMatch exists.
            for (int second = 0; second < 400 && play.Find<DialogResultMatch>() == null; second++)
            {
                // A tie is always answered with Stone.
                if (play.Shows("Tie! Choose your weapon"))
                {
                    play.Do("press Stone");
                    play.Run(2f);
                }
                else if (controller.IsPlayerTurn() && play.Shows("PassLabel: Pass"))
                {
                    Cell king = Board(play).GetOpponentsKingCell();
                    // Frozen warriors, blocked cells and cells held by allies are left out. The
                    // ranking is: an empty cell 0, the king 1000, a defender the attacker beats
                    // and that is not a hole 10, anything else -1000. Equal scores go to the
                    // target nearest the king by grid distance. Example: a scissors beside an
                    // empty cell and a paper attacks the paper (10 > 0). A move onto a stronger
                    // unit or a hole (-1000) is made only when nothing else is possible.
                    var moves = Units(play, true).Where(c => c.unit.IsWarrior() && !c.unit.IsFrozen())
                        .SelectMany(c => Board(play).FindCloseCells(c).Select(t => (from: c, to: t)))
                        .Where(m => !m.to.IsBlocked() && !(m.to.HasUnit() && m.to.unit.IsAllied()))
                        .OrderByDescending(m => !m.to.HasUnit() ? 0 : m.to.unit.IsKing() ? 1000 : m.from.unit.IsMighterThan(m.to.unit) && !m.to.unit.IsHole() ? 10 : -1000)
                        .ThenBy(m => Mathf.Abs(m.to.coordinates.x - king.coordinates.x) + Mathf.Abs(m.to.coordinates.y - king.coordinates.y));
                    // OrderBy is stable and the board does not change between the two First calls,
                    // so both return the same pair.
                    Move(play, moves.First().from, moves.First().to);
                }
                // A second passes whether or not a move was made, so the AI's turn and animations
                // can go on.
                play.Run(1f);
            }
            // Five more seconds after the dialog appears let the result window finish before the
            // caller reads its texts and stored results.
            play.Run(5f);
        }

        [Fact]
        public void FromTheMenuALevelIsWonItsProgressAndStarsAreKeptNextPlaysOnAndALossIsCounted()
        {
            Play play = new Play("MainMobile");
            play.Do("call OnClickSingleButton");
            play.Run(2f);
            Assert.Equal("ChapterMobile", Application.loadedLevelName);
            // The first-play log line and the comics wrapper appear only on this first visit; the
            // wrapper is checked again later to be gone.
            Assert.Contains("Is played for first time", play.Log);
            Assert.NotNull(GameObject.Find("ComicsWrapperChapter_0"));
            // The map lists the numbers 1 to 35 in order.
            Assert.Equal(Enumerable.Range(1, 35).Select(n => "Number: " + n), play.Texts.Where(t => t.StartsWith("Number")));
            // With no progress yet, level 2 is locked, so pressing it leaves the map open.
            play.Do("press LevelPoint2");
            play.Run(1f);
            Assert.Equal("ChapterMobile", Application.loadedLevelName);

            // The seed is set before the level is pressed, so the board dealt when it loads comes
            // from this value.
            Engine.Seed = 1;
            play.Do("press LevelPoint1");
            play.Run(2f);
            Assert.Equal("SinglePlayboardMobile", Application.loadedLevelName);
            Assert.Equal(16, Board(play).GetCells().Count);
            Assert.Equal(8, Units(play, true).Count);
            Assert.Equal(8, Units(play, false).Count);
            Assert.True(play.Shows("ReadyLabel: Ready"));
            // Before the round the player's units swap places by two taps: the king goes to the back row.
            Cell king = Board(play).GetPlayersKingCell();
            // The target is row 4 in the king's own column. Moving onto an allied unit before the
            // round swaps the two, and the assertion checks that the same king object now stands
            // there.
            Cell back = At(play, (int)king.coordinates.x, 4);
            Unit kingUnit = king.unit;
            Move(play, king, back);
            Assert.Same(kingUnit, back.unit);
            play.Do("press Ready");
            // Pressing Ready hides the Ready label, which is how the other tests tell that the
            // round has begun.
            Assert.False(play.Shows("ReadyLabel: Ready"));
            PlayToTheEnd(play);

            Assert.True(play.Shows("Title: Level 1"));
            Assert.False(play.Shows(" Failed"));
            int stars = play.Find<StarGrid>().GetStarsCount();
            // A win of level 1 sets progress to 1 and stores the star count shown in the window
            // under that level's key. It also counts a win and raises the money above 1000.
            Assert.Equal(1, PlayerPrefs.GetInt("currentProgressInChapter_0"));
            Assert.Equal(stars, PlayerPrefs.GetInt("starsOfChapter_0level_1"));
            Assert.Equal(1, UserStorageComponent.GetInstance().GetProductCount("win_cnt"));
            Assert.True(UserStorageComponent.GetInstance().GetMoneyCount() > 1000);
            Assert.True(NoErrors(play));

            play.Do("press NextButton");
            play.Run(3f);
            Assert.Equal(2, PlayerPrefs.GetInt("levelNumber"));
            // NextButton stores levelNumber 2 and loads that board, which has two blocked cells.
            Assert.Equal(2, Board(play).GetCells().Values.Count(c => c.IsBlocked()));
            // Surrender followed by Yes ends the match as Failed and adds one loss, while win_cnt
            // keeps the earlier win.
            play.Do("press Surrender");
            play.Do("press Yes");
            play.Run(2f);
            Assert.True(play.Shows("SubTitle:  Failed"));
            Assert.Equal(1, UserStorageComponent.GetInstance().GetProductCount("lose_cnt"));

            play.Do("press MenuButton");
            play.Run(2f);
            Assert.Equal("ChapterMobile", Application.loadedLevelName);
            Assert.Null(GameObject.Find("ComicsWrapperChapter_0"));
            // The points are sorted by buttonValue so that index 0 is level 1. After one win only
            // levels 1 and 2 are unlocked and the other 33 stay locked.
            List<LevelPointButton> points = Object.FindObjectsOfType<LevelPointButton>().OrderBy(p => p.buttonValue).ToList();
            Assert.Equal(new[] { true, true }.Concat(Enumerable.Repeat(false, 33)), points.Select(p => p.transform.Find("Unlocked").gameObject.activeSelf));
            // The active star sprites on level 1's point must match the stars it earned.
            Assert.Equal(stars, points[0].GetComponentsInChildren<UISprite>().Count(s => s.spriteName == "star_active"));
            play.Do("press ReturnButton");
            play.Run(1f);
            Assert.Equal("MainMobile", Application.loadedLevelName);

            // After the chapter's last win the map still shows its 35 points, all open.
            PlayerPrefs.SetInt("currentProgressInChapter_0", 35);
            // The map opens again from the main menu with progress at 35, so every point must be
            // unlocked.
            play.Do("call OnClickSingleButton");
            play.Run(2f);
            Assert.Equal(35, Object.FindObjectsOfType<LevelPointButton>().Count(p => p.transform.Find("Unlocked").gameObject.activeSelf));
            Assert.Contains("Player finished chapter just now", play.Log);
            Assert.True(NoErrors(play));
        }

        [Theory]
        [InlineData(Unit.UNIT_CLASS_SCISSORS, Unit.UNIT_CLASS_PAPER, "win")]
        [InlineData(Unit.UNIT_CLASS_STONE, Unit.UNIT_CLASS_SCISSORS, "win")]
        [InlineData(Unit.UNIT_CLASS_PAPER, Unit.UNIT_CLASS_STONE, "win")]
        [InlineData(Unit.UNIT_CLASS_SCISSORS, Unit.UNIT_CLASS_STONE, "lose")]
        [InlineData(Unit.UNIT_CLASS_STONE, Unit.UNIT_CLASS_STONE, "tie")]
        [InlineData(Unit.UNIT_CLASS_PAPER, Unit.UNIT_CLASS_HOLE, "hole")]
        [InlineData(Unit.UNIT_CLASS_SCISSORS, Unit.UNIT_CLASS_KING, "king")]
        public void AnAttackIsDecidedByTheClassesAndTheHoleAndTheKingHaveTheirOwnRules(int attacker, int defender, string outcome)
        {
            // Match(1) starts the round. The attacker stands at column 1, row 3 and the defender
            // at column 1, row 2, and Put fixes their classes for this case.
            Play play = Match(1);
            Cell from = At(play, 1, 3);
            Cell to = At(play, 1, 2);
            Put(play, from, attacker);
            Put(play, to, defender);
            Move(play, from, to);
            // Half a second is enough for the fight to be decided but not for its follow-up; the
            // kill payment and unit counts are checked after one more second.
            play.Run(0.5f);
            switch (outcome)
            {
                case "win":
                    // A win moves the attacker into the target cell and empties its old cell. The
                    // AI side drops from 8 to 7 units and 100 coins are paid, giving 1100.
                    Assert.True(to.unit.IsAllied() && to.unit.unitClass == attacker && !from.HasUnit());
                    play.Run(1f);
                    Assert.Equal(7, Units(play, false).Count);
                    Assert.Equal(1100, UserStorageComponent.GetInstance().GetMoneyCount());
                    break;
                case "lose":
                case "hole":
                    // A lost attack and the hole both remove the attacker. The defender stays, now
                    // revealed, and the AI side keeps all 8 units.
                    Assert.True(!from.HasUnit() && !to.unit.IsAllied() && to.unit.unitClass == defender && to.unit.isVisible);
                    play.Run(1f);
                    Assert.Equal(7, Units(play, true).Count);
                    Assert.Equal(8, Units(play, false).Count);
                    break;
                case "tie":
                    Assert.True(play.Shows("Tie! Choose your weapon"));
                    Assert.True(from.unit.IsAllied() && !to.unit.IsAllied());
                    // At this level's rate the player loses every tie: the defender gets the weapon that beats the choice.
                    play.Do("press Paper");
                    play.Run(3f);
                    Assert.False(play.Shows("Tie! Choose your weapon"));
                    // The shrunk dialog takes no second tap.
                    play.Do("press Stone");
                    Assert.Contains("press: not delivered, Stone has its collider off or is not shown", play.Log);
                    Assert.Equal(7, Units(play, true).Count);
                    Assert.Equal(8, Units(play, false).Count);
                    break;
                case "king":
                    // Taking the king wins the level; five seconds let the result window show, and
                    // progress goes to 1.
                    play.Run(5f);
                    Assert.True(play.Shows("Title: Level 1") && !play.Shows("Failed"));
                    Assert.Equal(1, PlayerPrefs.GetInt("currentProgressInChapter_0"));
                    break;
            }
            Assert.True(NoErrors(play));
        }

        /// <summary>
        /// The AI's aggressive scoring: a sure win over a visible weaker unit is worth most, a mightier
        /// unit on a frozen cell stays below the floor, and a stored rate below 100 makes the AI aggressive only so often.
        /// </summary>
        [Fact]
        public void TheAggressiveAiPrizesASureWinKeepsTheBlockOfAFrozenUnitAndTheRateWeighsItsChoice()
        {
            Play play = Match(1, false);
            // The AI object and its scoring methods are private, so they are reached by
            // reflection. The field and method names must match exactly, or GetField and GetMethod
            // return null.
            AiMove ai = (AiMove)typeof(SinglePlayerController).GetField("_aiMove", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(play.Find<SinglePlayerController>());
            object Call(string method, params object[] arguments) => typeof(AiMove).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ai, arguments);
            Cell from = At(play, 1, 2);
            Cell to = At(play, 1, 3);
            Put(play, from, Unit.UNIT_CLASS_STONE);
            Put(play, to, Unit.UNIT_CLASS_SCISSORS);
            // Both units are made visible so that the visible-win cost applies: stone beats
            // scissors.
            from.unit.isVisible = to.unit.isVisible = true;
            Assert.Equal(AiMove.MOVE_COAST_WIN_VISIBLE_PLAYER, Call("GetAgressiveMoveCost", from, to));

            // Paper beats stone, so the target is now the mightier unit, and freezing it for one
            // turn must push the cost below -100.
            Put(play, to, Unit.UNIT_CLASS_PAPER);
            to.unit.SetUnitFrozen(1);
            Assert.True((float)Call("GetAgressiveMoveCost", from, to) < -100f);

            PlayerPrefs.SetInt("AIdifficulty", 50);
            // A rate of 50 over 400 calls should give about 200 aggressive choices; the 100 to 300
            // range is wide enough that chance alone should not fail the test.
            Assert.InRange(Enumerable.Range(0, 400).Count(i => (bool)Call("HasPlayerFailedThrow")), 100, 300);
        }

        [Theory]
        [InlineData(1, "player warriors", "SubTitle:  Failed")]
        [InlineData(1, "player king", "SubTitle:  Failed")]
        [InlineData(1, "opponent warriors", null)]
        [InlineData(5, "opponent warriors", "Title: Level 5")]
        [InlineData(5, "boss", "Title: Level 5")]
        public void TheMatchEndsWithAKingTheLastWarriorsOfASideOrTheBoss(int level, string dead, string result)
        {
            Play play = Match(level, true, ("archieve_boss_levels", "1"));
            switch (dead)
            {
                case "player warriors":
                case "opponent warriors":
                    // Only the warriors of the chosen side are destroyed, so its king stays;
                    // "player warriors" selects the allied units.
                    foreach (Cell cell in Units(play, dead == "player warriors").Where(c => c.unit.IsWarrior()))
                    {
                        cell.unit.DestroyYourself(0.5f);
                    }
                    break;
                case "player king":
                    Board(play).GetPlayersKingCell().unit.DestroyYourself(0.5f);
                    break;
                case "boss":
                    BossComponent boss = play.Find<BossComponent>();
                    // The boss is hit three times with DAMAGE_TO_BOSS.
                    for (int hit = 0; hit < 3; hit++)
                    {
                        boss.SetDamage(true, BossComponent.DAMAGE_TO_BOSS);
                    }
                    break;
            }
            play.Run(6f);
            // A dialog must appear exactly when a result text is expected. At level 1, losing the
            // opponent's warriors shows none, while at level 5 it does.
            Assert.Equal(result != null, play.Find<DialogResultMatch>() != null);
            if (result != null)
            {
                Assert.True(play.Shows(result));
                // lose_cnt is 1 only for the Failed outcomes and 0 for wins.
                Assert.Equal(result.Contains("Failed") ? 1 : 0, UserStorageComponent.GetInstance().GetProductCount("lose_cnt"));
            }
            Assert.True(NoErrors(play));
        }

        [Fact]
        public void TheFreezeTowerExplainsItselfOnlyTheFirstTimeAndFreezesAUnitThatStopsBesideIt()
        {
            Play play = Match(3, false);
            Assert.True(play.Shows("beware of the ice tower!"));
            // The tower's explanation stops time until Continue is pressed.
            Assert.Equal(0f, Time.timeScale);
            play.Do("press Continue");
            Assert.Equal(1f, Time.timeScale);
            Assert.False(play.Shows("ice tower"));
            // The tower stands on column 3, row 3, so that cell is blocked.
            Assert.True(At(play, 3, 3).IsBlocked());

            play.Do("press Ready");
            Cell beside = At(play, 2, 3);
            // The unit at column 2, row 4 steps to column 2, row 3, beside the tower, and must end
            // the move frozen.
            Move(play, At(play, 2, 4), beside);
            play.Run(1f);
            Assert.True(beside.unit.IsAllied() && beside.unit.IsFrozen());

            // A second Play with archieve_tower_levels preset must start the same level with no
            // popup and with time running.
            play = Match(3, false, ("archieve_tower_levels", "1"));
            Assert.Equal(1f, Time.timeScale);
            Assert.False(play.Shows("ice tower"));
            Assert.True(NoErrors(play));
        }

        [Fact]
        public void TheBossExplainsItselfThenDropsItemsBarriersAndStrikesAsTurnsGoAndAnItemTakenWoundsIt()
        {
            Play play = Match(5, false);
            Assert.True(play.Shows("Beware, a boss has come to the battlefield!"));
            play.Do("press Continue");
            Assert.True(play.Shows("Step onto an item"));
            Assert.Equal(0f, Time.timeScale);
            play.Do("press Continue");
            Assert.Equal(1f, Time.timeScale);
            BossComponent boss = play.Find<BossComponent>();
            Assert.True(At(play, 3, 1).HasBoss());
            Assert.Equal(9, Units(play, false).Count);
            List<string> acts = new List<string>();
            boss.AddListener(BossComponent.EVENT_ON_APPLY_MAGIC, e => acts.Add("magic"));
            boss.AddListener(BossComponent.EVENT_ON_APPLY_ITEM, e => acts.Add("item"));
            boss.AddListener(BossComponent.EVENT_ON_APPLY_BARRIER, e => acts.Add("barrier"));
            // Health starts at 1 and follows the value that each health-bar event carries as its
            // Target.
            float health = 1f;
            boss.AddListener(BossComponent.EVENT_UPDATE_HEALTH_BAR, e => health = (float)e.Target);

            play.Do("press Ready");
            SinglePlayerController controller = play.Find<SinglePlayerController>();
            // The player passes every turn for up to 60 seconds, until the boss has acted four
            // times; the order of those acts is then checked exactly.
            for (int second = 0; second < 60 && acts.Count < 4; second++)
            {
                if (controller.IsPlayerTurn() && play.Shows("PassLabel: Pass"))
                {
                    play.Do("press Pass");
                }
                play.Run(1f);
            }
            Assert.Equal(new[] { "item", "magic", "item", "barrier" }, acts);

            // A warrior with a free, unblocked neighbour is chosen, and BOSS_ITEM is placed on
            // that neighbour so that the warrior's next move steps onto it.
            Cell warrior = Units(play, true).First(c => c.unit.IsWarrior() && Board(play).FindCloseCells(c).Any(t => !t.HasUnit() && !t.IsBlocked()));
            Cell item = Board(play).FindCloseCells(warrior).First(t => !t.HasUnit() && !t.IsBlocked());
            item.EnableItem(BossAiMagic.BOSS_ITEM);
            while (!(controller.IsPlayerTurn() && play.Shows("PassLabel: Pass")))
            {
                play.Run(0.5f);
            }
            Move(play, warrior, item);
            play.Run(2f);
            Assert.False(item.HasItem());
            // Taking the item must consume it and leave the boss's health at 10/15, compared to 3
            // decimal places.
            Assert.Equal(10f / 15f, health, 3);
            Assert.True(NoErrors(play));
        }

        [Fact]
        public void OfflineTheLevelWithSpellsSaysMagicNeedsTheInternetAndTheAiCastsItsOwnAtAKingItHasSeen()
        {
            Play play = Match(4);
            MagicSupport aiMagic = play.Find<SinglePlayerController>().GetAiMagicSupport();
            // Level 4 gives the AI one Freeze, two Lightning and one Teleport, 4 spells in all.
            Assert.Equal(new[] { 1, 2, 1 }, new[] { MagicEffect.Freeze, MagicEffect.Lightning, MagicEffect.Teleport }.Select(m => aiMagic.GetAvailableMagic()[m]));

            // Once the player's king is visible, a pass gives the AI a turn in which to cast; a
            // total below 4 shows that at least one spell was used.
            Board(play).GetPlayersKingCell().unit.isVisible = true;
            play.Do("press Pass");
            play.Run(4f);
            Assert.True(aiMagic.GetAvailableMagic().Values.Sum() < 4);
            Assert.True(NoErrors(play));

            // The cloud is up only while the user is loaded from the main menu. Both levels are
            // then reloaded after it is disposed, and only level 4 must show the offline magic
            // message.
            using (new CloudTests.CloudRun())
            {
                play = new Play("MainMobile", ("gameWasPlayed", "true"), ("playersRace", "0"), ("opponentsRace", "1"), ("chapterName", "Chapter_0"));
                play.Run(3f);
                Assert.NotNull(UserStorageComponent.GetInstance().GetUser());
            }
            foreach (int level in new[] { 4, 1 })
            {
                PlayerPrefs.SetInt("levelNumber", level);
                Engine.LoadScene("SinglePlayboardMobile");
                play.Run(2f);
                Assert.Equal(level == 4, play.Shows("Message: Sorry, magic works only with internet"));
            }
        }

        [Fact]
        public void TheTurnPassesByPassAndByTheClockWhichAlsoStartsTheRoundAndThePauseStopsIt()
        {
            Play play = Match(1, false);
            SinglePlayerController controller = play.Find<SinglePlayerController>();
            // Twenty-nine seconds without pressing Ready: the clock itself has started the round
            // and given the player the turn.
            play.Run(29f);
            Assert.False(play.Shows("ReadyLabel: Ready"));
            Assert.True(controller.IsPlayerTurn());

            play.Do("press Pass");
            Assert.False(controller.IsPlayerTurn());
            while (!controller.IsPlayerTurn())
            {
                play.Run(0.5f);
            }
            // After a Pass one move is one turn: the AI answers it within its thinking time.
            var attack = Units(play, true).Where(c => c.unit.IsWarrior())
                .SelectMany(c => Board(play).FindCloseCells(c).Where(t => t.HasUnit() && !t.unit.IsAllied() && t.unit.IsWarrior()).Select(t => (from: c, to: t))).First();
            // GetWinWeapon of the defender's class gives the attacker a class that beats it, so
            // the move is a sure win.
            Put(play, attack.from, attack.to.unit.GetWinWeapon(attack.to.unit.unitClass));
            Move(play, attack.from, attack.to);
            play.Run(2f);
            Assert.False(controller.IsPlayerTurn());
            // The AI gets up to 40 steps of 0.1 s, so 4 s, to answer.
            for (int step = 0; step < 40 && !controller.IsPlayerTurn(); step++)
            {
                play.Run(0.1f);
            }
            Assert.True(controller.IsPlayerTurn());
            // Twenty-eight seconds later the turn is still the player's, and 1.5 s more takes it
            // away, so the turn clock runs out between those two checks.
            play.Run(28f);
            Assert.True(controller.IsPlayerTurn());
            play.Run(1.5f);
            Assert.False(controller.IsPlayerTurn());

            // Escape pauses the game by setting timeScale to 0, and PauseContinue sets it back to
            // 1.
            play.Do("key Escape");
            play.Run(1f);
            Assert.Equal(0f, Time.timeScale);
            play.Do("press PauseContinue");
            play.Run(1f);
            Assert.Equal(1f, Time.timeScale);
            Assert.True(NoErrors(play));
        }
    }
}
