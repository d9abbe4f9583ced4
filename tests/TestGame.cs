/*
 * Drives GameController directly, frame by frame, without a window, using the GameState content.
 * The class also acts as its own service provider and graphics device service and reports a null
 * device, which lets a ContentManager load content. Tests use Run, Touch and Drag to feed touches
 * and advance time in fixed steps.
 */
using System;
using System.Reflection;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CastleWar.Tests
{
    /// <summary>
    /// Drives the game's own GameController the way CastleWar.Update does, on the built GameState content.
    /// </summary>
    internal class TestGame : IDisposable, IServiceProvider, IGraphicsDeviceService
    {
        public const double Frame = 1.0 / 60;

        public GameController Controller;
        /// <summary>
        /// The game clock in seconds; Run advances it by Frame on each loop pass.
        /// </summary>
        public double Time = 1;
        public string Instruction;
        public bool TrialShown;

        public TestGame(int levelsCleared)
        {
            GameStorage.SaveGameData = new SaveGameData { levelsCleared = levelsCleared };
            this.States = LoadStates();
            // The callback only records that the trial prompt was requested.
            this.Controller = new GameController(this.States, delegate { this.TrialShown = true; });
            // Subscribing before Reset lets Instruction catch any text that Reset raises.
            this.Controller.OnInstructionChange += delegate(string text, int x, int y) { this.Instruction = text; };
            this.Controller.Reset();
        }

        public GameStateManager States { get; private set; }

        public GameBoard Board
        {
            get { return (GameBoard)Get(this.Controller, "gameBoard"); }
        }

        public static GameStateManager LoadStates(string root = "Content")
        {
            // Uses the private constructor, which builds no controller; Dispose checks Controller
            // for null for this reason.
            return new ContentManager(new TestGame(), root).Load<GameStateManager>("GameState");
        }

        public static object Get(object target, string field)
        {
            // Reads private instance fields only; GetField returns null for a missing name, so the
            // GetValue call then throws.
            return target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        /// <summary>Runs the game loop for the given seconds, with the given touch group held (or none).</summary>
        public void Run(double seconds, TouchStateGroup touch = null)
        {
            // The same touch group is processed on every frame. For example, Run(0.1) advances six
            // or seven frames of one-sixtieth of a second each.
            for (double end = this.Time + seconds; this.Time < end; this.Time += Frame)
            {
                this.Controller.ProcessTouchState(touch);
                this.Controller.Update(this.Time);
            }
        }

        /// <summary>A touch on board square (x, y), as TouchInfoCollection makes it from the screen.</summary>
        public ITouchInfo Touch(int x, int y, TouchState state)
        {
            int width = this.Controller.BoardWidth, height = this.Controller.BoardHeight;
            // Squares are 10 units wide, and y is flipped to screen rows. For example, square (2,
            // 0) on a height-8 board gives (25, 75), the centre of that square.
            return new TouchPosition(x * 10 + 5, (height - 1 - y) * 10 + 5, state, 0, 0, width, height, 10);
        }

        /// <summary>Presses on a square, drags over the others, and lets go.</summary>
        public void Drag(params int[] squares)
        {
            // The squares must come as x, y pairs; the first pair is pressed and held for 0.1 s.
            TouchStateGroup group = new TouchStateGroup(this.Touch(squares[0], squares[1], TouchState.Pressed), this.Controller);
            this.Run(0.1, group);
            for (int i = 2; i < squares.Length; i += 2)
            {
                group.Add(this.Touch(squares[i], squares[i + 1], TouchState.Moved));
                this.Run(0.1, group);
            }
            // One frame with no touch group releases the drag.
            this.Run(Frame);
        }

        public void Dispose()
        {
            if (this.Controller != null)
            {
                this.Controller.Dispose();
            }
        }

        private TestGame()
        {
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            // Returns itself for every requested service type, so it serves as the
            // IGraphicsDeviceService the ContentManager asks for.
            return this;
        }

        GraphicsDevice IGraphicsDeviceService.GraphicsDevice
        {
            get { return null; }
        }

        event EventHandler<EventArgs> IGraphicsDeviceService.DeviceCreated { add { } remove { } }
        event EventHandler<EventArgs> IGraphicsDeviceService.DeviceDisposing { add { } remove { } }
        event EventHandler<EventArgs> IGraphicsDeviceService.DeviceReset { add { } remove { } }
        event EventHandler<EventArgs> IGraphicsDeviceService.DeviceResetting { add { } remove { } }
    }
}
