/*
 * Creates banner ads of a fixed 480 by 80 size through an AdManager that the constructor builds,
 * switches out of test mode and adds to the game's components. Each CreateAd call places one ad
 * with its top-left corner at the given point and takes the next ad unit in turn.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Advertising.Mobile.Xna;

namespace CastleWar
{
    public class AdWrapper
    {
        class AdContainer
        {
            public Rectangle Position;
            public Ad Ad;

            public AdContainer(int x, int y)
            {
                this.Position = new Rectangle(x, y, 480, 80);
            }
        }

        string[] adUnits = { "YOUR_AD_UNIT_ID_1", "YOUR_AD_UNIT_ID_2" };

        List<AdContainer> ads;

        int currentAdUnit;

        AdManager adManager;

        public AdWrapper(Game game)
        {
            this.ads = new List<AdContainer>();

            this.adManager = new AdManager(game, "YOUR_APPLICATION_ID");
            this.adManager.TestMode = false;

            game.Components.Add(this.adManager);
        }

        /// <summary>
        /// Matches the fixed rectangle width set in AdContainer; Height does the same for 80.
        /// </summary>
        public int Width
        {
            get
            {
                return 480;
            }
        }

        public int Height
        {
            get
            {
                return 80;
            }
        }

        public void CreateAd(int x, int y)
        {
            AdContainer adContainer = new AdContainer(x, y);

            // The counter grows on every call and the modulo wraps it, so with two units the
            // first, second and third calls use indexes 0, 1 and 0.
            adContainer.Ad = this.adManager.CreateAd(this.adUnits[this.currentAdUnit % this.adUnits.Length], adContainer.Position);
            this.currentAdUnit += 1;

            this.ads.Add(adContainer);
        }
    }
}
