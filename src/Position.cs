/*
 * Mutable pair of integer board coordinates, compared by reference.
 */
namespace CastleWar
{
  public class Position
  {
    public int X;
    public int Y;
    public Position(int x, int y)
    {
      this.X = x;
      this.Y = y;
    }
  }
}
