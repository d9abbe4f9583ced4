/*
 * Marker subtype of BoardModifyingPiece with no members of its own.
 */
namespace CastleWar
{
  public class Treasure : BoardModifyingPiece
  {
  }
}
