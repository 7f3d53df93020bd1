/*
 * Runs the level editor scene RedactorMobile the way its user does: Play commands press buttons,
 * type into fields, choose from popups and drag between cells and the side panel. The editor's
 * levels are then checked in three places: the file it writes under the persistent data path
 * (Levels/<race>/main.txt, read as JSON), the Grid singleton's cells, and the test-play scene
 * PlayerRedactorDesktop. Passing one run's data path to the next Editor call lets a later run read
 * what an earlier one saved.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game.Gameplay.Towers;
using MiniJSON;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The level editor as its user runs it: the level list, the editors, Save and the test play.</summary>
    public class EditorTests
    {
        /// <summary>A run of the editor on the persistent data folder DATA (a new one when null).</summary>
        private static Play Editor(string data = null, params (string key, string value)[] prefs)
        {
            // The data path is set after the Play is built and before the scene loads, so the
            // editor reads and writes that folder.
            Play play = new Play(null, prefs);
            if (data != null)
            {
                Engine.PersistentDataPath = data;
            }
            Engine.LoadScene("RedactorMobile");
            play.Run(0.5f);
            return play;
        }

        /// <summary>The level_data of level N in the file the editor keeps for RACE (Iron, Papirus).</summary>
        private static Dictionary<string, object> Saved(string n, string race = "Iron")
        {
            // The file must hold exactly one line: a JSON object whose "levels" map, keyed by
            // level number as a string, holds each level's "level_data"; another shape makes a
            // cast or a lookup throw.
            string[] lines = File.ReadAllLines(Path.Combine(Engine.PersistentDataPath, "Levels", race, "main.txt"));
            Assert.Single(lines);
            var levels = (Dictionary<string, object>)((Dictionary<string, object>)Json.Deserialize(lines[0]))["levels"];
            return (Dictionary<string, object>)((Dictionary<string, object>)levels[n])["level_data"];
        }

        private static Cell At(int column, int row)
        {
            // The cell is looked up by (column, row).
            return Grid.GetInstance().GetCellByCoordinates(new Vector2(column, row));
        }

        private static List<Vector2> Blocked()
        {
            // Sorted by x only, so cells with the same x keep the order in which GetCells lists
            // them.
            return Grid.GetInstance().GetCells().Values.Where(c => c.IsBlocked()).Select(c => c.coordinates).OrderBy(c => c.x).ToList();
        }

        private static bool NoErrors(Play play)
        {
            return !play.Log.Any(line => line.StartsWith("Exception") || line.StartsWith("Error"));
        }

        [Fact]
        public void LevelEditedEveryWaySavedReadBackAndTestPlayed()
        {
            Play play = Editor();
            string data = Engine.PersistentDataPath;
            play.Do("press ItemLevel(Clone)#4");
            play.Run(0.5f);
            // The item pressed here opens level 3, whose width starts at 5.
            Assert.True(play.Shows("CurrentLevel: 3") && play.Shows("Width: 5"));
            play.Do("type Width 6");
            play.Do("type Height 6");
            play.Do("press Accept");
            Assert.Equal(12, Grid.GetInstance().panelWithUnits.GetComponentsInChildren<UnitBase>().Count(u => u.IsAllied()));
            play.Do("choose PlayerRacePopup Egiptian");
            play.Do("choose OpponentRacePopup Knight");
            play.Do("choose BackgroundPopup desert");
            play.Do("choose MusicPopup boss");
            // Two blocks go on (2,3) and (5,4); the first is taken off on the panel and the second
            // is moved to (6,4), so (6,4) is the only block that is saved.
            play.Do("drag Block Cell(2.3)");
            play.Do("drag Block Cell(5.4)");
            play.Do("drag Cell(2.3) Panel");
            play.Do("drag Cell(5.4) Cell(6.4)");
            play.Do("press Magic");
            play.Do("type KillMagic 7");
            play.Do("type TeleportMagic 0");
            play.Do("drag FreezeTower(Clone) Cell(5.3)");
            play.Do("press Boss");
            play.Do("choose BossPopup Dragon");
            play.Do("type Lives 40");
            play.Do("press DoubleMagic");
            play.Do("drag Boss(Clone) Cell(4.2)");
            // Save writes every change above; NoErrors then prints the log on failure.
            play.Do("press Save");
            Assert.True(NoErrors(play), string.Join("\n", play.Log));

            // A new run on the same folder, opening level 3; FreezeMagic was never typed, so its
            // expected 1 is the value already in the level.
            play = Editor(data, ("RedactorLevel", "3"), ("archieve_boss_levels", "1"), ("archieve_tower_levels", "1"));
            foreach (string text in new[] { "Width: 6", "Height: 6", "PlayerRacePopup: Egiptian", "OpponentRacePopup: Knight", "BackgroundPopup: desert",
                "MusicPopup: boss", "KillMagic: 7", "FreezeMagic: 1", "TeleportMagic: 0", "BossPopup: Dragon", "Lives: 40" })
            {
                Assert.True(play.Shows(text), text);
            }
            Assert.Equal(new List<Vector2> { new Vector2(6, 4) }, Blocked());
            // Only x and y are compared, since the units may sit at another depth than their
            // cells.
            Assert.Equal((Vector2)At(5, 3).transform.position, (Vector2)play.Find<FreezeTowerComponent>().transform.position);
            Assert.Equal((Vector2)At(4, 2).transform.position, (Vector2)play.Find<BossComponent>().transform.position);

            play.Do("press Start");
            play.Run(2f);
            Assert.Equal("PlayerRedactorDesktop", Application.loadedLevelName);
            Grid board = Grid.GetInstance();
            Assert.Equal((6, 6), (board.GetRowsAmount(), board.GetColumnsAmount()));
            Assert.Equal(At(5, 3), play.Find<FreezeTowerComponent>().towerCell);
            // In the test play, the tower's cell (5,3) is blocked as well as the saved block at
            // (6,4).
            Assert.Equal(new List<Vector2> { new Vector2(5, 3), new Vector2(6, 4) }, Blocked());
            // The race chosen as Egiptian in the editor shows up in the played level as the unit
            // race "Papirus".
            Assert.Equal("Papirus", board.GetPlayersKingCell().unit.unitRace);
            Assert.Equal(At(4, 2), play.Find<BossComponent>().cell);
            // Surrendering returns to the editor on the level that was played.
            play.Do("press Surrender");
            play.Do("press Yes");
            play.Run(1f);
            Assert.Equal("RedactorMobile", Application.loadedLevelName);
            Assert.True(play.Shows("CurrentLevel: 3") && NoErrors(play));
        }

        /// <summary>A block dropped on a cell that holds a unit goes back to its cell; one dropped on the side panel is taken off.</summary>
        [Fact]
        public void ABlockGoesBackFromATakenCellAndTheSidePanelTakesItOff()
        {
            Play play = Editor(null, ("RedactorLevel", "3"));
            play.Do("drag Block Cell(2.3)");
            // (2,1) holds a unit, so the block goes back to (2,3).
            play.Do("drag Cell(2.3) Cell(2.1)");
            Assert.Equal(new List<Vector2> { new Vector2(2, 3) }, Blocked());
            // Each of the cell's four SpriteBlocked children is back at local position zero.
            Assert.All(Enumerable.Range(1, 4), i => Assert.Equal(Vector2.zero, (Vector2)At(2, 3).transform.Find("SpriteBlocked" + i).localPosition));
            play.Do("drag Cell(2.3) Panel");
            Assert.Empty(Blocked());
        }

        [Fact]
        public void FieldsKeepTheirBounds()
        {
            Play play = Editor();
            play.Do("press Magic");
            // Each tuple is the field, the text typed and the value it then shows; for example,
            // Lives 2000 shows 999 and Lives 0 shows 1.
            foreach (var (field, typed, shown) in new[] { ("Width", "9", "7"), ("Width", "12", "3"), ("Width", "", "3"), ("Height", "4", "5"), ("Height", "8", "7"),
                ("KillMagic", "150", "99"), ("FreezeMagic", "", "0"), ("Lives", "2000", "999"), ("Lives", "0", "1"), ("ItemsPeriod", "0", "1"), ("BarrierPeriod", "100", "99") })
            {
                play.Do("type " + field + " " + typed);
                Assert.True(play.Shows(field + ": " + shown), field + " " + typed);
            }
            play.Do("press Accept");
            // The last Height shown was 7 and the last Width 3, so Accept gives 7 rows and 3
            // columns.
            Assert.Equal((7, 3), (Grid.GetInstance().GetRowsAmount(), Grid.GetInstance().GetColumnsAmount()));
        }

        [Fact]
        public void WhatSaveAndSaveNewWrite()
        {
            Play play = Editor();
            // Level 5 is already in the file before any Save, with a boss named Mummy.
            Dictionary<string, object> copied = Saved("5");
            Assert.Equal("Mummy", ((Dictionary<string, object>)copied["boss"])["name"]);

            play.Do("press ItemLevel(Clone)#6");
            play.Run(0.5f);
            play.Do("press Boss");
            play.Do("drag FreezeTower(Clone) Cell(3.3)");
            // Pressing Boss here takes the boss off, so the saved level has no "boss" key.
            play.Do("press Save");
            Dictionary<string, object> level = Saved("5");
            Assert.False(level.ContainsKey("boss"));
            // MiniJSON reads JSON integers as long, hence 3L; rows, columns and magic are stored
            // as strings, and isEnabled as a bool.
            Assert.Equal(new object[] { "5", "5", "false", true, 3L, 3L }, new[] { level["rows"], level["columns"], level["magic"],
                ((Dictionary<string, object>)level["tower"])["isEnabled"], ((Dictionary<string, object>)level["tower"])["row"], ((Dictionary<string, object>)level["tower"])["column"] });

            play.Do("drag FreezeTower(Clone) Panel");
            // SaveNew writes the level as a new level 36 without its tower, and level 5 keeps the
            // tower it was saved with.
            play.Do("press SaveNew");
            play.Run(0.5f);
            Assert.True(play.Shows("CurrentLevel: 36") && play.Shows("Level: 36"));
            Assert.Equal(false, ((Dictionary<string, object>)Saved("36")["tower"])["isEnabled"]);
            Assert.True(((Dictionary<string, object>)Saved("5")["tower"])["isEnabled"] is true);

            // Choosing Egiptian switches the editor to the Papirus file, whose level 1 has race
            // "1".
            play.Do("choose RacePopup Egiptian");
            play.Run(0.5f);
            Assert.True(play.Shows("Path: " + Path.Combine(Engine.PersistentDataPath, "Levels", "Papirus", "main.txt")) && play.Shows("BackgroundPopup: desert"));
            Assert.Equal("1", Saved("1", "Papirus")["race"]);
            Assert.True(NoErrors(play), string.Join("\n", play.Log));
        }

        [Fact]
        public void StartAsksToSaveChanges()
        {
            Play play = Editor();
            // The changed height is not saved, so Start asks first and keeps the editor scene
            // open.
            play.Do("type Height 7");
            play.Do("press Start");
            play.Run(0.5f);
            Assert.Equal("RedactorMobile", Application.loadedLevelName);
            play.Do("press No");
            play.Run(2f);
            // After No, the play uses the saved height of 4 rather than the typed 7.
            Assert.Equal(("PlayerRedactorDesktop", 4, "4"), (Application.loadedLevelName, Grid.GetInstance().GetRowsAmount(), Saved("1")["rows"].ToString()));

            play = Editor(null, ("RedactorLevel", "3"), ("archieve_tower_levels", "1"));
            play.Do("press Save");
            play.Do("drag FreezeTower(Clone) Cell(2.3)");
            play.Do("press Start");
            play.Run(0.5f);
            // After Yes, the tower placed after the Save is written first, so both the file and
            // the play have it at column 2.
            play.Do("press Yes");
            play.Run(2f);
            Assert.Equal(("PlayerRedactorDesktop", 2L), (Application.loadedLevelName, ((Dictionary<string, object>)Saved("3")["tower"])["column"]));
            Assert.Equal(At(2, 3), play.Find<FreezeTowerComponent>().towerCell);
        }
    }
}
