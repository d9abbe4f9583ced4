/*
 * Builds the square ring of cells at distance size around a player: the top row, the right column,
 * the left column and, unless size is 1, the bottom row. Build keeps only the cells the board
 * accepts as moves for the owner. Corner cells are added by both a row and a column, so they
 * appear twice in the ring. For example, size 2 around (5,5) spans x and y from 3 to 7.
 */
using System.Collections.Generic;
namespace CastleWar.Minimax
{
  class TargetWall : System.Collections.ObjectModel.Collection<Position>
  {
    private IBoardState board;
    private Owner owner;

    private TargetWall(int size, Position player, Owner owner, IBoardState board)
    {
      this.owner = owner;
      this.board = board;
      AddCells(player.X - size, player.X + size, player.Y - size, player.Y - size);
      AddCells(player.X + size, player.X + size, player.Y - size, player.Y + size);
      AddCells(player.X - size, player.X - size, player.Y - size, player.Y + size);
      if (size != 1)
        AddCells(player.X - size, player.X + size, player.Y + size, player.Y + size);
    }

    public static IEnumerable<Position> Build(int size, Position player, Owner owner, IBoardState board)
    {
      TargetWall wall = new TargetWall(size, player, owner, board);
      foreach (Position cell in wall)
      {
        if (board.IsValidMove(cell.X, cell.Y, owner))
          yield return cell;
      }
    }

    /// <summary>
    /// Both ranges are inclusive, so a single row or column is given with equal start and end.
    /// </summary>
    void AddCells(int startX, int endX, int startY, int endY)
    {
      for (int i = startX; i <= endX; i++)
      {
        for (int j = startY; j <= endY; j++)
        {
          Add(new Position(i, j));
        }
      }
    }
  }
}
