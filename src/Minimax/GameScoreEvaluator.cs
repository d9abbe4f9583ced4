/*
 * Scores a BoardState from player one's side: each owned square counts by how early in the search
 * it was added, treasure squares add 10 more, the state's cost is added, and the total is signed
 * by color.
 */
using System;
using System.Linq;

namespace CastleWar.Minimax
{
    /// <summary>
    /// Determines the score of the current board state.
    /// </summary>
    class GameScoreEvaluator : IGameScoreEvaluator<BoardState>
    {
        private int width;

        private int height;

        private int maxDepth = 20;

        public GameScoreEvaluator(GameBoard board, Owner owner)
        {
            this.width = board.Width;
            this.height = board.Height;
        }

        public double GetHeuristicValue(BoardState state, int color)
        {
            double score = 0.0;

            for (int x = 0; x < this.width; x++)
            {
                for (int y = 0; y < this.height; y++)
                {
                    if (state.IsOwned(x, y, Owner.PlayerOne))
                    {
                        int depthAdded = state.GetDepthAdded(x, y);
                        // Each owned square is worth max(20, depthAdded + 1) - depthAdded, never
                        // less than 1: depthAdded 5 gives 15, and depthAdded 25 gives 26 - 25 = 1.
                        int maxDepth = Math.Max(this.maxDepth, depthAdded + 1);
                        score += (maxDepth - depthAdded);

                        if (state.IsTreasure(x, y))
                        {
                            score += 10;
                        }
                    }
                    else if (state.IsOwned(x, y, Owner.PlayerTwo))
                    {
                        int depthAdded = state.GetDepthAdded(x, y);
                        int maxDepth = Math.Max(this.maxDepth, depthAdded + 1);
                        score -= (maxDepth - depthAdded);

                        if (state.IsTreasure(x, y))
                        {
                            score -= 10;
                        }
                    }
                }
            }

            score += state.Cost;

            // A color of -1 negates the whole score for player two.
            return score * color;
        }
    }
}
