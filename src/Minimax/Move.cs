/*
 * Describes one move: which player makes it, the piece placed, and the board square.
 */
namespace CastleWar.Minimax
{
    class Move
    {
        public Owner Owner { get; set; }
        public GamePiece GamePiece { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
    }
}
