using System.Collections.Generic;

namespace CastleWar
{
    /// <summary>
    /// N-player game Minimax algorithm (simply adaption of Negamax into N-player):
    /// http://en.wikipedia.org/wiki/Negamax
    /// </summary>
    /// <typeparam name="T">CastleWar game state; something that can specify the result of a game and encode game data.</typeparam>
    /// <typeparam name="M">CastleWar game move; something that contains enough information to describe a turn, i.e. where a piece is played.</typeparam>
    public class NegamaxOnePlayer<T, M> where T : IGameState<M> where M : class
    {
        int depth;
        IGameScoreEvaluator<T> gameScoreEvaluator;
        IGameStateEnumerator<T> gameStateEnumerator;
        IBoardState bestState;
        double bestValue;
        bool onlyBetter;

        public NegamaxOnePlayer(int depth, IGameScoreEvaluator<T> gameScoreEvaluator, IGameStateEnumerator<T> gameStateEnumerator, bool onlyBetter)
        {
            this.onlyBetter = onlyBetter;
            this.depth = depth;
            this.gameStateEnumerator = gameStateEnumerator;
            this.gameScoreEvaluator = gameScoreEvaluator;
        }

        /// <summary>
        /// Searches for the single highest-scoring state seen anywhere below the root, then returns
        /// its moves relative to the root state.
        /// </summary>
        public IEnumerable<M> GetBestMoves(T state, Owner owner)
        {
            int color = owner == Owner.PlayerOne ? 1 : -1;
            bestState = null;
            // With onlyBetter, the root's own score is the bar, so no moves are returned unless
            // some state beats the current board.
            if (onlyBetter)
            {
                bestValue = gameScoreEvaluator.GetHeuristicValue(state, color);
            }
            else
            {
                bestValue = double.MinValue;
            }
            // This is an iterator, so the search runs only when the caller starts enumerating the
            // result.
            ScoreMove(state, depth, color);
            if (bestState != null)
            {
                foreach (M move in ((T)bestState).GetMoves(state))
                    yield return move;
            }
        }

        private double ScoreMove(T state, int depth, int color)
        {
            if (gameStateEnumerator.IsGameOver(state) || depth <= 0)
            {
                return gameScoreEvaluator.GetHeuristicValue(state, color);
            }

            // enumerate all child states
            bool processedChildren = false;
            foreach (T child in gameStateEnumerator.GetChildStates(state, color))
            {
                processedChildren = true;
                // Interior children return negative infinity and are never recorded. Candidates
                // are only states reached at depth 0, at game over, or with no children.
                double result = ScoreMove(child, depth - 1, color);
                Evaluate(result, (IBoardState)child);
            }

            // if no child states, may need to evaluate current board
            if (!processedChildren)
            {
                double result = gameScoreEvaluator.GetHeuristicValue(state, color);
                Evaluate(result, (IBoardState)state);
            }

            return double.NegativeInfinity;
        }

        private void Evaluate(double value, IBoardState child)
        {
            if (value > bestValue)
            {
                bestValue = value;
                this.bestState = new Minimax.BoardState(child);
            }
        }
    }
}
