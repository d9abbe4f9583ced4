// Stand-in for Microsoft.Advertising.Mobile.Xna (the phone's ad service), which cannot be had here.
// Only the members Castle War calls; it shows no ads (the game keeps showAds = false).
namespace Microsoft.Advertising.Mobile.Xna
{
    using Microsoft.Xna.Framework;

    public class Ad
    {
    }

    public class AdManager : GameComponent
    {
        public AdManager(Game game, string applicationId)
            : base(game)
        {
        }

        public bool TestMode { get; set; }

        public Ad CreateAd(string adUnitId, Rectangle position)
        {
            return new Ad();
        }
    }
}
