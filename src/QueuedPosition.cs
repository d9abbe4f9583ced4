/*
 * Grid cell that serves as its own coordinate equality comparer and orders by X and then Y.
 * SelectionQueue's binary search depends on that ordering.
 */
namespace CastleWar
{
  class QueuedPosition : System.Collections.Generic.IEqualityComparer<QueuedPosition>, System.IComparable<QueuedPosition>
  {
    public int X;
    public int Y;

    public bool Equals(QueuedPosition x, QueuedPosition y)
    {
      return x.X == y.X && x.Y == y.Y;
    }

    public int GetHashCode(QueuedPosition obj)
    {
      return obj.X * 31 + obj.Y;
    }

    public int CompareTo(QueuedPosition other)
    {
      if (this.X != other.X)
        return this.X - other.X;
      return Y - other.Y;
    }
  }
}
