/*
 * Callback that takes one GamePiece and returns nothing.
 */
namespace CastleWar
{
    public delegate void OnSetPieceDelegate(GamePiece piece);
}
