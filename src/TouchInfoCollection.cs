using System.Collections.Generic;
using System.Linq;

#if PCL_4_0 || WINDOWS_PHONE
using Microsoft.Xna.Framework.Input.Touch;

#elif WINDOWS || XBOX
using System.Windows.Input;

#else
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
#endif

using Microsoft.Xna.Framework;

#if WINDOWS_PHONE
using XnaTouchState = Microsoft.Xna.Framework.Input.Touch.TouchLocationState;
#endif

#if PCL_4_0 || WINDOWS_PHONE
using TouchState = Microsoft.Xna.Framework.Input.Touch.TouchLocationState;
#endif

namespace CastleWar
{
    /// <summary>
    /// Information about the latest position of the touch, with additional properties mapped from the screen coordinates to the board coordinates.
    /// </summary>
    internal class TouchInfoCollection
    {
        private int xStart;

        private int yStart;

        private int width;

        private int height;

        private int pixelsPerSquare;

        private bool isPressed;

        private TouchStateProcessor touchStateProcessor;

        public TouchInfoCollection(
            int xStart,
            int yStart,
            int width,
            int height,
            int pixelsPerSquare,
            GameController controller)
        {
            this.pixelsPerSquare = pixelsPerSquare;

            this.xStart = xStart;
            this.yStart = yStart;
            this.width = width;
            this.height = height;

            this.touchStateProcessor = new TouchStateProcessor(controller);
        }

        public IEnumerable<TouchStateGroup> TouchStateGroups
        {
            get
            {
                return this.touchStateProcessor.TouchStateGroups;
            }
        }

        /// <summary>
        /// Contains the latest information about the user request
        /// </summary>
        public ITouchInfo Last { get; private set; }

        /// <summary>
        /// Updates state based off Microsoft.Xna.Framework.Input.Touch.TouchPanel.GetState()
        /// </summary>
        public void Update()
        {
            this.Last = null;
            TouchCollection touches = TouchPanel.GetState();

            foreach (TouchLocation location in touches)
            {
                this.Add((int)location.Position.X, (int)location.Position.Y, ToTouchState(location.State));
            }

            // the desktop's pointer: the left button acts as one finger
            MouseState mouse = Mouse.GetState();
            if (mouse.LeftButton == ButtonState.Pressed)
            {
                this.Add(mouse.X, mouse.Y, this.isPressed ? TouchState.Moved : TouchState.Pressed);
                this.isPressed = true;
            }
            else if (this.isPressed)
            {
                this.Add(mouse.X, mouse.Y, TouchState.Released);
                this.isPressed = false;
            }
        }

        private static TouchState ToTouchState(TouchLocationState state)
        {
            switch (state)
            {
                case TouchLocationState.Pressed:
                    return TouchState.Pressed;
                case TouchLocationState.Moved:
                    return TouchState.Moved;
                case TouchLocationState.Released:
                    return TouchState.Released;
                default:
                    return TouchState.Invalid;
            }
        }

        private void Add(int x, int y, TouchState state)
        {
            if (state == TouchState.Invalid)
            {
                return;
            }

            var touch = new TouchPosition(x, y, state, this.xStart, this.yStart, this.width, this.height, this.pixelsPerSquare);

            this.Last = touch;

            this.touchStateProcessor.Add(touch);
        }
    }
}
