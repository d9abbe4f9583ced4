/*
 * Callback that takes the Wall concerned and a giveBack flag.
 */
namespace CastleWar
{
    public delegate void OnWallBreakDelegate(Wall wall, bool giveBack);
}
