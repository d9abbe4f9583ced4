/*
 * Marker subtype of GamePiece with no members of its own.
 */
namespace CastleWar
{
  public class King : GamePiece
  {
  }
}
