/*
 * A GamePiece subclass with no members of its own.
 */
namespace CastleWar
{
    public class BoardModifyingPiece : GamePiece
    {
    }
}
