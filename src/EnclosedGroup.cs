/*
 * Flood-fills from a starting cell through all eight neighbours, collecting every cell the given
 * owner does not hold. The owner's own cells and the board edges bound the fill. Reaching the
 * opposing king's cell makes the group non-homogenous, so it is not enclosed. The caller's shared
 * tested grid is marked for every visited cell, boundary cells included, so the caller can skip
 * starting cells already covered. The private grid only stops revisits within this one fill.
 */
using System.Collections.Generic;
namespace CastleWar
{
  class EnclosedGroup : System.Collections.ObjectModel.Collection<int>
  {
    int hash = 0;
    IBoardState board;
    bool[,] tested; // tested for enclosures
    bool[,] testedInThisGroup; // tested to be in this group
    Dictionary<string, bool> edges = new Dictionary<string, bool>();
    public bool IsEnclosed { get; private set; }
    bool IsHomogenous { get; set; }
    public Owner Owner { get; private set; }
    public EnclosedGroup(IBoardState board, int i, int j, bool[,] tested, Owner owner)
    {
      testedInThisGroup = new bool[board.Width, board.Height];
      IsHomogenous = true;
      Owner = owner;
      this.board = board;
      this.tested = tested;
      TraverseCells(i, j);
      IsEnclosed = IsHomogenous && Owner != Owner.None;
    }

    /// <summary>
    /// Returns the sum of the member keys, so groups with the same cells hash alike.
    /// </summary>
    public override int  GetHashCode()
    {
 	    return this.hash;
    }

    void TraverseCells(int i, int j)
    {
      if (i < 0 || j < 0 || i >= board.Width || j >= board.Height)
        return;
      if (testedInThisGroup[i, j])
        return;
      tested[i, j] = true;
      testedInThisGroup[i, j] = true;
      // The king check comes before the owner check, so the king's cell is neither added nor
      // expanded from.
      if (IsOpposingKing(i,j))
      {
        IsHomogenous = false;
        return;
      }
      // Empty cells and opponent cells both pass this test and spread the fill. Cells held by the
      // owner stop it.
      if (board[i, j] != Owner)
      {
        int key = BuildKey(i, j, board.Height);
        Add(key);
        hash += key;

        TraverseCells(i - 1, j);
        TraverseCells(i + 1, j);
        TraverseCells(i, j - 1);
        TraverseCells(i, j + 1);
        TraverseCells(i - 1, j - 1);
        TraverseCells(i - 1, j + 1);
        TraverseCells(i + 1, j - 1);
        TraverseCells(i + 1, j + 1);
      }
    }

    bool IsOpposingKing(int i, int j)
    {
      if (Owner == Owner.PlayerOne)
      {
        if (i == board.King2.X && j == board.King2.Y)
          return true;
      }
      else
      {
        if (i == board.King1.X && j == board.King1.Y)
          return true;
      }
      return false;
    }

    public bool Contains(int x, int y)
    {
      if (x < 0 || y < 0 || x >= board.Width || y >= board.Height)
        return false;
      return base.Contains(BuildKey(x, y, board.Height));
    }

    /// <summary>
    /// Column-major index that is unique while y stays in the range 0 to boardHeight-1. For
    /// example, height 10 and cell (3,4) give 34.
    /// </summary>
    public static int BuildKey(int x, int y, int boardHeight)
    {
      return x * boardHeight + y;
    }
  }
}
