/*
 * A game piece type; TouchStateGroup reads walls' owners to assign touches.
 */
namespace CastleWar
{
    public class Wall : GamePiece
    {
    }
}
