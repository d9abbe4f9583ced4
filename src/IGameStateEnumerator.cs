/*
 * Search contract: a game-over test and the child states for each color.
 */
using System.Collections.Generic;

namespace CastleWar
{
    public interface IGameStateEnumerator<T>
    {
        bool IsGameOver(T state);

        IEnumerable<T> GetChildStates(T state, int color);
    }
}
