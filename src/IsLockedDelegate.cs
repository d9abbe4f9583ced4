/*
 * Parameterless predicate; the supplier decides what counts as locked.
 */
namespace CastleWar
{
    public delegate bool IsLockedDelegate();
}
