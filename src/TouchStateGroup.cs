/*
 * Groups the touch samples of one press and drag, starting from a pressed touch, and gives the
 * group to the player whose wall or king is at or next to the starting square. IsExpected predicts
 * the next square by repeating the last step, and GetDistance measures how close a new touch is to
 * any sample already in the group.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace CastleWar
{
    public class TouchStateGroup : System.Collections.ObjectModel.Collection<ITouchInfo>
    {
        public TouchStateGroup(ITouchInfo start, GameController controller)
        {
            if (start.State != TouchState.Pressed)
            {
                throw new ArgumentException("Must start with a pressed state");
            }

            this.Add(start);

            // The owner is set from the first touch only and stays fixed as the group grows.
            this.Owner = DetermineOwner(start.X, start.Y, controller);
        }

        public bool IsExpected(ITouchInfo touchInfo)
        {
            // With fewer than two samples there is no step to repeat, so nothing is expected.
            if (this.Count < 2)
            {
                return false;
            }

            var last = this[this.Count - 1];
            var previous = this[this.Count - 2];

            int deltaX = last.X - previous.X;
            int deltaY = last.Y - previous.Y;

            int expectedX = last.X + deltaX;
            int expectedY = last.Y + deltaY;

            // The next square repeats the last step: previous (2,5) and last (3,5) expect (4,5).
            return touchInfo.X == expectedX && touchInfo.Y == expectedY;
        }

        public Owner Owner { get; private set; }

        private Owner DetermineOwner(int x, int y, GameController controller)
        {
            //if target wall, then give the touch player 1's wall, so we can delete player 2's wall without any problems
            if (controller.Mode == GameMode.Start1Player)
            {
                return Owner.PlayerOne;
            }

            Owner owner;
            // Checks the touched square, then its four orthogonal neighbours, then the four
            // diagonals, and returns the first owner found; if none is found, the touch belongs to
            // no player.
            if ((owner = GetSquareOwner(x, y, controller)) != Owner.None) return owner;

            if ((owner = GetSquareOwner(x - 1, y, controller)) != Owner.None) return owner;
            if ((owner = GetSquareOwner(x + 1, y, controller)) != Owner.None) return owner;
            if ((owner = GetSquareOwner(x, y - 1, controller)) != Owner.None) return owner;
            if ((owner = GetSquareOwner(x, y + 1, controller)) != Owner.None) return owner;

            if ((owner = GetSquareOwner(x - 1, y - 1, controller)) != Owner.None) return owner;
            if ((owner = GetSquareOwner(x - 1, y + 1, controller)) != Owner.None) return owner;
            if ((owner = GetSquareOwner(x + 1, y - 1, controller)) != Owner.None) return owner;
            if ((owner = GetSquareOwner(x + 1, y + 1, controller)) != Owner.None) return owner;

            return Owner.None;
        }

        private Owner GetSquareOwner(int x, int y, GameController controller)
        {
            if (x < 0 || y < 0 || x >= controller.Width || y >= controller.Height)
            {
                return Owner.None;
            }

            foreach (var piece in controller.GetAllPieces(x, y))
            {
                // Only walls and kings decide ownership; if such a piece has Owner.None, the
                // search of this square continues.
                if (piece is Wall || piece is King)
                {
                    return piece.Owner;
                }
            }

            return Owner.None;
        }

        public int GetDistance(ITouchInfo touch)
        {
            // Minimum Manhattan distance to any sample: touch (5,5) against (3,5) and (4,7) gives
            // min(2, 3) = 2, and an empty group returns int.MaxValue.
            int minDistance = int.MaxValue;

            foreach (ITouchInfo t in this)
            {
                int distance = GetDistance(touch, t);

                minDistance = Math.Min(minDistance, distance);
            }

            return minDistance;
        }

        private static int GetDistance(ITouchInfo touch1, ITouchInfo touch2)
        {
            return Math.Abs(touch1.X - touch2.X) + Math.Abs(touch1.Y - touch2.Y);
        }
    }
}
