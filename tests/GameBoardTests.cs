/*
 * Tests GameBoard's rules directly and records each board event as a string, in the order it
 * fires. Both kings are placed before the handlers are subscribed, so AddPlayer adds nothing to
 * the list. Run steps the clock and then the board one frame at a time with every update flag on.
 * The helpers build positions: Wall places an already landed wall, Knight goes through AddPiece
 * and PlayerOneRow lays a row of PlayerOne walls.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace CastleWar.Tests
{
    /// <summary>
    /// The board's rules, on a GameBoard made as GameController makes it: a 7x9 board, kings at (3,1) and (3,7),
    /// a one-second clock, knights moving every 4 ticks and generated every 8, walls deployed in one tick.
    /// </summary>
    public class GameBoardTests
    {
        private MultipleClock clock = new MultipleClock(1.0);
        private GameBoard board;
        /// <summary>
        /// Simulated seconds; Run advances it and keeps it between calls, so consecutive Runs
        /// continue one timeline.
        /// </summary>
        private double time;
        /// <summary>
        /// Several tests compare this exact sequence, not just its contents.
        /// </summary>
        private List<string> events = new List<string>();

        public GameBoardTests()
        {
            this.board = new GameBoard(this.clock, 4, 8, 1, 7, 9, true);
            this.board.AddPlayer(Owner.PlayerOne, 3, 1);
            this.board.AddPlayer(Owner.PlayerTwo, 3, 7);
            this.board.OnSetPiece += delegate(GamePiece piece) { this.events.Add("set"); };
            this.board.OnEnclosure += delegate { this.events.Add("enclosure"); };
            this.board.OnKnightGenerated += delegate(GamePiece piece) { this.events.Add("knight"); };
            this.board.OnKnightMove += delegate { this.events.Add("move"); };
            this.board.OnKnightCollision += delegate { this.events.Add("collision"); };
            this.board.OnWallBreak += delegate(Wall wall, bool giveBack) { this.events.Add("break " + wall.Owner + " " + giveBack); };
            this.board.OnCaptureTreasure += delegate(Owner owner) { this.events.Add("treasure " + owner); };
            this.board.OnBombActivate += delegate { this.events.Add("bomb"); };
            this.board.OnGameOver += delegate(Owner winner) { this.events.Add("winner " + winner); };
            this.board.OnPieceDestroyed += delegate(GamePiece piece) { this.events.Add("destroyed " + piece.GetType().Name); };
        }

        private void Run(double seconds)
        {
            // The clock is updated first so the board sees this frame's active multiples; the loop
            // stops on the first frame at or past the end time.
            for (double end = this.time + seconds; this.time < end; this.time += TestGame.Frame)
            {
                this.clock.Update(this.time, true);
                this.board.Update(this.time, true, true, true);
            }
        }

        private void Wall(Owner owner, int x, int y)
        {
            // Interpolation 1.0 and AddSpecialPiece place the wall as landed and rebuild the
            // enclosure, with no flight.
            this.board.AddSpecialPiece(new Wall { Owner = owner, X = x, Y = y, Interpolation = 1.0 });
        }

        private Knight Knight(Owner owner, int x, int y)
        {
            Knight knight = new Knight { Owner = owner };
            // AddPiece sets the knight's target and move multiple and fires OnKnightGenerated, so
            // each knight placed here adds a "knight" event.
            this.board.AddPiece(knight, x, y);
            return knight;
        }

        private void PlayerOneRow(int y)
        {
            for (int x = 0; x < 7; x++)
            {
                // Skips only the PlayerOne king at (3,1). With y=2 the row seals rows 0 and 1,
                // which is 13 squares besides the king's, off from the other king.
                if (x != 3 || y != 1)
                {
                    this.Wall(Owner.PlayerOne, x, y);
                }
            }
        }

        [Fact]
        public void WallsGoNextToTheirOwnersCastleOrWallsOntoFreeOrEnemySquares()
        {
            Wall wall1 = new Wall { Owner = Owner.PlayerOne };
            // (3,2) touches the PlayerOne king, (3,4) touches nothing of PlayerOne's, (-1,1) is
            // off the board and (3,1) holds the king.
            Assert.True(this.board.IsValidMove(wall1, 3, 2));
            Assert.False(this.board.IsValidMove(wall1, 3, 4));
            Assert.False(this.board.IsValidMove(wall1, -1, 1));
            Assert.False(this.board.IsValidMove(wall1, 3, 1));

            this.Wall(Owner.PlayerOne, 3, 5);
            this.Wall(Owner.PlayerOne, 3, 6);
            this.Wall(Owner.PlayerTwo, 4, 6);
            // (3,7) is the enemy king, (4,6) holds an enemy wall beside PlayerOne's wall at (3,6),
            // and (2,6) is free beside that wall.
            Assert.False(this.board.IsValidMove(wall1, 3, 7));
            Assert.True(this.board.IsValidMove(wall1, 4, 6));
            Assert.True(this.board.IsValidMove(2, 6, Owner.PlayerOne));

            // The PlayerOne wall now flying to (3,2) blocks further PlayerOne walls there. For
            // PlayerTwo the answer equals the plain board rule, since the flying wall has not
            // landed.
            this.board.AddPiece(new Wall { Owner = Owner.PlayerOne }, 3, 2);
            Assert.False(this.board.IsValidMove(wall1, 3, 2));
            Assert.True(this.board.IsValidMove(new Wall { Owner = Owner.PlayerTwo }, 3, 2) == this.board.IsValidMove(3, 2, Owner.PlayerTwo));
            // Knights ignore placement: their own king's square is refused and the enemy king's is
            // allowed.
            Assert.False(this.board.IsValidMove(new Knight { Owner = Owner.PlayerOne }, 3, 1));
            Assert.True(this.board.IsValidMove(new Knight { Owner = Owner.PlayerOne }, 3, 7));
        }

        [Fact]
        public void TheComputersSearchBoardUncoversTheWallAMoveCoveredAndCopiesWithItsWalls()
        {
            // The enemy wall under the pushed move checks that Pop puts it back; the copy made
            // after Push must carry the move.
            this.Wall(Owner.PlayerTwo, 3, 2);
            Minimax.BoardState state = new Minimax.BoardState(this.board);
            state.Push(new Minimax.Move { X = 3, Y = 2, Owner = Owner.PlayerOne });
            Assert.Equal(Owner.PlayerOne, new Minimax.BoardState(state)[3, 2]);
            state.Pop();
            Assert.Equal(Owner.PlayerTwo, state[3, 2]);
        }

        [Fact]
        public void AWallFliesToItsSquareAndLandsOnTheEnemyWallThere()
        {
            this.Wall(Owner.PlayerTwo, 3, 2);
            Wall wall = new Wall { Owner = Owner.PlayerOne, PreviousX = 0, PreviousY = -1 };
            this.board.AddPiece(wall, 3, 2);
            // With walls deployed in one tick on a one-second clock, half a second leaves the wall
            // mid-flight: it is in AllPieces and GetPieces but not yet in the cell's GamePieces.
            this.Run(0.5);
            Assert.InRange(wall.Interpolation, 0.3, 0.7);
            Assert.Contains(wall, this.board.GetBoardCell(3, 2).AllPieces);
            Assert.DoesNotContain(wall, this.board[3, 2]);
            Assert.Contains(wall, this.board.GetPieces<Wall>());

            // After more than a second in total the wall lands. The enemy wall there is destroyed
            // with no break event, OnSetPiece follows, and no enclosure event is raised.
            this.Run(0.6);
            Assert.Equal(new GamePiece[] { wall }, this.board[3, 2].ToArray());
            Assert.Equal(new[] { "destroyed Wall", "set" }, this.events);
        }

        [Fact]
        public void EnclosedGroundMakesGeneratorsWhoseKnightsMarchOnTheEnemyKing()
        {
            this.PlayerOneRow(2);
            // Distinct shows that the seven walls raised enclosure events and no other kind of
            // event.
            Assert.Equal(new[] { "enclosure" }, this.events.Distinct());
            Assert.True(this.board.IsAnyEnclosed);
            Assert.True(this.board.IsEnclosed(0, 0, Owner.PlayerOne));
            Assert.False(this.board.IsEnclosed(0, 4, Owner.PlayerOne));
            // 13 owned squares of 63, compared to 6 decimal places.
            Assert.Equal(13.0 / 63, this.board.GetPercentEnclosure(Owner.PlayerOne), 6);
            Assert.True(this.board.IsKnightGenerator1(0, 0));
            Assert.False(this.board.IsKnightGenerator1(3, 1));

            // After 16.5 s there are 13 knights, as many as there are generator squares.
            this.Run(16.5);
            List<Knight> knights = this.board.GetPieces<Knight>().ToList();
            Assert.Equal(13, knights.Count);
            Assert.Contains("knight", this.events);
            Assert.True(this.board.GetGenerationInterval1(0, 0, this.time) > 0);

            // Four more seconds give each knight a move tick; every knight must have moved toward
            // the PlayerTwo king at row 7, or sideways.
            this.Run(4);
            Assert.Contains("move", this.events);
            Assert.All(knights, k => Assert.True(k.PreviousX != int.MinValue && (k.Y > k.PreviousY || k.X != k.PreviousX)));
        }

        [Fact]
        public void KnightsThatMeetDestroyEachOther()
        {
            // Each knight heads for the other's king along column 3, so they meet within 4.1 s.
            this.Knight(Owner.PlayerOne, 3, 3);
            this.Knight(Owner.PlayerTwo, 3, 5);
            this.Run(4.1);
            Assert.Empty(this.board.GetPieces<Knight>());
            Assert.Contains("collision", this.events);
        }

        [Fact]
        public void AKnightBreaksTheFirstEnemyWallItMeetsAndIsLost()
        {
            // The knight passes over PlayerOne's own wall at (3,3) and is lost on the PlayerTwo
            // wall at (3,5).
            this.Wall(Owner.PlayerOne, 3, 3);
            this.Wall(Owner.PlayerTwo, 3, 5);
            this.Knight(Owner.PlayerOne, 3, 2);
            this.Run(12.5);
            Assert.Empty(this.board.GetPieces<Knight>());
            // The enemy square is emptied and the own wall stands alone, with the knight gone.
            Assert.Empty(this.board[3, 5]);
            Assert.Single(this.board[3, 3]);
            Assert.Contains("break PlayerTwo False", this.events);
        }

        [Fact]
        public void AKnightThatReachesTheEnemyKingWinsAndTheBoardStops()
        {
            // Added first, the loser is first in the knight list, so it takes its step to row 7 on
            // the same tick, before the winner's step from (3,6) onto the king at (3,7) ends the
            // game.
            Knight loser = this.Knight(Owner.PlayerTwo, 0, 8);
            this.Knight(Owner.PlayerOne, 3, 6);
            this.Run(4.1);
            // No "move" event appears, because Update returns before raising it once the game is
            // over.
            Assert.Equal(new[] { "knight", "knight", "destroyed Knight", "destroyed King", "winner PlayerOne" }, this.events);
            Assert.DoesNotContain(this.board.GetPieces<King>(), k => k.Owner == Owner.PlayerTwo);

            // Eight more seconds change nothing, because Update returns at once while gameOver is
            // set.
            this.Run(8);
            Assert.Equal(7, loser.Y);
        }

        [Fact]
        public void EnclosingATreasureCapturesIt()
        {
            // (6,0) lies in rows 0 and 1, which the row of walls at y=2 encloses for PlayerOne.
            this.board.AddSpecialPiece(new Treasure { X = 6, Y = 0 });
            this.PlayerOneRow(2);
            Assert.Contains("treasure PlayerOne", this.events);
            Assert.Empty(this.board.GetPieces<Treasure>());
        }

        [Fact]
        public void EnclosingABombBlastsTheSquaresAroundItButNotKings()
        {
            this.board.AddSpecialPiece(new Skull { X = 2, Y = 0 });
            this.Knight(Owner.PlayerTwo, 1, 0);
            // Row 1 walls at x 0, 1, 2, 4, 5 and 6 seal row 0. The bomb at (2,0) then blasts x 1
            // to 3 and y 0 to 1, removing the knight at (1,0) and the walls at (1,1) and (2,1),
            // which are given back, while the king at (3,1) stays.
            this.PlayerOneRow(1);
            Assert.Contains("bomb", this.events);
            Assert.Empty(this.board.GetPieces<Skull>());
            Assert.Empty(this.board.GetPieces<Knight>());
            Assert.Equal(new[] { 0, 4, 5, 6 }, this.board.GetPieces<Wall>().Select(w => w.X).OrderBy(x => x));
            Assert.Equal(2, this.events.Count(e => e == "break PlayerOne True"));
            Assert.Equal(2, this.board.GetPieces<King>().Count());
        }

        [Fact]
        public void AKnightThatEatsASteakMovesTwiceAsOften()
        {
            this.board.AddSpecialPiece(new Steak { X = 3, Y = 4 });
            // The knight's first step toward (3,7) lands on the steak at (3,4), halving its
            // multiple from 4 to 2.
            Knight knight = this.Knight(Owner.PlayerOne, 3, 3);
            this.Run(4.1);
            Assert.Empty(this.board.GetPieces<Steak>());
            Assert.Equal(2, knight.MoveMultiple);
        }

        [Fact]
        public void DestroyingAllPiecesReportsEachOne()
        {
            // Five pieces in all: a landed wall, a knight, a wall still in flight and both kings.
            // The flying wall is counted because destruction walks AllPieces.
            this.Wall(Owner.PlayerOne, 3, 2);
            this.Knight(Owner.PlayerTwo, 0, 8);
            this.board.AddPiece(new Wall { Owner = Owner.PlayerTwo }, 3, 6);
            // Cleared so that only DestroyAllPieces' events are counted.
            this.events.Clear();
            this.board.DestroyAllPieces();
            Assert.Equal(5, this.events.Count(e => e.StartsWith("destroyed")));
            Assert.Empty(this.board.GetPieces<GamePiece>());
        }
    }
}
