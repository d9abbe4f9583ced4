/*
 * Callback with no parameters and no return value.
 */
namespace CastleWar
{
    public delegate void ShowTrialDelegate();
}
