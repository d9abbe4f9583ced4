/*
 * Ownership values; None comes first, so it is the default zero value.
 */
namespace CastleWar
{
    public enum Owner
    {
        None,
        PlayerOne,
        PlayerTwo
    }
}
