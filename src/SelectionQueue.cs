/*
 * Sorted list of touched cells without duplicates. The first touch after ResetStartMarker is
 * inserted alone. Each later touch is joined to its nearest stored cell by a stepped line of
 * cells, so a drag leaves a connected path.
 */
using System.Collections.Generic;
namespace CastleWar
{
  class SelectionQueue : List<QueuedPosition>
  {
    bool connect = false;

    public void AddTouch(QueuedPosition position)
    {
      if ((this.Count > 0) && this.connect)
        Connect(position);
      else
        AddSorted(position);
    }

    void AddSorted(QueuedPosition position)
    {
      // The default comparer uses CompareTo. A negative result is the complement of the insertion
      // point, and a cell already present is not inserted again.
      int index = this.BinarySearch(position);
      if (index < 0)
      {
        index = ~index;
        Insert(index, position);
      }
      this.connect = true;
    }

    public void ResetStartMarker()
    {
      this.connect = false;
    }

    void Connect(QueuedPosition position)
    {
      // Nearest by squared distance. On a tie, the earlier cell in sorted order wins.
      double minDistance = double.MaxValue;
      int targetX = 0;
      int targetY = 0;
      foreach (QueuedPosition prev in this)
      {
        double xDistance = prev.X - position.X;
        double yDistance = prev.Y - position.Y;
        double distance = xDistance * xDistance + yDistance * yDistance;
        if (distance < minDistance)
        {
          minDistance = distance;
          targetX = prev.X;
          targetY = prev.Y;
        }
      }
      int oldX = position.X;
      int oldY = position.Y;
      // Steps one cell along whichever axis has the larger remaining gap, preferring X on a tie,
      // and ends on the touched cell. For example, going from (0,0) to (3,1) adds (1,0), (2,0),
      // (3,0) and (3,1).
      do
      {
        int dx = oldX - targetX;
        int dy = oldY - targetY;
        if (System.Math.Abs(dx) >= System.Math.Abs(dy))
        {
          if (dx > 0)
            targetX++;
          else if (dx < 0)
            targetX--;
        }
        else
        {
          if (dy > 0)
            targetY++;
          else if (dy < 0)
            targetY--;
        }
        AddSorted(new QueuedPosition() { X = targetX, Y = targetY });
      }
      while (targetX != oldX || targetY != oldY);
    }
  }
}
