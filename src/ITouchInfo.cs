/*
 * One touch sample: its state, screen position, on-screen flag and integer X/Y.
 */
using Microsoft.Xna.Framework;

namespace CastleWar
{
    public interface ITouchInfo
    {

        TouchState State { get; }
        Vector2 ScreenPosition { get; }
        bool OnScreen { get; }
        int X { get; }
        int Y { get; }
    }
}
