/*
 * Callback given cell coordinates plus the replaced piece and the replacing piece.
 */
namespace CastleWar
{
    public delegate void OnPieceChangeDelegate(int x, int y, GamePiece oldPiece, GamePiece newPiece);
}
