/*
 * Plays the real game once in a window and records what it did, so the tests below can check the
 * results afterwards. The PlayedGame constructor queues timed steps: mouse clicks and Escape
 * presses sent through xdotool, plus notes read from the game's private fields by reflection. It
 * then adds itself as a game component and blocks in game.Run until the final Escapes close the
 * game. Update runs the queued steps in order, and Draw copies each frame. PlayedGameTests
 * receives this one fixture and only reads from Seen and Console.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace CastleWar.Tests
{
    /// <summary>
    /// Plays the real game once, as a player would: the window on the X display (xvfb-run), clicks and
    /// keys sent with xdotool, what the game did noted after each step for the tests below.
    /// </summary>
    public class PlayedGame : DrawableGameComponent
    {
        /// <summary>
        /// Maps each step name to the string Note builds. The "logo" entry holds a pixel Color and
        /// "next page" holds the quest screen's page value.
        /// </summary>
        public Dictionary<string, object> Seen = new Dictionary<string, object>();
        /// <summary>
        /// Receives everything the game writes to System.Console during the run, so the tests can
        /// search it for the message box and marketplace lines.
        /// </summary>
        public StringWriter Console = new StringWriter();
        public bool Exited;

        private CastleWar game;
        /// <summary>
        /// Steps run first-in first-out. Each key is a delay in seconds, counted from the moment
        /// the previous step ran.
        /// </summary>
        private List<KeyValuePair<double, Action>> steps = new List<KeyValuePair<double, Action>>();
        /// <summary>
        /// Game time, in seconds, at which the last step ran; it starts at zero, so the first delay
        /// counts from the start of the game.
        /// </summary>
        private double next;
        /// <summary>
        /// Filled by Draw with the back buffer, one Color per pixel in row-major order, 480 pixels
        /// to a row.
        /// </summary>
        private Color[] frame = new Color[480 * 800];

        public PlayedGame()
            : this(new CastleWar())
        {
        }

        private PlayedGame(CastleWar game)
            : base(game)
        {
            this.game = game;
            // Set before the game is built so the game starts with three levels cleared, the value
            // the locked and unlocked checks below depend on.
            GameStorage.SaveGameData = new SaveGameData { levelsCleared = 3 };
            // The pixel read is at column 240, row 210 of the last drawn frame.
            this.Step(2, delegate { this.Note("title"); this.Seen["logo"] = this.frame[210 * 480 + 240]; });
            this.Click(240, 700, "buy");
            this.Click(240, 500, "challenge menu");
            this.Click(240, 250, "8x10 locked");
            this.Click(70, 250, null);
            this.Click(60, 600, "challenge");
            this.Escape("challenge back");
            this.Click(240, 400, "quest");
            this.Escape("quest back");
            this.Click(240, 400, null);
            this.Click(307, 150, "locked level");
            this.Click(213, 150, "level 3");
            this.Step(4, delegate { this.ClickKingsSquare(); });
            this.Step(0.2, delegate { Xdotool("mouseup 1"); });
            this.Step(3, delegate { this.Note("wall"); });
            this.Escape("game back");
            // Raises LevelsCleared through reflection before the quest screen is reopened and its
            // page-right control is pressed.
            this.Step(0.5, delegate { this.Controller.GetType().GetProperty("LevelsCleared").SetValue(this.Controller, 96); });
            this.Click(240, 400, null);
            this.Step(0.5, delegate
            {
                // Finds the page-right control's centre in the game's private quest screen, so the
                // click lands wherever that control is laid out.
                Vector2 pageRight = ((CheckboxControl)TestGame.Get(TestGame.Get(this.game, "questScreen"), "pageRight")).Center;
                this.Mouse((int)pageRight.X, (int)pageRight.Y);
                Xdotool("mousedown 1");
            });
            this.Step(0.2, delegate { Xdotool("mouseup 1"); });
            this.Step(0.5, delegate { this.Seen["next page"] = TestGame.Get(TestGame.Get(this.game, "questScreen"), "page"); });
            this.Escape(null);
            this.Escape(null);
            // Steps must be queued before Run, because Run only returns once the last two Escapes
            // have closed the title. After that, Exited is set and Console is pointed back at
            // standard output.
            System.Console.SetOut(this.Console);
            game.Components.Add(this);
            game.Run();
            this.Exited = true;
            game.Dispose();
            System.Console.SetOut(new StreamWriter(System.Console.OpenStandardOutput()) { AutoFlush = true });
        }

        public GameController Controller
        {
            get { return (GameController)TestGame.Get(this.game, "controller"); }
        }

        public override void Update(GameTime gameTime)
        {
            double time = gameTime.TotalGameTime.TotalSeconds;
            // At most one step runs per frame. For example, the title note runs at 2 s or later,
            // the buy click's mousedown half a second after it, and its mouseup 0.2 s after that.
            if (this.steps.Count > 0 && time >= this.next + this.steps[0].Key)
            {
                this.next = time;
                Action action = this.steps[0].Value;
                this.steps.RemoveAt(0);
                action();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            this.GraphicsDevice.GetBackBufferData(this.frame);
        }

        private void Note(string name)
        {
            GameController controller = this.Controller;
            // An anonymous type's ToString gives "{ IsTitleMode = True, IsPlaying = False, ... }"
            // in declaration order. The tests match adjacent "Name = Value" pairs, so reordering
            // these members breaks them.
            this.Seen[name] = new
            {
                controller.IsTitleMode,
                controller.IsPlaying,
                controller.IsChallengeMode,
                controller.Level,
                Walls = new List<Wall>(controller.GetPieces<Wall>()).FindAll(w => w.Owner == Owner.PlayerOne).Count,
                Quest = (bool)TestGame.Get(this.game, "drawQuestScreen"),
                Configuration = (bool)TestGame.Get(this.game, "drawConfiguration"),
                Buy = ((CheckboxControl)TestGame.Get(this.game, "buyButton")).Enabled,
                Played = this.PlayedSounds(),
            }.ToString();
        }

        /// <summary>
        /// Lists, in sorted order and joined by spaces, the keys of the sound queuer's private
        /// sounds dictionary whose lastPlayed field is above zero. For example, after the wall step
        /// this gives "start wallDeploy wallGenerate".
        /// </summary>
        private string PlayedSounds()
        {
            List<string> played = new List<string>();
            foreach (DictionaryEntry sound in (IDictionary)TestGame.Get(TestGame.Get(this.game, "soundQueuer"), "sounds"))
            {
                if ((double)sound.Value.GetType().GetField("lastPlayed").GetValue(sound.Value) > 0)
                {
                    played.Add((string)sound.Key);
                }
            }
            played.Sort();
            return string.Join(" ", played);
        }

        private void ClickKingsSquare()
        {
            GameBoard board = (GameBoard)TestGame.Get(this.Controller, "gameBoard");
            // Squares are 480 / width pixels wide, and the board is centred vertically on y = 400.
            int width = this.Controller.BoardWidth, height = this.Controller.BoardHeight, square = 480 / width;
            // For example, width 6 and height 8 give 80-pixel squares and a board top at 400 - 320
            // = 80.
            int boardStart = (int)(400.0 - 480.0 / width * height / 2);
            Position king = board.King1;
            // Board Y counts upward, so the row is flipped. Using height - Y - 2 aims at the
            // square one row above the king, in the middle of that square. With the example above
            // and the king at (2, 0), this is screen point (200, 600).
            this.Mouse((int)((king.X + 0.5) * square), (int)(boardStart + (height - king.Y - 2 + 0.5) * square));
            // The button stays down until the next step's mouseup 0.2 s later.
            Xdotool("mousedown 1");
        }

        private void Step(double delay, Action action)
        {
            this.steps.Add(new KeyValuePair<double, Action>(delay, action));
        }

        /// <summary>
        /// Each click takes three steps: move and press after 0.5 s, release after 0.2 s, then an
        /// optional note 0.5 s later so the game has time to react.
        /// </summary>
        private void Click(int x, int y, string note)
        {
            this.Step(0.5, delegate { this.Mouse(x, y); Xdotool("mousedown 1"); });
            this.Step(0.2, delegate { Xdotool("mouseup 1"); });
            if (note != null)
            {
                this.Step(0.5, delegate { this.Note(note); });
            }
        }

        private void Escape(string note)
        {
            this.Step(0.5, delegate { Xdotool("keydown Escape"); });
            this.Step(0.2, delegate { Xdotool("keyup Escape"); });
            if (note != null)
            {
                this.Step(0.5, delegate { this.Note(note); });
            }
        }

        private void Mouse(int x, int y)
        {
            Rectangle window = this.game.Window.ClientBounds;
            // The x and y values are relative to the window's client area; adding the ClientBounds
            // origin turns them into the screen coordinates xdotool expects.
            Xdotool("mousemove " + (window.X + x) + " " + (window.Y + y));
        }

        private static void Xdotool(string arguments)
        {
            // WaitForExit blocks the game's Update until xdotool has sent the event.
            using (Process process = Process.Start("xdotool", arguments))
            {
                process.WaitForExit();
            }
        }
    }

    /// <summary>
    /// Through IClassFixture, xUnit builds one PlayedGame for this class, so the whole play-through
    /// happens once and every test reads the same results.
    /// </summary>
    public class PlayedGameTests : IClassFixture<PlayedGame>
    {
        private PlayedGame played;

        public PlayedGameTests(PlayedGame played)
        {
            this.played = played;
        }

        private string Seen(string step)
        {
            return (string)this.played.Seen[step];
        }

        [Fact]
        public void StartOpensTheTitleWithItsMenu()
        {
            Assert.Contains("IsTitleMode = True, IsPlaying = False", Seen("title"));
            Assert.Equal(new Color(150, 100, 50), this.played.Seen["logo"]);
        }

        [Fact]
        public void MouseClicksChooseMenuItemsAndSquares()
        {
            Assert.Contains("Configuration = True", Seen("challenge menu"));
            Assert.Contains("IsPlaying = True, IsChallengeMode = True, Level = 0, Walls = 0", Seen("challenge"));
            Assert.Contains("Walls = 1", Seen("wall"));
        }

        [Fact]
        public void TheQuestScreenStartsAClearedLevelAndNotALockedOne()
        {
            Assert.Contains("Quest = True", Seen("quest"));
            Assert.Contains("IsPlaying = False", Seen("locked level"));
            Assert.Contains("IsPlaying = True, IsChallengeMode = False, Level = 2", Seen("level 3"));
            // The page value is boxed, so the boxed int 1 is compared with it.
            Assert.Equal(1, this.played.Seen["next page"]);
        }

        [Fact]
        public void TheConfigurationScreenLocksBoardsByLevelsCleared()
        {
            Assert.Contains("Configuration = True", Seen("8x10 locked"));
            Assert.Contains("IsPlaying = False", Seen("8x10 locked"));
        }

        [Fact]
        public void BackLeavesAGameOrAScreenForTheTitleAndTheTitleForTheDesktop()
        {
            Assert.Contains("IsTitleMode = True, IsPlaying = False, IsChallengeMode = False", Seen("challenge back"));
            Assert.Contains("Quest = False", Seen("quest back"));
            Assert.Contains("IsTitleMode = True, IsPlaying = False", Seen("game back"));
            Assert.True(this.played.Exited);
        }

        [Fact]
        public void TheTrialsBuyButtonShowsTheStoresBoxAndBuysNothing()
        {
            Assert.Contains("Buy = True", Seen("buy"));
            Assert.Contains("[message box] Castle War: Would you like to buy the full game?", this.played.Console.ToString());
            Assert.DoesNotContain("[marketplace]", this.played.Console.ToString());
        }

        [Fact]
        public void TheGamesEventsPlayTheirSounds()
        {
            Assert.Contains("Played = start wallDeploy wallGenerate", Seen("wall"));
        }
    }
}
