/*
 * Scores a BoardState for search by penalizing the number of PlayerTwo-owned cells plus the
 * state's Cost; the color argument does not affect the result.
 */
namespace CastleWar.Minimax
{

    class ChallengeScoreEvaluator : IGameScoreEvaluator<BoardState>
    {
        private int width;
        private int height;
        public ChallengeScoreEvaluator(GameBoard board, Owner owner)
        {
            this.width = board.Width;
            this.height = board.Height;
        }

        public double GetHeuristicValue(BoardState state, int color)
        {
            // A state with zero cost scores double.MinValue, the lowest possible score.
            if (state.Cost == 0)
            {
                return double.MinValue;
            }

            int filled = 0;
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    if (state.IsOwned(x, y, Owner.PlayerTwo))
                    {
                        filled++;
                    }
                }
            }

            // Higher is better: 10 owned cells at cost 4 score -14, so fewer cells and lower cost
            // rank ahead.
            return -filled - state.Cost;
        }

        private Owner GetOwner(int color)
        {
            if (color == 1)
            {
                return Owner.PlayerOne;
            }
            else
            {
                return Owner.PlayerTwo;
            }
        }
    }
}
