/*
 * Callback that carries only the Owner tied to a treasure capture.
 */
namespace CastleWar
{
    public delegate void OnCaptureTreasureDelegate(Owner owner);
}
