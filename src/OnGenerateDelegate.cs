/*
 * Generation callback; KnightGeneratorManager treats a missing subscriber as returning true.
 */
namespace CastleWar
{
    public delegate bool OnGenerateDelegate<T>(T item);
}
