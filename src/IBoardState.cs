/*
 * Read-only board view: dimensions, typed piece queries, per-cell owner through the indexer, both
 * king positions, and a validity check for each owner's moves.
 */
using System.Collections.Generic;

namespace CastleWar
{
    public interface IBoardState
    {
        int Width { get; }
        int Height { get; }

        IEnumerable<T> GetPieces<T>() where T : GamePiece;

        Owner this[int x, int y] { get; }
        Position King1 { get; }
        Position King2 { get; }

        bool IsValidMove(int x, int y, Owner owner);
    }
}
