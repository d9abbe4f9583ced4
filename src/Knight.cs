/*
 * A game piece with a move multiple and a target square.
 */
namespace CastleWar
{
    public class Knight : GamePiece
    {
        public int MoveMultiple { get; set; }

        public int TargetX { get; set; }

        public int TargetY { get; set; }
    }
}
