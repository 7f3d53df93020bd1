using System;
using System.Linq;
using System.Text;
using StandIn;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public class ScratchTests
    {
        private readonly ITestOutputHelper _out;
        public ScratchTests(ITestOutputHelper o) { _out = o; }

        string Board(Grid g)
        {
            var sb = new StringBuilder();
            for (int r = 1; r <= g.GetRowsAmount(); r++)
            {
                for (int c = 1; c <= g.GetColumnsAmount(); c++)
                {
                    Cell cell = g.GetCellByCoordinates(new Vector2(c, r));
                    string s = cell.IsBlocked() ? "##" : cell.HasBoss() ? "BB" : cell.HasUnit() ? (cell.unit.IsAllied() ? "p" : "a") + cell.unit.unitClass + (cell.unit.IsFrozen() ? "*" : "") : "..";
                    sb.Append(s.PadRight(4));
                }
                sb.Append("\n");
            }
            return sb.ToString();
        }

        [Fact]
        public void Dump()
        {
            int level = int.Parse(Environment.GetEnvironmentVariable("SCRATCH_LEVEL") ?? "1");
            var play = new Play("MainMobile");
            play.Do("call OnClickSingleButton"); play.Run(2);
            PlayerPrefs.SetInt("currentProgressInChapter_0", 10);
            play.Do("press LevelPoint" + level); play.Run(3);
            play.Do("press Ready"); play.Run(1);
            var ctrl = play.Find<SinglePlayerController>();
            var rnd = new System.Random(int.Parse(Environment.GetEnvironmentVariable("SCRATCH_SEED") ?? "3"));
            int logged = 0;
            for (int step = 0; step < 200; step++)
            {
                if (play.Find<DialogResultMatch>() != null) break;
                if (ctrl == null) break;
                if (play.Shows("Tie!")) { _out.WriteLine("TIE -> Stone"); play.Do("press Stone"); }
                else if (ctrl.IsPlayerTurn() && play.Shows("Pass"))
                {
                    var g = ctrl.GetGrid();
                    _out.WriteLine("t=" + Time.time + "\n" + Board(g));
                    var mine = g.GetCells().Values.Where(c => c.HasUnit() && c.unit.IsAllied() && c.unit.IsWarrior() && !c.unit.IsFrozen()).ToList();
                    var moves = mine.SelectMany(c => g.FindCloseCells(c).Where(t => !t.IsBlocked() && !t.HasBoss() && !(t.HasUnit() && (t.unit.IsAllied() || t.unit.IsFrozen()))).Select(t => (c, t))).ToList();
                    var attacks = moves.Where(m => m.t.HasUnit()).ToList();
                    var pick = (attacks.Count > 0 ? attacks : moves)[rnd.Next((attacks.Count > 0 ? attacks : moves).Count)];
                    _out.WriteLine("move " + pick.c.name + " -> " + pick.t.name);
                    play.Do("press " + pick.c.name); play.Do("press " + pick.t.name);
                }
                for (int k = 0; k < 30; k++) { play.Run(1f/30); foreach (var l in play.Log.Skip(logged)) if (!l.Contains("_WriteData")) _out.WriteLine("LOG t=" + Time.time.ToString("0.00") + " " + l); logged = play.Log.Count; }
                if (false) _out.WriteLine("step " + step + " t=" + Time.time + " playerTurn=" + ctrl.IsPlayerTurn() + "\n" + Board(ctrl.GetGrid()));
                foreach (var l in play.Log.Skip(logged)) if (!l.Contains("_WriteData")) _out.WriteLine("LOG " + l);
                logged = play.Log.Count;
            }
            foreach (var l in play.Log.Skip(logged)) if (!l.Contains("_WriteData")) _out.WriteLine("LOG " + l);
            foreach (var t in play.Texts) _out.WriteLine("TEXT " + t);
        }
    }
}
