/*
 * Picks a move for one side by building a target wall at a fixed spot relative to that side's
 * king. The spot is set at construction from a copy of the king's position, and GetMove returns
 * the positions TargetWall.Build yields for it as a new list.
 */
using System;
using System.Collections.Generic;
using CastleWar.Minimax;

namespace CastleWar
{
    class DumbAI : ICastleWarAI, IDisposable
    {
        private IBoardState board;

        private int yOffset;

        Position player;

        private Owner owner;

        private int wallSize;

        public DumbAI(IBoardState board, Owner owner, int wallSize)
        {
            this.wallSize = wallSize;
            this.owner = owner;
            if (owner == Owner.PlayerOne)
            {
                this.player = new Position(board.King1.X, board.King1.Y);
                // Player one's target is wallSize - 1 smaller in Y than its king and player two's
                // the same amount larger, so wallSize 3 gives -2 and +2.
                this.yOffset = -(wallSize - 1);
            }
            else
            {
                this.player = new Position(board.King2.X, board.King2.Y);
                this.yOffset = wallSize - 1;
            }

            this.board = board;
        }

        public IList<Position> GetMove()
        {
            IList<Position> wall = new List<Position>();

            foreach (var pos in TargetWall.Build(this.wallSize, new Position(this.player.X, this.player.Y + this.yOffset), this.owner, this.board))
            {
                wall.Add(pos);
            }

            return wall;
        }

        public void ComputeMove(int maxDepth)
        {
        }

        public void Dispose()
        {
            
        }
    }
}
