/*
 * A game piece type that adds nothing to GamePiece.
 */
namespace CastleWar
{
    public class Steak : GamePiece
    {
    }
}
