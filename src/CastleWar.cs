/*
 * Runs the Castle War game loop on a 480 by 800 portrait screen. It loads textures, fonts and
 * sounds, builds a GameController from the "GameState" content asset, and ties the controller's
 * events to sound effects and typed instruction text. Each Update reads the back button and the
 * latest touch to drive the title menu, quest screen and configuration screen, then passes every
 * touch group to the controller and advances it with the game clock. Each Draw reads the
 * controller's state to paint either a menu background or the board, the reserve walls, the
 * pieces, the flying pieces and the winner text. Board cells become screen rectangles through one
 * GetPosition overload, which puts row 0 at the bottom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using GamerServicesDispatcher = Microsoft.Xna.Framework.GamerServices.GamerServicesDispatcher;
using Guide = Microsoft.Xna.Framework.GamerServices.Guide;
using Microsoft.Xna.Framework.GamerServices;

namespace CastleWar
{
    public class CastleWar : Game
    {
        private const string build = "v1.3";

        /// <summary>
        /// Menu text colour, also used for the build label, the checkbox highlight and, with lower
        /// alpha, the checkbox fill.
        /// </summary>
        private readonly Color MenuColor = new Color(255, 234, 26);

        /// <summary>
        /// Spacing in seconds passed to the SoundQueuer built in the constructor.
        /// </summary>
        private const double WallBreakInterval = 0.05;
        private const double KnightMoveTime = 1.0;
        private const double WallMoveTime = 0.25;
        private const double CursorIntervalSeconds = 0.15;

        static readonly Color Player1Color = new Color(0.7f, 1.0f, 0.7f);
		static readonly Color Player2Color = new Color(1, 0.7f, 0.7f);

		bool showAds = false;
        AdWrapper adWrapper;

        /// <summary>
        /// Board cell and screen position of the last touch that got past the input delay. Update
        /// sets them.
        /// </summary>
        int cursorX;
        int cursorY;
        float mouseX;
        float mouseY;

        Texture2D castleWar;
        Texture2D stars;
        Texture2D boardSquare;
        Texture2D menubackground;
        Texture2D copyright;
        Texture2D king1;
        Texture2D king2;
        Texture2D wall1;
        Texture2D wall2;
        Texture2D knight1;
        Texture2D knight2;
        Texture2D treasure;
        Texture2D bomb;
        Texture2D steak;
		Texture2D background;
        SpriteFont levelFont;
        SpriteFont menuFont;
        SpriteFont smallMenuFont;

        AutoText instruction;

        SoundEffect menuSound;
        SoundEffect textSound;
        SoundEffect placePieceSound;
        SoundEffect placeErrorSound;
        SoundEffect wallBreakSound;
        SoundEffect knightMoveSound;
        SoundEffect knightCollideSound;
        SoundEffect wallGenerateSound;
        SoundEffect wallDeploySound;
        SoundEffect win;
        SoundEffect lose;
        SoundEffect treasureSound;
        SoundEffect bombSound;
        SoundEffect start;
        GameController controller;
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        /// <summary>
        /// Back-button state from the previous frame, so holding Back or Escape acts only once
        /// until it is released.
        /// </summary>
        bool isBackPressed;
        /// <summary>
        /// Overlay flags. While either is set, Update sends touches to that screen and Draw shows
        /// it instead of the board. GetPosition for board cells throws while the quest screen is
        /// up.
        /// </summary>
        bool drawQuestScreen;
        bool drawConfiguration;

        TouchInfoCollection touchInfoCollection;

        CheckboxControl onePlayerQuest;
        CheckboxControl onePlayerChallenge;
        CheckboxControl twoPlayers;
        CheckboxControl continueButton;
        CheckboxControl buyButton;

        ConfigurationScreen configurationScreen;
        QuestScreen questScreen;

        /// <summary>
        /// Decides what the configuration screen starts when it is confirmed: a challenge when
        /// true, a two-player duel when false.
        /// </summary>
        bool challengePending;

		/// <summary>
		/// Game-clock time in seconds before which touches are ignored. It is pushed 0.5 s ahead
		/// after leaving a finished game or skipping instruction typing, so the same tap does not
		/// also press what appears next.
		/// </summary>
		double ignoreInputUntil;
        /// <summary>
        /// Total game seconds taken at the start of Update. DrawInstruction passes it to the typing
        /// text.
        /// </summary>
        double currentTime;
        /// <summary>
        /// Top-left of the build label: right-aligned at the top of the screen, or 80 pixels lower
        /// when ads show.
        /// </summary>
        Vector2 buildRect;
        SoundQueuer soundQueuer;

        /// <summary>
        /// Asks for a 480x800 back buffer. Every layout value in this class assumes that size: 480
        /// as the board width, 240 as the horizontal centre and 400 as the vertical centre. The
        /// trial flag is read once here and copied into the controller in LoadContent.
        /// </summary>
        public CastleWar()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 480;
            graphics.PreferredBackBufferHeight = 800;
            Content.RootDirectory = "Content";

            if (showAds)
            {
                adWrapper = new AdWrapper(this);
            }
            IsMouseVisible = true;
            IsTrial = GetTrialMode();
            soundQueuer = new SoundQueuer(WallBreakInterval, 3);
        }
        private bool GetTrialMode()
        {
            return Guide.IsTrialMode;
        }

        /// <summary>
        /// Width of one board cell: the 480-pixel screen width split across the board columns. For
        /// an 8-column board this is 60.0.
        /// </summary>
        private double PixelsPerSquare
        {
            get { return 480.0 / controller.BoardWidth; }
        }

        private double BoardHeightPixels
        {
            get { return PixelsPerSquare * controller.BoardHeight; }
        }

        /// <summary>
        /// Centres the board on y = 400. For example, 8 columns by 10 rows gives 60-pixel cells and
        /// 600 pixels of height, so BoardStart is 100 and BoardEnd is 700.
        /// </summary>
        private int BoardStart
        {
            get { return (int)(400.0 - BoardHeightPixels / 2); }
        }

        private int BoardEnd
        {
            get { return (int)(BoardStart + controller.BoardHeight * PixelsPerSquare); }
        }

        /// <summary>
        /// Disposes the controller before the base exit handling runs.
        /// </summary>
        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            controller.Dispose();
            base.OnExiting(sender, args);
        }

        /// <summary>
        /// An empty or null text clears the instruction; any other text replaces it with a new
        /// AutoText at (x, y). Each character it reveals plays textSound directly, without the
        /// sound queue.
        /// </summary>
        private void controller_OnInstructionChange(string image, int x, int y)
        {
            if (!String.IsNullOrEmpty(image))
            {
                instruction = new AutoText(image, menuFont, new Vector2(x, y), MenuColor, boardSquare);
                instruction.OnShowNewCharacter += new EventHandler(instruction_OnShowNewCharacter);
            }
            else
            {
                instruction = null;
            }
        }

        void instruction_OnShowNewCharacter(object sender, EventArgs e)
        {
            textSound.Play();
        }

        void controller_OnEnclosure(object sender, EventArgs e)
        {
            PlaySound(bombSound, "bomb");
        }

        void controller_OnStart(object sender, EventArgs e)
        {
            PlaySound(start, "start");
        }

        void controller_OnBombActivate(object sender, EventArgs e)
        {
            PlaySound(bombSound, "bomb");
        }

        void controller_OnCaptureTreasure(Owner owner)
        {
            PlaySound(treasureSound, "treasure");
        }

        void controller_OnNextLevel(object sender, EventArgs e)
        {
            PlaySound(win, "win");
        }

        void controller_OnGameOver(object sender, EventArgs e)
        {
            PlaySound(lose, "lose");
        }

        void controller_OnWallGenerate(object sender, EventArgs e)
        {
            PlaySound(wallGenerateSound, "wallGenerate");
        }

        void controller_OnKnightCollision(object sender, EventArgs e)
        {
            PlaySound(knightCollideSound, "knightCollide");
        }

        void controller_OnKnightMove(object sender, EventArgs e)
        {
            PlaySound(knightMoveSound, "knightMove");
        }

        void controller_OnPlacePiece(object sender, EventArgs e)
        {
            PlaySound(wallDeploySound, "wallDeploy");
        }

        void controller_OnPlaceError(object sender, EventArgs e)
        {
            PlaySound(placeErrorSound, "placeError");
        }

        /// <summary>
        /// Every controller-event sound comes through here. On the start screen it is dropped.
        /// Otherwise it is handed to soundQueuer, which Update advances each frame with the game
        /// clock. Menu and text sounds call Play directly and skip this path.
        /// </summary>
        void PlaySound(SoundEffect sound, string name)
        {
            if (!controller.IsStartScreen)
            {
                soundQueuer.PlaySound(sound, name);
            }
        }

        void controller_OnWallBreak(object sender, EventArgs e)
        {
            PlaySound(wallBreakSound, "wallbreak");
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            // The controller is built from the loaded game state. It gets BuyLevel10 as the
            // callback it runs to show the level-10 purchase prompt.
            GameStateManager gameState = Content.Load<GameStateManager>("GameState");
            controller = new GameController(gameState, () =>
            {
                BuyLevel10();
            });
            controller.IsTrial = IsTrial;
            // Built only after the controller exists, because it needs the board size. The cell
            // size here uses integer division, e.g. 480 / 8 = 60. controller_OnBoardSizeChange
            // rebuilds it with the same arguments.
            touchInfoCollection = new TouchInfoCollection(0, BoardStart,
                controller.BoardWidth, controller.BoardHeight, 480 / controller.BoardWidth, controller);

            controller.OnEnclosure += new EventHandler(controller_OnEnclosure);
            controller.OnPlacePiece += new EventHandler(controller_OnPlacePiece);
            controller.OnWallBreak += new EventHandler(controller_OnWallBreak);
            controller.OnKnightMove += new EventHandler(controller_OnKnightMove);
            controller.OnKnightCollision += new EventHandler(controller_OnKnightCollision);
            controller.OnWallGenerate += new EventHandler(controller_OnWallGenerate);
            controller.OnInstructionChange += new OnChangeInstructionDelegate(controller_OnInstructionChange);
            controller.OnGameOver += new EventHandler(controller_OnGameOver);
            controller.OnNextLevel += new EventHandler(controller_OnNextLevel);
            controller.OnCaptureTreasure += new OnCaptureTreasureDelegate(controller_OnCaptureTreasure);
            controller.OnBombActivate += new EventHandler(controller_OnBombActivate);
            controller.OnStart += new EventHandler(controller_OnStart);
            controller.OnBoardSizeChange += new EventHandler(controller_OnBoardSizeChange);
            controller.OnReward += new EventHandler(controller_OnReward);

            spriteBatch = new SpriteBatch(GraphicsDevice);

            boardSquare = Content.Load<Texture2D>("boardsquare");
            king1 = Content.Load<Texture2D>("king1");
            king2 = Content.Load<Texture2D>("king2");
            wall1 = Content.Load<Texture2D>("wall1");
            wall2 = Content.Load<Texture2D>("wall2");
            knight1 = Content.Load<Texture2D>("knight1");
            knight2 = Content.Load<Texture2D>("knight2");
            treasure = Content.Load<Texture2D>("treasure");
            bomb = Content.Load<Texture2D>("bomb");
            steak = Content.Load<Texture2D>("steak");
			background = Content.Load<Texture2D>("background");
            stars = Content.Load<Texture2D>("stars");
            castleWar = Content.Load<Texture2D>("castle_war");
            copyright = Content.Load<Texture2D>("copyright");
            menubackground = Content.Load<Texture2D>("menubackground");

            levelFont = Content.Load<SpriteFont>("levels");
            menuFont = Content.Load<SpriteFont>("menu");
            smallMenuFont = Content.Load<SpriteFont>("smallMenu");

            // Measures the build string so its right edge lines up with the viewport's right edge.
            Vector2 buildSize = smallMenuFont.MeasureString(build);
            buildRect = new Vector2(GraphicsDevice.Viewport.Width - buildSize.X,
                showAds ? 80 : 0);

            menuSound = Content.Load<SoundEffect>("menuSound");
            textSound = Content.Load<SoundEffect>("text");
            placePieceSound = Content.Load<SoundEffect>("placePiece");
            placeErrorSound = Content.Load<SoundEffect>("placeError");
            wallBreakSound = Content.Load<SoundEffect>("wallBreak");
            knightMoveSound = Content.Load<SoundEffect>("knightMove");
            knightCollideSound = Content.Load<SoundEffect>("clink");
            wallGenerateSound = Content.Load<SoundEffect>("wallgenerate");
            wallDeploySound = Content.Load<SoundEffect>("walldeploy");
            treasureSound = Content.Load<SoundEffect>("treasureSound");
            bombSound = Content.Load<SoundEffect>("bombSound");
            win = Content.Load<SoundEffect>("win");
            lose = Content.Load<SoundEffect>("lose");
            this.start = Content.Load<SoundEffect>("start");


            // Reset runs after every handler is attached and every sound is loaded, so any event
            // it raises reaches handlers whose sound fields are set.
            controller.Reset();


            if (showAds)
            {
                adWrapper.CreateAd(0, 0);
                adWrapper.CreateAd(0, 720);
            }

            // Menu buttons are centred at x = 240, stacked 100 pixels apart: quest 400, challenge
            // 500, duel 600, buy 700. With ads each moves up 20.
            int start = 400;
            int increments = 100;

            if (showAds)
            {
                start -= 20;
            }

            // Faint label colour (alpha 32) and a half-transparent yellow checkbox fill shared by
            // the title-menu buttons.
            Color textColor = new Color(255, 255, 255, 32);
            Color checkboxColor = new Color(MenuColor.R, MenuColor.G, MenuColor.B, (byte)127);

            onePlayerQuest = new CheckboxControl("One Player Quest", menuFont, textColor, checkboxColor, MenuColor, new Vector2(240, start),
                menubackground, null, new Vector2(2, 2), delegate { return false; });

            onePlayerChallenge = new CheckboxControl("One Player Challenge", menuFont, textColor, checkboxColor, MenuColor, new Vector2(240, start + increments),
                menubackground, null, new Vector2(2, 2), delegate { return false; });

            twoPlayers = new CheckboxControl("Two Player Duel", menuFont, textColor, checkboxColor, MenuColor, new Vector2(240, start + increments * 2),
                menubackground, null, new Vector2(2, 2), delegate { return false; });

            // Continue starts in the first menu slot, but DrawInstruction moves it 50 pixels below
            // the instruction text every frame it is drawn.
            continueButton = new CheckboxControl("CONTINUE", menuFont, new Color(255, 255, 255, 127),
                new Color(MenuColor.R, MenuColor.G, MenuColor.B, (byte)192), MenuColor, new Vector2(240, start),
                menubackground, null, new Vector2(2, 2), delegate { return false; });


            buyButton = new CheckboxControl("Buy Full Game", menuFont, textColor, checkboxColor, MenuColor, new Vector2(240, start + increments * 3),
                menubackground, null, new Vector2(2, 2), delegate { return false; });
            // Set once from the trial flag. Draw's per-frame Enabled reset does not touch this
            // button.
            buyButton.Enabled = CanBuy;

            configurationScreen = new ConfigurationScreen(Content, controller);
            questScreen = new QuestScreen(Content, controller);
        }

        void controller_OnReward(object sender, EventArgs e)
        {
            PlaySound(treasureSound, "treasure");
        }

        /// <summary>
        /// A new board size changes the cell size and BoardStart, so touches are mapped through a
        /// fresh collection.
        /// </summary>
        void controller_OnBoardSizeChange(object sender, EventArgs e)
        {
            touchInfoCollection = new TouchInfoCollection(0, BoardStart,
                controller.BoardWidth, controller.BoardHeight, 480 / controller.BoardWidth, controller);
        }

        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Order each frame: advance the sound queue, handle Back, read touches, drive menus and
        /// overlays, feed the touch groups to the controller, then update the controller with total
        /// game seconds.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            currentTime = gameTime.TotalGameTime.TotalSeconds;
            soundQueuer.Update(currentTime);
            KeyboardState keyboardState = Keyboard.GetState();
            GamePadState gamepadState = GamePad.GetState(PlayerIndex.One);
            bool backPressed = gamepadState.Buttons.Back == ButtonState.Pressed || keyboardState.IsKeyDown(Keys.Escape);

            // Back closes one layer per press, in this order: a running game resets, the quest
            // screen closes, the configuration screen closes, a non-title screen resets. Only on
            // the title screen does it exit the game.
            if (backPressed)
            {
                if (!isBackPressed)
                {
                    if (controller.IsPlaying)
                    {
                        menuSound.Play();
                        controller.Reset();
                    }
                    else if (drawQuestScreen)
                    {
                        menuSound.Play();
                        drawQuestScreen = false;
                    }
                    else if (drawConfiguration)
                    {
                        menuSound.Play();
                        drawConfiguration = false;
                    }
                    else if (!controller.IsTitleMode)
                    {
                        menuSound.Play();
                        controller.Reset();
                    }
                    else
                    {
                        Exit();
                    }

                    isBackPressed = true;
                }
            }
            else
            {
                isBackPressed = false;
            }

            touchInfoCollection.Update();

            // Takes the previous frame's checked state and then clears every button. A button ends
            // the frame checked only if the current touch is on it, and the saved value lets the
            // menu sound play only on the first frame a finger moves onto a button.
            bool selectedOnePlayerQuest = onePlayerQuest.IsChecked;
            bool selectedOnePlayerChallenge = onePlayerChallenge.IsChecked;
            bool selectedTwoPlayers = twoPlayers.IsChecked;
            bool selectedContinue = continueButton.IsChecked;
            bool selectedBuy = buyButton.IsChecked;

            onePlayerQuest.IsChecked = false;
            onePlayerChallenge.IsChecked = false;
            twoPlayers.IsChecked = false;
            continueButton.IsChecked = false;
            buyButton.IsChecked = false;

            if (touchInfoCollection.Last != null)
            {
                ITouchInfo last = touchInfoCollection.Last;

                TimeSpan touchTime = gameTime.TotalGameTime;

                // Touches before ignoreInputUntil are dropped completely: the cursor is not moved
                // and no screen reacts.
                if (touchTime.TotalSeconds > ignoreInputUntil)
                {
                    cursorX = last.X;
                    cursorY = last.Y;
                    mouseX = last.ScreenPosition.X;
                    mouseY = last.ScreenPosition.Y;

                    // The quest screen follows the finger. Lifting the finger while a level is
                    // selected starts that level and closes the overlay.
                    if (drawQuestScreen)
                    {
                        questScreen.Select(last.ScreenPosition);
                        if (last.State == TouchState.Released && questScreen.IsConfigured)
                        {
                            controller.StartPlayerOneLevel(questScreen.Level);

                            drawQuestScreen = false;
                        }
                    }
                    else if (drawConfiguration)
                    {
                        configurationScreen.Select(last.ScreenPosition);
                        if (last.State == TouchState.Released && configurationScreen.IsConfigured)
                        {
                            // Turns the chosen speed into the value the controller takes: speed 1
                            // gives 0, speed 3 gives 40. The chosen board width goes along with
                            // it.
                            if (challengePending)
                            {
                                controller.ChallengeClick((configurationScreen.Speed - 1) * 20, configurationScreen.BoardWidth);
                            }
                            else
                            {
                                controller.PlayerTwoClick((configurationScreen.Speed - 1) * 20, configurationScreen.BoardWidth);
                            }

                            drawConfiguration = false;
                        }
                    }
                    else if (!controller.IsPlaying)
                    {
                        // Outside play and off the title screen (for example, after a game ends),
                        // any touch returns to the title and starts the 0.5 s input delay.
                        if (!controller.IsTitleMode)
                        {
                            controller.Reset();
                            menuSound.Play();
                            ignoreInputUntil = gameTime.TotalGameTime.TotalSeconds + 0.5;
                        }
                        else if (onePlayerQuest.IsClicked(last.ScreenPosition))
                        {
                            if (!selectedOnePlayerQuest)
                            {
                                menuSound.Play();
                            }
                            onePlayerQuest.IsChecked = true;

                            if (last.State == TouchState.Released)
                            {
                                // With no levels cleared there is nothing to pick, so level 0
                                // starts at once. Otherwise the quest screen opens to choose a
                                // level.
                                if (controller.LevelsCleared == 0)
                                {
                                    controller.StartPlayerOneLevel(0);
                                }
                                else
                                {
                                    questScreen.Reset();
                                    drawQuestScreen = true;
                                }
                            }
                        }
                        else if (onePlayerChallenge.IsClicked(last.ScreenPosition))
                        {
                            if (!selectedOnePlayerChallenge)
                            {
                                menuSound.Play();
                            }
                            onePlayerChallenge.IsChecked = true;

                            if (last.State == TouchState.Released)
                            {
                                // Challenge and duel share the configuration screen: challenge
                                // opens it on "level", duel on "speed". challengePending records
                                // which one to start on confirm.
                                drawConfiguration = true;
                                configurationScreen.Reset("level");
                                challengePending = true;
                            }
                        }
                        else if (twoPlayers.IsClicked(last.ScreenPosition))
                        {
                            if (!selectedTwoPlayers)
                            {
                                menuSound.Play();
                            }
                            twoPlayers.IsChecked = true;

                            if (last.State == TouchState.Released)
                            {
                                drawConfiguration = true;
                                configurationScreen.Reset("speed");
                                challengePending = false;
                            }
                        }
                        else if (buyButton.IsClicked(last.ScreenPosition))
                        {
                            if (!selectedBuy)
                            {
                                menuSound.Play();
                            }
                            buyButton.IsChecked = true;

                            if (last.State == TouchState.Released)
                            {
                                BuyGame();
                            }
                        }
                    }
                    else if (continueButton.IsClicked(last.ScreenPosition))
                    {
                        if (!selectedContinue)
                        {
                            menuSound.Play();
                        }
                        continueButton.IsChecked = true;

                        if (last.State == TouchState.Released)
                        {
                            controller.ContinueButton = true;
                        }
                    }
                    else if (instruction != null)
                    {
                        // A tap during play shows the whole instruction at once. The click sounds
                        // only if typing was still in progress.
                        if (!instruction.IsDoneTyping)
                        {
                            menuSound.Play();
                        }
                        instruction.IsDoneTyping = true;
                        ignoreInputUntil = gameTime.TotalGameTime.TotalSeconds + 0.5;
                    }
                }
            }
            else
            {
                // With no touch, the quest screen's highlight is cleared so nothing stays selected
                // after the finger lifts.
                questScreen.Unselect();
            }

            // Each touch group goes to the controller. When there are none, it gets a null so it
            // also sees frames with no touch.
            bool validTouch = false;

            foreach (TouchStateGroup tsg in touchInfoCollection.TouchStateGroups)
            {
                validTouch = true;
                controller.ProcessTouchState(tsg);
            }

            if (!validTouch)
            {
                controller.ProcessTouchState(null);
            }

            controller.Update(gameTime.TotalGameTime.TotalSeconds);

            base.Update(gameTime);
        }

        /// <summary>
        /// Taken from Guide.IsTrialMode once, in the constructor. CanBuy offers buying only while
        /// this is true.
        /// </summary>
        private bool IsTrial { get; set; }

        private bool CanBuy
        {
            get { return IsTrial; }
        }

        /// <summary>
        /// Runs through the controller's callback at level 10. The yes/no prompt passes state 0, so
        /// ProcessBuyBoxResult opens the marketplace when the first button, "yes", is chosen. Any
        /// InvalidOperationException from the Guide call is swallowed, so the game keeps running
        /// with no dialog.
        /// </summary>
        private void BuyLevel10()
        {
            try
            {
                if (!CanBuy)
                {
                    Guide.BeginShowMessageBox("Castle War",
                        "Congratulations! You have reached level 10! Please purchase the full game to play more levels.",
                        new string[] { "ok" }, 0, MessageBoxIcon.None, ProcessBuyBoxResult, 1);
                }
                else
                {
                    Guide.BeginShowMessageBox("Castle War",
                        "Congratulations! You have reached level 10! This is as far as you can go on the trial. Would you like to purchase the full game?",
                        new string[] { "yes", "no" }, 0, MessageBoxIcon.None, ProcessBuyBoxResult, 0);
                }
            }
            catch (InvalidOperationException) { }
        }

        /// <summary>
        /// Same prompt flow as the level-10 offer: state 0 means "yes" opens the marketplace, and
        /// an InvalidOperationException just skips the dialog.
        /// </summary>
        private void BuyGame()
        {
            try
            {
                Guide.BeginShowMessageBox("Castle War",
                    "Would you like to buy the full game?",
                    new string[] { "yes", "no" }, 0, MessageBoxIcon.None, ProcessBuyBoxResult, 0);
            }
            catch (InvalidOperationException) { }
        }

        /// <summary>
        /// Compares the pressed button index with the index stored as the async state when the box
        /// was opened. A dismissed box returns null and never opens the marketplace.
        /// </summary>
        void ProcessBuyBoxResult(IAsyncResult result)
        {
            int? dialogResult = Guide.EndShowMessageBox(result);

            if (dialogResult == ((int)result.AsyncState) && dialogResult != null)
            {
                Guide.ShowMarketplace(PlayerIndex.One);
            }
        }

        /// <summary>
        /// Draw order sets the layering. An overlay screen replaces everything else. Otherwise the
        /// title or the game is drawn first, with the flying destroyed pieces and the winner text
        /// on top.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            // Enabled is worked out again each frame: cleared here, then set only for the buttons
            // actually shown. The title buttons are set in the title branch and Continue in
            // DrawInstruction.
            onePlayerQuest.Enabled = false;
            onePlayerChallenge.Enabled = false;
            twoPlayers.Enabled = false;
            continueButton.Enabled = false;

            if (drawQuestScreen)
            {
                DrawBackgroundScreen(gameTime.TotalGameTime.TotalSeconds);
                questScreen.Draw(spriteBatch);
            }
            else if (drawConfiguration)
            {
                DrawBackgroundScreen(gameTime.TotalGameTime.TotalSeconds);
                configurationScreen.Draw(spriteBatch);
            }
            else
            {
                if (controller.IsTitleMode)
                {
                    onePlayerQuest.Enabled = true;
                    onePlayerChallenge.Enabled = true;
                    twoPlayers.Enabled = true;
                    DrawBackgroundScreen(gameTime.TotalGameTime.TotalSeconds);
                    DrawCastleWar();
                    DrawPlayerStart();
                }
                else
                {
                    DrawPlayer1Area();
					
					
                    // Challenge mode has no second player, so player two's reserve row is not
                    // drawn.
                    if (!controller.IsChallengeMode)
                    {
                        DrawPlayer2Area();
                    }

                    DrawBoard(gameTime.TotalGameTime.TotalSeconds);

                    // While the level banner shows, the instruction is hidden.
                    if (!controller.DisplayLevel)
                    {
                        DrawInstruction();
                    }

                    DrawCurrentLevel();

                }

                DrawDestroyedPieces();
                DrawWinner();
            }

            base.Draw(gameTime);
        }

        private void DrawDestroyedPieces()
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            foreach (GamePiece piece in controller.RemovedItems)
            {
                DrawDestroyedPiece(piece);
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Each destroyed piece spins and drifts as DestructionRatio rises. Its angle is 5π·ratio
        /// (2.5 turns at 1), its offset is DestructionOffset·ratio·2000, and its alpha is 1 −
        /// ratio². SpriteBatch rotates about the top-left of the rectangle, so the rotated
        /// half-size is taken away to keep the spin centred. At ratio 0.5 the angle is 2.5π and
        /// alpha is 0.75.
        /// </summary>
        private void DrawDestroyedPiece(GamePiece piece)
        {
            Rectangle baseRectangle = GetPosition(piece.X, piece.Y, piece);

            float angle = (float)(Math.PI * 5 * piece.DestructionRatio);

            Vector2 pieceCenter = new Vector2(baseRectangle.Width / 2, baseRectangle.Height / 2);

            baseRectangle.X += (int)(pieceCenter.X + (piece.DestructionOffset.X * piece.DestructionRatio * 2000));
            baseRectangle.Y += (int)(pieceCenter.Y + (piece.DestructionOffset.Y * piece.DestructionRatio * 2000));

            Matrix matrix = Matrix.CreateRotationZ(angle);
            pieceCenter = Vector2.Transform(pieceCenter, matrix);

            baseRectangle.X -= (int)pieceCenter.X;
            baseRectangle.Y -= (int)pieceCenter.Y;

            DrawPiece(piece, baseRectangle, new Color(1f, 1f, 1f, (float)(1 - (piece.DestructionRatio * piece.DestructionRatio))), angle);
        }

        private void DrawBackgroundScreen(double gameTime)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            spriteBatch.Draw(stars, new Rectangle(0, 0, stars.Width, stars.Height), Color.White);
            DrawStarsOverlay(gameTime);
            spriteBatch.Draw(background, new Rectangle(0, GraphicsDevice.Viewport.Height - background.Height, background.Width, background.Height), Color.White);

            int adHeight = 0;
            if (showAds)
            {
                adHeight = 80;
            }
            spriteBatch.DrawString(smallMenuFont, build, buildRect, MenuColor);
            spriteBatch.Draw(copyright, new Rectangle(GraphicsDevice.Viewport.Width / 2 - copyright.Width / 2, GraphicsDevice.Viewport.Height - copyright.Height - adHeight - 4, copyright.Width, copyright.Height), Color.White);


            spriteBatch.End();
        }

        private void DrawStarsOverlay(double gameTime)
        {
            // Covers the stars with a grid of 25-pixel black squares whose alpha ripples. The
            // factor swings between 0.5 and 1.0. Each cell's phase comes from its position, and
            // its alpha stays between about 0.007 and 0.673, so no cell is ever fully dark.
            float factor = (float)(Math.Sin(gameTime * 2) / 4 + 0.75);

            for (int x = 0; x < 480; x += 25)
            {
                for (int y = 0; y < stars.Height; y += 25)
                {
                    float phase = (float)Math.Sin(x / 48.0 + y / 80.0);
                    float alpha = (float)((Math.Sin(gameTime * 5 + phase * 5 * factor) / 3) + .34);

                    spriteBatch.Draw(boardSquare, new Rectangle(x, y, 25, 25), new Color(0, 0, 0, alpha));
                }
            }
        }

        /// <summary>
        /// Draws the title logo centred horizontally with its top at y = 150.
        /// </summary>
        private void DrawCastleWar()
        {
            int width = GraphicsDevice.Viewport.Width;

            int imageWidth = castleWar.Width;
            int imageHeight = castleWar.Height;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            spriteBatch.Draw(castleWar, new Rectangle(width / 2 - imageWidth / 2, 150, imageWidth, imageHeight), Color.White);
            spriteBatch.End();
        }

        private void DrawInstruction()
        {
            if (instruction != null)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                // When Continue is shown, the text gets a 100-pixel height offset to make room for
                // the button placed 50 pixels below it.
                if (controller.ShowContinueButton)
                {
                    instruction.HeightOffset = 100;
                }
                else
                {
                    instruction.HeightOffset = 0;
                }
                instruction.Draw(spriteBatch, currentTime);

                // Continue only appears and responds after typing has finished and the controller
                // asks for it.
                continueButton.Enabled = instruction.IsDoneTyping && controller.ShowContinueButton;

                continueButton.Center = new Vector2(240, instruction.Y + 50);

                continueButton.Draw(spriteBatch);

                spriteBatch.End();
            }
        }

        private void DrawCurrentLevel()
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            if (controller.DisplayLevel)
            {
                string message;
                if (controller.IsChallengeMode)
                {
                    message = "Challenge!";
                }
                else
                {
                    // The level is counted from zero inside and shown from one, so level 0 reads
                    // "Level 1".
                    int currentLevel = controller.Level + 1;
                    message = "Level " + currentLevel;
                }
                Vector2 size = levelFont.MeasureString(message);

                // Centred on the screen in green. Its alpha follows StartRatio, so the banner
                // fades as the level starts.
                TextControl.DrawShadowedText(message, new Vector2(GraphicsDevice.Viewport.Width / 2 - size.X / 2, GraphicsDevice.Viewport.Height / 2 - size.Y / 2),
                    new Color(0.2f, 0.8f, 0.2f, (float)controller.StartRatio), SpriteEffects.None, spriteBatch, levelFont, new Vector2(2, 2));
            }

            spriteBatch.End();
        }

        private void DrawPlayerStart()
        {
            if (controller.RenderPlayerStart)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

                onePlayerQuest.Draw(spriteBatch);
                onePlayerChallenge.Draw(spriteBatch);
                twoPlayers.Draw(spriteBatch);
                buyButton.Draw(spriteBatch);

                spriteBatch.End();
            }
        }

        /// <summary>
        /// Player one's reserve walls run left to right along the bottom row. Walls still on their
        /// way slide from the right-most slot to the next free slot. With 60-pixel cells and 3
        /// ready walls, the ready ones sit at 0, 60 and 120, and arriving ones move from 420 to 180
        /// as Interpolation goes from 0 to 1.
        /// </summary>
        private void DrawPlayer1Area()
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            int pixelsPerSquare = (int)PixelsPerSquare;
            int oldX = GraphicsDevice.Viewport.Width - pixelsPerSquare;
            int newX = controller.Player1Ready.Count * pixelsPerSquare;

            int y;
            if (showAds)
            {
                y = BoardEnd;
            }
            else
            {
                y = 800 - pixelsPerSquare;
            }

            for (int i = 0; i < controller.Player1SemiReady.Count; i++)
            {
                spriteBatch.Draw(wall1, new Rectangle((int)Lerp(oldX, newX, controller.Player1SemiReady[i].Interpolation), y, pixelsPerSquare, pixelsPerSquare), Color.White);
            }

            for (int i = 0; i < controller.Player1Ready.Count; i++)
            {
                spriteBatch.Draw(wall1, new Rectangle(i * pixelsPerSquare,
                    y, pixelsPerSquare, pixelsPerSquare), Color.White);
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Player two's row mirrors player one's at the top: ready walls fill from the right edge
        /// leftward, and arriving walls slide from x = 0 to the next free slot. With 60-pixel cells
        /// and 2 ready walls, those sit at 420 and 360 and arriving ones end at 300.
        /// </summary>
        private void DrawPlayer2Area()
        {
		
		
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            int pixelsPerSquare = (int)PixelsPerSquare;

            int y;

            if (showAds)
            {
                y = BoardStart - pixelsPerSquare;
            }
            else
            {
                y = 0;
            }

            int start = GraphicsDevice.Viewport.Width - controller.Player2Ready.Count * pixelsPerSquare - pixelsPerSquare;

            for (int i = 0; i < controller.Player2SemiReady.Count; i++)
            {
                spriteBatch.Draw(wall2, new Rectangle((int)Lerp(0, start, controller.Player2SemiReady[i].Interpolation), y, pixelsPerSquare, pixelsPerSquare), Color.White);
            }

            for (int i = 0; i < controller.Player2Ready.Count; i++)
            {
                spriteBatch.Draw(wall2, new Rectangle(GraphicsDevice.Viewport.Width - ((i + 1) * pixelsPerSquare),
                    y, pixelsPerSquare, pixelsPerSquare), Color.White);
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Picks three checkerboard colours for a cell: neutral, red and green, darker when x and y
        /// have the same parity. Cells that must be placed on pulse toward a lighter neutral. In
        /// winner mode, the losing side's cells flash toward white.
        /// </summary>
        private void GetBackgroundColor(int x, int y, out Color boardColor, out Color redColor, out Color greenColor)
        {
            bool isXOdd = x % 2 == 1;
            bool isYOdd = y % 2 == 1;

            if (isXOdd == isYOdd)
            {
                boardColor = new Color(104, 150, 81);
                redColor = new Color(164, 0, 0);
                greenColor = new Color(0, 164, 0);
            }
            else
            {
                boardColor = new Color(130, 187, 101);
                redColor = new Color(197, 32, 32);
                greenColor = new Color(32, 197, 32);
            }

            if (controller.IsRequiredPlacement(x, y))
            {
                // Pulses between 0 and 1 as WinnerRatio moves. It blends the cell halfway toward a
                // colour brightened by 127 per channel.
                float requiredWave = (float)(Math.Sin(controller.WinnerRatio * Math.PI * 15) / 2 + 0.5);
                boardColor = Color.Lerp(boardColor, GetHighlight(boardColor, 0.5f), requiredWave);
            }

            if (controller.IsWinnerMode)
            {
                bool pieceToLight = false;

                // The cells that flash belong to the player who did not win.
                if (controller.Winner == Owner.PlayerOne)
                {
                    pieceToLight = controller.IsPlayer2(x, y);
                }
                else
                {
                    pieceToLight = controller.IsPlayer1(x, y);
                }

                if (pieceToLight)
                {
                    float colorWave = (float)(Math.Sin(controller.WinnerRatio * Math.PI * 100) / 2 + 0.5);
                    redColor = Color.Lerp(redColor, Color.White, colorWave);
                    greenColor = Color.Lerp(greenColor, Color.White, colorWave);
                }
            }
        }

        /// <summary>
        /// Only in winner mode, and not on the start screen. Green shows for player one and red for
        /// player two, fading in with WinnerRatio.
        /// </summary>
        private void DrawWinner()
        {
            if (controller.IsWinnerMode && controller.Mode != GameMode.StartScreen)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

                Color fontColor;
                string winnerString;
                if (controller.Winner == Owner.PlayerOne)
                {
                    fontColor = new Color(0.2f, 0.8f, 0.2f, (float)controller.WinnerRatio);
                    winnerString = "1";
                }
                else
                {
                    fontColor = new Color(0.8f, 0.2f, 0.2f, (float)controller.WinnerRatio);
                    winnerString = "2";
                }

                string winnerText = String.Format("Player {0} Wins!", winnerString);
                Vector2 stringSize = levelFont.MeasureString(winnerText);

                Vector2 boardCenter = new Vector2(240, 400);
                boardCenter -= stringSize / 2;

                // One player sees the text once, centred. Otherwise it is drawn 150 pixels below
                // centre and again 150 above, flipped both ways, so each player reads it from
                // their own side of the device.
                if (controller.Mode == GameMode.Start1Player)
                {
                    TextControl.DrawShadowedText(winnerText, boardCenter,
                       fontColor, SpriteEffects.None, spriteBatch, levelFont, new Vector2(2, 2));
                }
                else
                {
                    TextControl.DrawShadowedText(winnerText, new Vector2(boardCenter.X, boardCenter.Y + 150),
                       fontColor, SpriteEffects.None, spriteBatch, levelFont, new Vector2(2, 2));


                    TextControl.DrawShadowedText(winnerText, new Vector2(boardCenter.X, boardCenter.Y - 150),
                       fontColor, SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically, spriteBatch, levelFont, new Vector2(2, 2));
                }

                spriteBatch.End();
            }
        }

        /// <summary>
        /// Layers from bottom to top: cell backgrounds, kings, walls, treasures, skulls, steaks,
        /// blinking queued-wall markers, then knights.
        /// </summary>
        private void DrawBoard(double time)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            for (int x = 0; x < controller.Width; x++)
            {
                for (int y = 0; y < controller.Height; y++)
                {
                    Rectangle position = GetPosition(x, y);
                    DrawBackgroundSquare(x, y, position);
                }
            }

            foreach (GamePiece king in controller.GetPieces<King>())
            {
                Rectangle position = GetPosition(king.X, king.Y, king1);
                DrawPiece(king, position, Color.White);
            }

            foreach (GamePiece wall in controller.GetPieces<Wall>())
            {
                // Walls slide from their previous cell to their current one as Interpolation moves
                // from 0 to 1. Lerp clamps the factor.
                Rectangle newPosition = GetPosition(wall.X, wall.Y);
                Rectangle oldPosition = GetPosition(wall.PreviousX, wall.PreviousY);

                newPosition = Lerp(oldPosition, newPosition, wall.Interpolation);
                DrawPiece(wall, newPosition, Color.White);
            }

            foreach (GamePiece treasure in controller.GetPieces<Treasure>())
            {
                DrawPiece(treasure, GetPosition(treasure.X, treasure.Y, this.treasure), Color.White);
            }

            foreach (GamePiece skull in controller.GetPieces<Skull>())
            {
                DrawPiece(skull, GetPosition(skull.X, skull.Y, bomb), Color.White);
            }

            foreach (GamePiece steak in controller.GetPieces<Steak>())
            {
                DrawPiece(steak, GetPosition(steak.X, steak.Y, this.steak), Color.White);
            }

            for (int x = 0; x < controller.Width; x++)
            {
                for (int y = 0; y < controller.Height; y++)
                {
                    Rectangle position = GetPosition(x, y);
                    Owner queued = controller.GetQueueOwner(x, y);

                    if (queued != Owner.None)
                    {
                        Color color = Color.LightBlue;
                        // The marker's alpha follows (sin(10t) + 1) / 2 · 255, so it blinks about
                        // 1.6 times a second between clear and solid.
                        color.A = (byte)((Math.Sin(time * 10) + 1) * 0.5 * 255);
                        if (queued == Owner.PlayerOne)
                        {
                            DrawPiece(wall1, position, color, 0);
                        }
                        else
                        {
                            DrawPiece(wall2, position, color, 0);
                        }
                    }
                }
            }

            //Draw entities last
            Dictionary<int, int> positions = new Dictionary<int, int>();

            foreach (GamePiece knight in controller.GetPieces<Knight>())
            {
                // A unique key for each cell as long as y stays below Height: at Height 10, cell
                // (3, 4) gives 34. It counts the knights already drawn in that cell.
                int hash = knight.X * controller.Height + knight.Y;
                int numAtPosition;

                if (!positions.TryGetValue(hash, out numAtPosition))
                {
                    numAtPosition = 0;
                }
                positions[hash] = numAtPosition + 1;

                Rectangle newPosition;
                if (knight.Owner == Owner.PlayerOne)
                {
                    newPosition = GetPosition(knight.X, knight.Y, knight1);

                    // Int32.MinValue means the knight has no previous cell, so it is drawn in its
                    // current cell with no slide.
                    if (knight.PreviousX != Int32.MinValue)
                    {
                        Rectangle oldPosition = GetPosition(knight.PreviousX, knight.PreviousY, knight1);
                        newPosition = Lerp(oldPosition, newPosition, knight.Interpolation);
                    }

                    // Each further knight in one cell is nudged 2 pixels across and 1 down, so a
                    // stack stays visible. Player two's knights are nudged the opposite way.
                    newPosition.X += numAtPosition * 2;
                    newPosition.Y += numAtPosition;
                }
                else
                {
                    newPosition = GetPosition(knight.X, knight.Y, knight2);

                    if (knight.PreviousX != Int32.MinValue)
                    {
                        Rectangle oldPosition = GetPosition(knight.PreviousX, knight.PreviousY, knight2);
                        newPosition = Lerp(oldPosition, newPosition, knight.Interpolation);
                    }

                    newPosition.X -= numAtPosition * 2;
                    newPosition.Y -= numAtPosition;
                }

                DrawPiece(knight, newPosition, Color.White);
            }
            spriteBatch.End();
        }

        /// <summary>
        /// Moves only the position. Width and height come from the current rectangle. The factor is
        /// clamped so it never overshoots either end.
        /// </summary>
        private Rectangle Lerp(Rectangle oldPosition, Rectangle currentPosition, double s)
        {
            s = Clamp(s);
            return new Rectangle((int)Lerp(oldPosition.X, currentPosition.X, s),
                (int)Lerp(oldPosition.Y, currentPosition.Y, s), currentPosition.Width, currentPosition.Height);
        }

        private double Clamp(double x)
        {
            if (x < 0)
            {
                return 0;
            }
            if (x > 1)
            {
                return 1;
            }
            return x;
        }

        /// <summary>
        /// Unclamped: an s outside 0 to 1 extrapolates past a or b. The reserve-row slides call
        /// this form directly.
        /// </summary>
        private double Lerp(double a, double b, double s)
        {
            return (1 - s) * a + b * s;
        }

        /// <summary>
        /// Sizes a piece by the texture that draws it. Walls fill the whole cell. Kings are always
        /// sized by king1. Any other piece type throws ArgumentException.
        /// </summary>
        private Rectangle GetPosition(int x, int y, GamePiece reference)
        {
            if (reference is Wall)
            {
                return GetPosition(x, y);
            }
            else if (reference is Knight)
            {
                if (reference.Owner == Owner.PlayerOne)
                {
                    return GetPosition(x, y, knight1);
                }
                return GetPosition(x, y, knight2);
            }
            else if (reference is Treasure)
            {
                return GetPosition(x, y, treasure);
            }
            else if (reference is Skull)
            {
                return GetPosition(x, y, bomb);
            }
            else if (reference is Steak)
            {
                return GetPosition(x, y, steak);
            }
            else if (reference is King)
            {
                return GetPosition(x, y, king1);
            }

            throw new ArgumentException("unknown piece");
        }

        /// <summary>
        /// A texture larger than its cell is scaled, keeping its shape, to 80% of the cell, and the
        /// result is centred in the cell. Example: a 100x80 texture in a 61-pixel cell scales by
        /// 0.488 to 48x39. Smaller textures keep their own size.
        /// </summary>
        private Rectangle GetPosition(int x, int y, Texture2D reference)
        {
            Rectangle baseRectangle = GetPosition(x, y);

            int width = reference.Width;
            int height = reference.Height;

            if (width > baseRectangle.Width)
            {
                double multiplier = 0.8 * baseRectangle.Width / width;

                width = (int)(width * multiplier);
                height = (int)(height * multiplier);
            }

            if (height > baseRectangle.Height)
            {
                double multiplier = 0.8 * baseRectangle.Height / height;

                height = (int)(height * multiplier);
                width = (int)(width * multiplier);
            }

            return new Rectangle(baseRectangle.Center.X - width / 2, baseRectangle.Center.Y - height / 2, width, height);
        }

        /// <summary>
        /// Throws while the quest screen is shown. The board is laid out across the full 480-pixel
        /// width, starting at BoardStart.
        /// </summary>
        private Rectangle GetPosition(int x, int y)
        {
            if (drawQuestScreen)
            {
                throw new InvalidOperationException();
            }

            return GetPosition(x, y, controller.BoardHeight, controller.BoardWidth, 0, BoardStart, 480);
        }

        /// <summary>
        /// Row 0 is drawn at the bottom. Rows are spaced by the column count, so cells stay square.
        /// Width 8 by height 10 from BoardStart 100: cell (0, 0) maps to mirrored row 9 with top
        /// 640; cell (0, 9) maps to row 0 with top 100. The +1 on the size makes neighbouring cells
        /// overlap by one pixel.
        /// </summary>
        private Rectangle GetPosition(int x, int y, int numHeightDivisions, int numWidthDivisions, int xStart, int yStart, int boardWidth)
        {
            //mirror y, to match array.
            y = numHeightDivisions - (y + 1);

            double x1 = ((double)x / numWidthDivisions) * boardWidth + xStart;
            double x2 = ((((double)x + 1) / numWidthDivisions) * boardWidth) + xStart;
            double y1 = (((double)y - 1) / numWidthDivisions) * boardWidth + yStart;
            double y2 = (((double)y) / numWidthDivisions) * boardWidth + yStart;

            return new Rectangle((int)x1, (int)y2, (int)(x2 - x1 + 1), (int)(y2 - y1 + 1));
        }

        /// <summary>
        /// Rotates about the rectangle's top-left corner. A null texture draws nothing.
        /// </summary>
        private void DrawPiece(Texture2D pieceToDraw, Rectangle position, Color color, float rotation)
        {
            if (pieceToDraw != null)
            {
                spriteBatch.Draw(pieceToDraw, position, null, color, rotation, Vector2.Zero, SpriteEffects.None, 0f);
            }
        }

        private void DrawPiece(GamePiece gamePiece, Rectangle position, Color color)
        {
            DrawPiece(gamePiece, position, color, 0f);
        }

        /// <summary>
        /// Chooses the texture by piece type and owner. Types not listed here leave the texture
        /// null, so nothing is drawn.
        /// </summary>
        private void DrawPiece(GamePiece gamePiece, Rectangle position, Color color, float rotation)
        {
            Texture2D pieceToDraw = null;

            if (gamePiece is King)
            {
                if (gamePiece.Owner == Owner.PlayerOne)
                {
                    pieceToDraw = king1;
                }
                else
                {
                    pieceToDraw = king2;
                }
            }
            else if (gamePiece is Treasure)
            {
                pieceToDraw = treasure;
            }
            else if (gamePiece is Skull)
            {
                pieceToDraw = bomb;
            }
            else if (gamePiece is Steak)
            {
                pieceToDraw = steak;
            }
            else if (gamePiece is Wall)
            {
                if (gamePiece.Owner == Owner.PlayerOne)
                {
                    pieceToDraw = wall1;
                }
                else
                {
                    pieceToDraw = wall2;
                }
            }
            else if (gamePiece is Knight)
            {
                if (gamePiece.Owner == Owner.PlayerOne)
                {
                    pieceToDraw = knight1;
                }
                else
                {
                    pieceToDraw = knight2;
                }
            }

            DrawPiece(pieceToDraw, position, color, rotation);
        }

        /// <summary>
        /// A cell enclosed by or belonging to a player takes that player's colour: green for one,
        /// red for two. Player one is checked first. Outside the level banner, a growing bar shows
        /// the cell's generation progress, brightened by 63 per channel.
        /// </summary>
        private void DrawBackgroundSquare(int x, int y, Rectangle position)
        {
            Color boardColor;
            Color redColor;
            Color greenColor;
            GetBackgroundColor(x, y, out boardColor, out redColor, out greenColor);

            bool drawAll = controller.DisplayLevel;

            if (controller.IsEnclosed(x, y, Owner.PlayerOne) || controller.IsPlayer1(x, y))
            {
                spriteBatch.Draw(boardSquare, position, greenColor);

                if (!drawAll)
                {
                    double p1Interval = controller.GetGenerationInterval1(x, y);

                    if (p1Interval > 0)
                    {
                        DrawGenerationInterval(p1Interval, position, GetHighlight(greenColor, 0.25f), false);
                    }
                }
            }
            else if (controller.IsEnclosed(x, y, Owner.PlayerTwo) || controller.IsPlayer2(x, y))
            {
                spriteBatch.Draw(boardSquare, position, redColor);

                if (!drawAll)
                {
                    double p2Interval = controller.GetGenerationInterval2(x, y);

                    if (p2Interval > 0)
                    {
                        DrawGenerationInterval(p2Interval, position, GetHighlight(redColor, 0.25f), true);
                    }
                }
            }
            else
            {
                spriteBatch.Draw(boardSquare, position, boardColor);
            }
        }

        /// <summary>
        /// Adds the same amount to each channel, capped at 255. With 0.25 it adds 63, so (0, 164,
        /// 0) becomes (63, 227, 63). Alpha is kept.
        /// </summary>
        private Color GetHighlight(Color color, float multiplier)
        {
            int add = (int)(255 * multiplier);
            color.R = (byte)Math.Min(255, color.R + add);
            color.G = (byte)Math.Min(255, color.G + add);
            color.B = (byte)Math.Min(255, color.B + add);
            return color;
        }

        /// <summary>
        /// Draws a 4-pixel bar whose length is the interval times the cell width: 0.5 in a 61-pixel
        /// cell gives 30 pixels. Normally it sits along the bottom from the left. When inverted
        /// (player two), it sits along the top from the right.
        /// </summary>
        private void DrawGenerationInterval(double interval, Rectangle position, Color color, bool inverted)
        {
            const int size = 4;

            int width = (int)(interval * position.Width);
            if (inverted)
            {
                spriteBatch.Draw(boardSquare, new Rectangle(position.X + (position.Width - width), position.Y + 1, width, size), color);
            }
            else
            {
                spriteBatch.Draw(boardSquare, new Rectangle(position.X, position.Y + position.Height - size - 1, width, size), color);
            }
        }
    }
}
