/*
 * Touch phases; Invalid is pinned to 0, so a default value is Invalid, and the rest follow as 1 to
 * 3.
 */
namespace CastleWar
{
    public enum TouchState
    {
        Invalid = 0,
        Released,
        Pressed,
        Moved
    }
}
