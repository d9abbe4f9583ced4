/*
 * Scores a state of type T for an integer color.
 */
namespace CastleWar
{
    public interface IGameScoreEvaluator<T>
    {
        double GetHeuristicValue(T state, int color);
    }
}
