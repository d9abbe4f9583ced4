using Microsoft.Xna.Framework;

#if PCL_4_0
using Microsoft.Xna.Framework.Input.Touch;

#elif WINDOWS || XBOX
using System.Windows.Input;

#endif

#if WINDOWS_PHONE
using XnaTouchState = Microsoft.Xna.Framework.Input.Touch.TouchLocationState;
#endif

#if PCL_4_0 || WINDOWS_PHONE
using TouchState = Microsoft.Xna.Framework.Input.Touch.TouchLocationState;
#endif

namespace CastleWar
{
    class TouchPosition : ITouchInfo
    {
        public TouchState State { get; set; }

        public Vector2 ScreenPosition { get; private set; }

        public bool OnScreen { get; private set; }

        public int X { get; private set; }

        public int Y { get; private set; }

        public TouchPosition(
            float x,
            float y,
            TouchState state,
            int xStart,
            int yStart,
            int width,
            int height,
            int pixelsPerSquare)
        {
            State = state;
            ScreenPosition = new Vector2(x, y);

            int X;
            int Y;
            bool onScreen;

            MapScreenCoordinates(x, y, xStart, yStart, width, height, pixelsPerSquare, out X, out Y, out onScreen);

            this.X = X;
            this.Y = Y;
            this.OnScreen = onScreen;
        }

        public static void MapScreenCoordinates(float x, float y, int xStart, int yStart, int width, int height, int pixelsPerSquare, out int X, out int Y, out bool onScreen)
        {
            int x2 = (int)x;
            int y2 = (int)y;
            int x3 = x2 - xStart;
            int y3 = y2 - yStart;
            double xRatio = (double)x3 / (width * pixelsPerSquare);
            double yRatio = (double)(height * pixelsPerSquare - 1 - y3) / (height * pixelsPerSquare);

            if (xRatio >= 0.0 && xRatio < 1.0 && yRatio >= 0.0 && yRatio < 1.0)
            {
                X = (int)(width * xRatio);
                Y = (int)(height * yRatio);
                onScreen = true;
            }
            else
            {
                X = -1;
                Y = -1;
                onScreen = false;
            }
        }
    }
}
