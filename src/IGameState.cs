/*
 * Produces moves of type T, given another game state as reference.
 */
using System.Collections.Generic;

namespace CastleWar
{
    public interface IGameState<T>
    {
        IEnumerable<T> GetMoves(IGameState<T> reference);
    }
}
