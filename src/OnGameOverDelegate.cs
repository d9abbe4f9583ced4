/*
 * Callback that takes a single Owner parameter named winner.
 */
namespace CastleWar
{
    public delegate void OnGameOverDelegate(Owner winner);
}
