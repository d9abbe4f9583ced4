/*
 * Keeps one knight generator on each board cell the given predicate reports as owned, and moves
 * the knights those generators produce. Update(isOwned) first removes generators on cells that are
 * no longer owned, then adds a generator to each newly owned cell. New generators share the
 * multiple clock and pass their output through OnGenerateKnight. Update(gameTime) ticks every
 * generator and places any dequeued knight on that generator's cell. MoveKnight advances a knight
 * one step toward its target when the board accepts the move.
 */
using System;
using System.Collections.Generic;

namespace CastleWar
{
    class KnightGeneratorManager
    {
        GameBoard board;
        /// <summary>
        /// Generators are keyed by BuildKey, giving at most one generator per cell.
        /// </summary>
        Dictionary<int, PositionedPieceGenerator<Knight>> knightGenerators;
        int boardWidth;
        int boardHeight;
        Owner owner;
        int knightGenerateMultiple;
        MultipleClock multipleClock;
        bool startOnNextMultiple;

        public KnightGeneratorManager(GameBoard board, MultipleClock multipleClock, int knightGenerateMultiple, Owner owner, bool startOnNextMultiple)
        {
            this.multipleClock = multipleClock;
            this.knightGenerateMultiple = knightGenerateMultiple;
            this.owner = owner;
            this.knightGenerators = new Dictionary<int, PositionedPieceGenerator<Knight>>();
            this.board = board;
            this.boardWidth = board.Width;
            this.boardHeight = board.Height;
            this.startOnNextMultiple = startOnNextMultiple;
        }

        public event OnGenerateDelegate<Knight> OnGenerateKnight;

        public void Update(IsOwnedDelegate isOwned)
        {
            // Keys are collected first and removed afterwards, because removing entries from a
            // Dictionary while enumerating its Keys throws.
            List<int> removeMe = new List<int>();
            foreach (int key in this.knightGenerators.Keys)
            {
                PositionedPieceGenerator<Knight> generator = this.knightGenerators[key];
                if (!isOwned(generator.X, generator.Y))
                {
                    removeMe.Add(key);
                }
            }

            foreach (int key in removeMe)
            {
                this.knightGenerators.Remove(key);
            }

            // Checks every cell; a cell that already has a generator keeps it, so an existing
            // generator is never replaced here.
            for (int x = 0; x < this.board.Width; x++)
            {
                for (int y = 0; y < this.board.Height; y++)
                {
                    int key = BuildKey(x, y);
                    if (!this.knightGenerators.ContainsKey(key) && isOwned(x, y))
                    {
                        //add a new knight generator
                        PositionedPieceGenerator<Knight> knightGenerator = new PositionedPieceGenerator<Knight>(x, y, multipleClock, this.knightGenerateMultiple, this.owner, this.startOnNextMultiple);
                        knightGenerator.OnGenerate += new PieceGenerator<Knight>.OnGenerateDelegate<Knight>(knightGenerator_OnGenerate);
                        this.knightGenerators.Add(key, knightGenerator);
                    }
                }
            }
        }

        private bool knightGenerator_OnGenerate(Knight item)
        {
            // When nothing is subscribed, generation is approved by returning true.
            if (this.OnGenerateKnight != null)
            {
                return this.OnGenerateKnight(item);
            }

            return true;
        }

        private int BuildKey(int x, int y)
        {
            // Builds a column-major index from the height cached at construction; on a height-8
            // board, cell (2,3) maps to 2*8+3 = 19. Keys stay unique while y is within
            // 0..height-1.
            return x * this.boardHeight + y;
        }

        internal bool IsGenerator(int x, int y)
        {
            return this.knightGenerators.ContainsKey(this.BuildKey(x, y));
        }

        internal double GetGenerationInterval(int x, int y, double time)
        {
            PositionedPieceGenerator<Knight> generator;
            if (!this.knightGenerators.TryGetValue(BuildKey(x, y), out generator))
            {
                // A cell without a generator reports an interval of 0.
                return 0;
            }

            return generator.GetGenerationInterval(time);
        }

        public void Update(double gameTime)
        {
            foreach (PositionedPieceGenerator<Knight> generator in this.knightGenerators.Values)
            {
                generator.Update(gameTime);
                // At most one knight is dequeued from each generator per tick.
                Knight knight = generator.Dequeue();
                if (knight != null)
                {
                    board.AddPiece(knight, generator.X, generator.Y);
                }
            }
        }

        public bool MoveKnight(Knight knight)
        {
            int nextX;
            int nextY;
            this.GetNextPath(knight, out nextX, out nextY);
            // PreviousX/PreviousY and Interpolation are reset only for a valid move, so a blocked
            // knight keeps its current values and the method returns false.
            if (this.board.IsValidMove(knight, nextX, nextY))
            {
                knight.PreviousX = knight.X;
                knight.PreviousY = knight.Y;
                knight.Interpolation = 0.0;
                this.board.MovePiece(knight, nextX, nextY);
                return true;
            }
            return false;
        }

        private void GetNextPath(Knight knight, out int x, out int y)
        {
            int xOffset;
            int yOffset;
            this.GetOffset(knight, knight.X, knight.Y, out xOffset, out yOffset);

            x = knight.X + xOffset;
            y = knight.Y + yOffset;

            // A step that lands on King1 for a PlayerOne knight, or on King2 for a PlayerTwo
            // knight, is doubled to hop over it. For example, from (3,5) with offset (1,0) onto a
            // king at (4,5), the step becomes (5,5). The caller then validates that cell.
            if (knight.Owner == Owner.PlayerOne && x == this.board.King1.X && y == this.board.King1.Y ||
                knight.Owner == Owner.PlayerTwo && x == this.board.King2.X && y == this.board.King2.Y)
            {
                x += xOffset;
                y += yOffset;
            }
        }

        private void GetOffset(Knight knight, int x, int y, out int xOffset, out int yOffset)
        {
            int xDistance = knight.TargetX - x;
            int yDistance = knight.TargetY - y;

            // Steps along the axis with the larger distance; ties go vertical. Distance (-3,2)
            // gives offset (-1,0), distance (2,2) gives (0,1), and distance (0,0) gives (0,-1).
            if (Math.Abs(xDistance) > Math.Abs(yDistance))
            {
                if (xDistance > 0)
                {
                    xOffset = 1;
                }
                else
                {
                    xOffset = -1;
                }
                yOffset = 0;
            }
            else
            {
                if (yDistance > 0)
                {
                    yOffset = 1;
                }
                else
                {
                    yOffset = -1;
                }

                xOffset = 0;
            }
        }

    }
}
