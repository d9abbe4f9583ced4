/*
 * Holds the state every board piece shares: owner, square, previous square and timing values,
 * which subclasses such as Wall and Knight inherit.
 */
using Microsoft.Xna.Framework;

namespace CastleWar
{
    public class GamePiece
    {
        public GamePiece()
        {
            // int.MinValue in both previous coordinates differs from any real square index.
            this.PreviousX = this.PreviousY = int.MinValue;
        }

        public Owner Owner { get; set; }

        public int X { get; set; }

        public int Y { get; set; }

        public int PreviousX { get; set; }

        public int PreviousY { get; set; }

        public double Interpolation { get; set; }

        public double PlaceTime { get; set; }

        public Vector2 DestructionOffset { get; set; }

        public double DestructionTime { get; set; }

        public double DestructionRatio { get; set; }
    }
}
