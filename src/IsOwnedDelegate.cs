/*
 * Cell predicate; KnightGeneratorManager.Update uses it to add and remove generators.
 */
namespace CastleWar
{
    delegate bool IsOwnedDelegate(int x, int y);
}
