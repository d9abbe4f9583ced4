/*
 * Supplies child board states to the negamax search, and static move-legality checks used by other
 * code. GetChildStates mutates one BoardState in place: each valid move set is applied, that same
 * object is yielded, and the moves are undone when the consumer asks for the next item. The
 * consumer must therefore finish with each child before advancing. A move is legal when the cell
 * is on the board, is not the opposing king's cell, sits orthogonally next to one of the owner's
 * cells, and is not already the owner's.
 */
using System.Collections.Generic;
namespace CastleWar.Minimax
{
  class GameStateEnumerator : IGameStateEnumerator<BoardState>
  {
    int width;
    int height;
    int maxDepth;
    System.Collections.ObjectModel.Collection<MoveSet> moveSets;
    public GameStateEnumerator(GameBoard board, int maxDepth, Owner owner, System.Collections.ObjectModel.Collection<MoveSet> moveSets)
    {
      this.moveSets = moveSets;
      this.maxDepth = maxDepth;
      width = board.Width;
      height = board.Height;
    }

    public bool IsGameOver(BoardState state)
    {
      return false;
    }

    Owner GetOwner(int color)
    {
      // A color of 1 maps to PlayerOne, and any other value maps to PlayerTwo.
      return color == 1 ? Owner.PlayerOne : Owner.PlayerTwo;
    }

    public IEnumerable<BoardState> GetChildStates(BoardState state, int color)
    {
      Owner owner = GetOwner(color);
      foreach (Minimax.MoveSet moveSet in moveSets)
      {
        if (moveSet.IsValidMove(state))
        {
          // The count of applied moves is handed back to UndoMoves so that exactly those moves are
          // reverted.
          int numMovesApplied = moveSet.ApplyMoves(state);
          // Every yield hands out the same object, already modified, not a copy.
          yield return state;
          moveSet.UndoMoves(state, numMovesApplied);
        }
      }
    }
    
    public static bool IsEmpty(int x, int y, IBoardState state)
    {
      if (x < 0 || x >= state.Width || y < 0 || y >= state.Height)
        return false;
      if (state[x, y] != Owner.None)
        return false;
      return true;
    }

    public static bool CanOwn(int x, int y, IBoardState state, Owner owner)
    {
      if (owner == Owner.PlayerOne)
      {
        if (state.King2.X == x && state.King2.Y == y)
          return false;
      }
      else
      {
        if (state.King1.X == x && state.King1.Y == y)
          return false;
      }
      return true;
    }

    public static bool IsValidMove(int x, int y, IBoardState state, Owner owner)
    {
      if (x < 0 || y < 0 || x >= state.Width || y >= state.Height)
        return false;
      if (!CanOwn(x, y, state, owner))
        return false;
      if (!IsAdjacentToWall(x, y, owner, state))
        return false;
      // This accepts empty cells and opponent cells and rejects the owner's own. For example, an
      // empty (2,3) with an owner wall at (2,2) is valid.
      return IsEmpty(x, y, state) || state[x, y] != owner;
    }

    /// <summary>
    /// True when the cell is flanked by the owner's walls on both left and right, or on both top
    /// and bottom.
    /// </summary>
    bool HasOppositeWalls(int x, int y, Owner owner, BoardState state)
    {
      if (IsWallAt(x - 1, y, owner, state) && IsWallAt(x + 1, y, owner, state))
        return true;
      if (IsWallAt(x, y - 1, owner, state) && IsWallAt(x, y + 1, owner, state))
        return true;
      return false;
    }

    public static bool IsAdjacentToWall(int x, int y, Owner owner, IBoardState state)
    {
      return IsWallAt(x - 1, y, owner, state) || IsWallAt(x + 1, y, owner, state) || IsWallAt(x, y - 1, owner, state) || IsWallAt(x, y + 1, owner, state);
    }

    /// <summary>
    /// Off-board positions count as no wall, so edge cells are only adjacent through their on-board
    /// neighbours.
    /// </summary>
    public static bool IsWallAt(int x, int y, Owner owner, IBoardState state)
    {
      if (x < 0 || y < 0 || x >= state.Width || y >= state.Height)
        return false;
      return (state[x, y] == owner);
    }
  }
}
