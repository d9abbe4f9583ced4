/*
 * Callback that passes an image name string and an x,y position.
 */
namespace CastleWar
{
    public delegate void OnChangeInstructionDelegate(string image, int x, int y);
}
