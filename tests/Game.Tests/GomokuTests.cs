/*
 * Tests the three-by-three game directly, with no scene: each test gets a new instance and so a
 * new board, which records the win, lose and tie events in the order they fire and keeps the last
 * cell the AI chose. A player move needs AllowPlayerMove before MakeMove, which the Player helper
 * does. Some tests set up positions by writing fieldOfCell directly before the next move.
 */
using System.Collections.Generic;
using Norveren.Event;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The three-by-three board played while waiting for a friend: its own rules and AI.</summary>
    public class GomokuTests
    {
        private readonly Gomoku _gomoku = new Gomoku();
        private readonly List<string> _events = new List<string>();
        private Vector2 _aiCell;

        public GomokuTests()
        {
            // A Play with no scene is built before the board is used.
            new Play(null);
            _gomoku.InitializeField();
            foreach (string type in new[] { Gomoku.EVENT_PLAYER_WIN, Gomoku.EVENT_PLAYER_LOSE, Gomoku.EVENT_TIE })
            {
                _gomoku.AddListener(type, e => _events.Add(type));
            }
            // The AI move event carries the chosen cell as a Vector2.
            _gomoku.AddListener(Gomoku.EVENT_ON_AI_MOVE, e => _aiCell = (Vector2)e.Target);
        }

        private void Player(int x, int y)
        {
            _gomoku.AllowPlayerMove();
            _gomoku.MakeMove(new Vector2(x, y));
        }

        [Fact]
        public void ThreeCrossesInARowWin()
        {
            // Crosses at (1,1), (2,1) and (3,1): no event fires until the third fills the line.
            Player(1, 1);
            Player(2, 1);
            Assert.Empty(_events);
            Player(3, 1);
            Assert.Equal(new[] { Gomoku.EVENT_PLAYER_WIN }, _events);
            Assert.True(_gomoku.IsGameFinished());
        }

        [Fact]
        public void TheAiBlocksTwoCrossesAndCompletesItsOwnLine()
        {
            // Two crosses at (1,1) and (1,2) leave (1,3) as the only cell that blocks them.
            Player(1, 1);
            Player(1, 2);
            _gomoku.AiMove();
            Assert.Equal(new Vector2(1, 3), _aiCell);
            // The AI now has zeros at (1,3), (2,2) and (3,2) with (1,2) cleared, so its next move
            // can finish a line of three, which raises the lose event.
            _gomoku.fieldOfCell[new Vector2(2, 2)] = Gomoku.ZERO;
            _gomoku.fieldOfCell[new Vector2(3, 2)] = Gomoku.ZERO;
            _gomoku.fieldOfCell[new Vector2(1, 2)] = Gomoku.EMPTY;
            _gomoku.AiMove();
            Assert.Equal(Gomoku.ZERO, _gomoku.fieldOfCell[_aiCell]);
            Assert.Equal(new[] { Gomoku.EVENT_PLAYER_LOSE }, _events);
        }

        /// <summary>The ninth cross at (3, 3) on a board filled with the marks, and what it ended in.</summary>
        [Theory]
        [InlineData(new[] { 1, 10, 1, 1, 10, 10, 10, 1, 0 }, Gomoku.EVENT_TIE)]
        [InlineData(new[] { 1, 10, 1, 10, 1, 10, 10, 1, 0 }, Gomoku.EVENT_PLAYER_WIN)]
        public void AFullBoardWithoutALineIsATieAndWithOneAWin(int[] marks, string result)
        {
            for (int x = 1; x <= 3; x++)
            {
                for (int y = 1; y <= 3; y++)
                {
                    // Cell (x, y) takes index (x-1)*3 + y-1; for example, (3,3) takes index 8,
                    // which is 0 in both rows and is left for Player(3, 3).
                    _gomoku.fieldOfCell[new Vector2(x, y)] = marks[(x - 1) * 3 + y - 1];
                }
            }
            Player(3, 3);
            Assert.Equal(new[] { result }, _events);
        }
    }
}
