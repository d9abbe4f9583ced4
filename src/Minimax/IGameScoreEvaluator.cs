using System.Linq;

namespace CastleWar.Minimax
{
    /// <summary>
    /// Interface to evaluate a game score based off of the game's state.
    /// </summary>
    /// <typeparam name="STATE_T"></typeparam>
    interface IGameScoreEvaluator<STATE_T> : global::CastleWar.IGameScoreEvaluator<STATE_T>
    {
        /// <summary>
        /// Determines the score of the game using the heuristics from the state. 
        /// </summary>
        /// <param name="state">The game state</param>
        /// <param name="color">1 for X (Player 1), -1 for Y (Player 2)</param>
        /// <returns>The heuristic value</returns>
        double GetHeuristicValue(STATE_T state, int color);
    }
}
