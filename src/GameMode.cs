/*
 * Enumerates three game modes; GameStateReader casts stored integers into it.
 */
namespace CastleWar
{
    public enum GameMode
    {
        StartScreen,
        Start1Player,
        Start2Player
    }
}
