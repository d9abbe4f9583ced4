using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
#if WINDOWS_PHONE
using Microsoft.Xna.Framework.GamerServices;
#endif
using Microsoft.Xna.Framework.Input;
using CastleWar.Minimax;
#if NETFX_CORE
using Windows.UI.ViewManagement;
#endif
namespace CastleWar
{
    /// <summary>
    /// The GameController class is responsible for the single player aspect of Castle War.
    /// In particular it controls the following tasks:
    /// <list type="bullet">
    /// <item>Controlling the sequence of game levels.</item>
    /// <item>Generating new pieces periodically.</item>
    /// <item>Randomly generating items during gameplay (items include coins, steak, and bombs).</item>
    /// <item>Controlling the animation that presents the current game level on the screen.</item>
    /// <item>Handling player input from the gesture pad.</item>
    /// <item>Keeping track of castle destruction and removing castles that are destroyed.</item>
    /// <item>Determining the game state and causing victory animation when the opponent's castle is destroyed.</item>
    /// <item>Starting a new level when the game is won, or ending the game if the entire sequence of levels has been played and won.</item>
    /// <item>Resetting the game to the title screen level when the level sequence is complete.</item>
    /// </list>
    /// </summary>
    public class GameController : IDisposable
    {
        #region Constants

        private const double DestructionTimeSeconds = 2.0;
        private const double LevelDisplaySeconds = 3.0;
        private const double WinnerDisplaySeconds = 6.0;

        // The following generation values control the generation rate of various pieces.
        // The counter is a general counter (generally 30 ticks per second), and all of the generators
        // have to work together such that each one only takes action when the counter is at a specific
        // value modulo another value.
        private const int WallDeployMultiple = 1;
        private const int KnightMoveMultiple = 4;
        private const int KnightGenerateMultiple = 8;
        private const int SteakGenerationMultiple = 10;
        private const int TreasureGenerationMultiple = 12;
        private const int BombGenerationMultiple = 14;
        #endregion // Constants

        #region Services

        private GameBoard gameBoard;

        #endregion // Services

        #region Private Data

        private int WallGenerationMultiple = 1;

        // Generators
        private PieceGenerator<Wall> wallGenerator1;
        private PieceGenerator<Wall> wallGenerator2;

        private PieceGenerator<Treasure> treasureGenerator;

        private PieceGenerator<Steak> steakGenerator;

        private PieceGenerator<Skull> bombGenerator;

        // Piece Queue
        private PieceQueue<Wall> player1Walls;
        private PieceQueue<Wall> player2Walls;

        // Selection queue
        private SelectionQueue selectionQueue1;
        private SelectionQueue selectionQueue2;

        // Walls pending.  This is so that positions can't be reused unless that wall has already been processed by the board.
        private List<QueuedPosition> wallsPending1;
        private List<QueuedPosition> wallsPending2;

        // AI algorithm
        private Minimax.ICastleWarAI ai1;
        private Minimax.ICastleWarAI ai2;

        private double currentTime;
        private double wall1MoveStartTime;
        private double wall2MoveStartTime;
        private double levelDisplayTime;

        private GameStateManager gameStateManager;

        private bool gameOver;

        private double lastKnightMoveEvent;

        private bool canRemove1;
        private bool canRemove2;

        private double drawTitleEnd;
        private double drawWinnerEnd;

        private int challengeSetup;
        private double challengeSetupCompleteTime;
        private bool singleChallenge;

        private Owner winner;

        private IList<GamePiece> removedItems;

        private ShowTrialDelegate showTrial;

        private bool doneAfterCompleteState;

        private int updateCounter;
        private int boardWidth;
        private int knightsCreated;
        private bool knightsCollided;
        private bool knightWallCollision;
        private int levelsCleared;
        private int level;
        #endregion // Private Data

        private MultipleClock multipleClock;

        #region Events

        public event OnPieceChangeDelegate OnPieceChange;
        public event EventHandler OnGameOver;
        public event EventHandler OnNextLevel;
        public event EventHandler OnPlacePiece;
        public event EventHandler OnWallBreak;
        public event EventHandler OnKnightMove;
        public event EventHandler OnKnightCollision;
        public event EventHandler OnWallGenerate;
        public event OnChangeInstructionDelegate OnInstructionChange;
        public event OnCaptureTreasureDelegate OnCaptureTreasure;
        public event EventHandler OnBombActivate;
        public event EventHandler OnStart;
        public event EventHandler OnEnclosure;
        public event EventHandler OnBoardSizeChange;
        public event EventHandler OnReward;

        private void gameBoard_OnSetPiece(GamePiece piece)
        {
            if (piece is Wall)
            {
                if (piece.Owner == Owner.PlayerOne)
                {
                    for (int i = 0; i < wallsPending1.Count; i++)
                    {
                        if (wallsPending1[i].X == piece.X && wallsPending1[i].Y == piece.Y)
                        {
                            wallsPending1.RemoveAt(i);
                            break;
                        }
                    }

                    PlacePlayer1PieceAtCursor();
                }
                else
                {
                    for (int i = 0; i < wallsPending2.Count; i++)
                    {
                        if (wallsPending2[i].X == piece.X && wallsPending2[i].Y == piece.Y)
                        {
                            wallsPending2.RemoveAt(i);
                            break;
                        }
                    }

                    PlacePlayer2PieceAtCursor();
                }
            }
        }

        private void gameBoard_OnPieceChange(int x, int y, GamePiece oldPiece, GamePiece newPiece)
        {
            if (OnPieceChange != null)
            {
                OnPieceChange(x, y, oldPiece, newPiece);
            }
        }

        private void gameBoard_OnWallBreak(Wall wall, bool giveBack)
        {
            if (giveBack)
            {
                if (wall.Owner == Owner.PlayerOne)
                {
                    wallGenerator1.GeneratePiece();
                }
                else
                {
                    wallGenerator2.GeneratePiece();
                }
            }

            if (OnWallBreak != null)
            {
                OnWallBreak(this, null);
            }

            if (Level == 1 && knightWallCollision == false)
            {
                knightWallCollision = true;
                UpdateTutorial("KnightWallCollision");
            }
        }

        private void gameBoard_OnGameOver(Owner winner)
        {
            this.winner = winner;
            drawWinnerEnd = currentTime + WinnerDisplaySeconds;
            IsWinnerMode = true;

            if (Mode == GameMode.Start1Player && winner == Owner.PlayerOne)
            {
                if (OnNextLevel != null)
                {
                    OnNextLevel(this, null);
                }
            }
            else
            {
                if (OnInstructionChange != null)
                {
                    OnInstructionChange(null, 0, 0);
                }
                if (OnGameOver != null)
                {
                    OnGameOver(this, null);
                }
            }
        }

        private void ClearBoard()
        {
            selectionQueue1.Clear();
            selectionQueue2.Clear();
            gameBoard.DestroyAllPieces();
        }

        private void gameBoard_OnKnightMove(object sender, EventArgs e)
        {
            // If we're supposed to move again too soon, just ignore it.
            if ((currentTime - lastKnightMoveEvent) < 0.2)
            {
                return;
            }

            if (OnKnightMove != null)
            {
                OnKnightMove.Invoke(this, e);
                lastKnightMoveEvent = currentTime;
            }
        }

        private void wallGenerator1_OnPieceAvailable(object sender, EventArgs e)
        {
            Wall wall = ((ItemEventArgs<Wall>)e).Item;
            wall.PreviousX = 0;
            wall.PreviousY = -1;
            wall1MoveStartTime = currentTime;
        }

        private void wallGenerator2_OnPieceAvailable(object sender, EventArgs e)
        {
            Wall wall = ((ItemEventArgs<Wall>)e).Item;
            wall.PreviousX = Width - 1;
            wall.PreviousY = Height;
            wall2MoveStartTime = currentTime;
        }

        private void player1Walls_OnPieceAvailable(object sender, EventArgs e)
        {
            PlacePlayer1PieceAtCursor();
        }

        private void player2Walls_OnPieceAvailable(object sender, EventArgs e)
        {
            PlacePlayer2PieceAtCursor();
        }

        #endregion // Events

        #region Public Properties

        public int BoardWidth
        {
            get { return boardWidth; }
            private set
            {
                var previous = boardWidth;
                boardWidth = value;
                if (value != previous && OnBoardSizeChange != null)
                {
                    OnBoardSizeChange(this, null);
                }
            }
        }

        public int BoardHeight
        {
            get { return (int)(BoardWidth * 1.25 + 0.5); }
        }

        public int Width
        {
            get { return this.BoardWidth; }
        }

        public int Height
        {
            get { return this.BoardHeight; }
        }

        public IList<GamePiece> this[int x, int y]
        {
            get { return this.gameBoard[x, y]; }
        }

        public IList<Wall> Player1SemiReady
        {
            get { return this.wallGenerator1.Items; }
        }

        public IList<Wall> Player2SemiReady
        {
            get { return this.wallGenerator2.Items; }
        }

        public IList<Wall> Player1Ready
        {
            get { return this.player1Walls.Items; }
        }

        public IList<Wall> Player2Ready
        {
            get { return this.player2Walls.Items; }
        }

        public bool RenderPlayerStart
        {
            get { return (this.gameStateManager.Current.Mode == GameMode.StartScreen); }
        }

        public System.Collections.Generic.IEnumerable<T> GetPieces<T>() where T : GamePiece
        {
            return gameBoard.GetPieces<T>();
        }

        public bool IsGenerator1(int x, int y)
        {
            return gameBoard.IsKnightGenerator1(x, y);
        }

        public bool IsGenerator2(int x, int y)
        {
            return gameBoard.IsKnightGenerator2(x, y);
        }

        public bool IsPlayer1(int x, int y)
        {
            return x == gameBoard.Player1.X && y == gameBoard.Player1.Y;
        }

        public bool IsPlayer2(int x, int y)
        {
            return x == gameBoard.Player2.X && y == gameBoard.Player2.Y;
        }

        public Owner GetQueueOwner(int x, int y)
        {
            foreach (QueuedPosition pos in this.selectionQueue1)
            {
                if (pos.X == x && pos.Y == y)
                {
                    return Owner.PlayerOne;
                }
            }
            foreach (QueuedPosition pos in this.selectionQueue2)
            {
                if (pos.X == x && pos.Y == y)
                {
                    return Owner.PlayerTwo;
                }
            }
            return Owner.None;
        }

        public bool IsRequiredPlacement(int x, int y)
        {
            if (!DisplayLevel)
            {
                foreach (Vector2 pos in gameStateManager.Current.RequiredPlacement)
                {
                    if (pos.X == x && pos.Y == y)
                    {
                        foreach (GamePiece piece in GetAllPieces(x, y))
                        {
                            if (piece is Wall && piece.Owner == Owner.PlayerOne)
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion // Public Properties

        #region Public Methods

        public GameController(GameStateManager gameStateManager, ShowTrialDelegate showTrial)
        {
            gameStateManager.OnChangeState += new EventHandler(gameStateManager_OnChangeState);
            this.showTrial = showTrial;
            // Load the level progress from persistent storage
            this.gameStateManager = gameStateManager;
            this.gameStateManager.Controller = this;

            SaveGameData persistedGameState = GameStorage.SaveGameData;
            LevelsCleared = persistedGameState.levelsCleared;
            IsWinnerMode = false;
            removedItems = new List<GamePiece>();
            Level = 0;
        }

        void gameStateManager_OnChangeState(object sender, EventArgs e)
        {
            if (gameStateManager.Current.Reward)
            {
                if (OnReward != null)
                {
                    OnReward(this, null);
                }
            }
        }

        public IEnumerable<GamePiece> GetAllPieces(int x, int y)
        {
            return gameBoard.GetBoardCell(x, y).AllPieces;
        }

        public int LevelsCleared
        {
            get { return levelsCleared; }
            private set
            {
                levelsCleared = value;
                GameStorage.SaveGameData = new SaveGameData
                {
                    levelsCleared = levelsCleared
                };
            }
        }
        private Wall wall1 = new Wall { Owner = Owner.PlayerOne };
        private Wall wall2 = new Wall { Owner = Owner.PlayerTwo };

        private Random random = new Random();

        /// <summary>
        /// Handles touch input from the given touchState and updates the selection queues for both players.
        /// </summary>
        /// <param name="touchState">The latest touch information.</param>
        public void ProcessTouchState(TouchStateGroup touchState)
        {
            if (touchState == null)
            {
                canRemove1 = canRemove2 = true;

                selectionQueue1.ResetStartMarker();
                selectionQueue2.ResetStartMarker();

                PlacePlayer1PieceAtCursor();
                PlacePlayer2PieceAtCursor();

                if (!gameStateManager.Current.Player1Generator &&
                    player1Walls.Count == 0)
                {
                    selectionQueue1.Clear();
                }
                if (!gameStateManager.Current.Player2Generator &&
                    player2Walls.Count == 0)
                {
                    selectionQueue2.Clear();
                }
                return;
            }

            if (touchState.Owner == Owner.PlayerOne)
            {
                this.ProcessTouchState(touchState, this.selectionQueue1, this.wallsPending1, Owner.PlayerOne, gameStateManager.Current.Player1Generator, ref canRemove1);
            }
            else
            {
                this.ProcessTouchState(touchState, this.selectionQueue2, this.wallsPending2, Owner.PlayerTwo, gameStateManager.Current.Player2Generator, ref canRemove2);
            }
        }

        private void ProcessTouchState(System.Collections.ObjectModel.Collection<ITouchInfo> touchState, SelectionQueue selectionQueue, List<QueuedPosition> wallsPending, Owner owner, bool generatorOn, ref bool canRemove)
        {
            if (touchState == null || touchState.Count == 0 || Mode == GameMode.StartScreen || IsWinnerMode || DisplayLevel || ShowContinueButton)
            {
                canRemove = true;
                return;
            }

            if (generatorOn)
            {
                // Queued positions may only be dropped once a touch has been released.
                canRemove = false;
                foreach (ITouchInfo touch in touchState)
                {
                    if (touch.State == TouchState.Released)
                    {
                        canRemove = true;
                        break;
                    }
                }
            }
            else
            {
                canRemove = true;
            }

            if (!touchState[0].OnScreen)
            {
                canRemove = true;
                return;
            }

            ProcessTouchState(touchState, selectionQueue, wallsPending, owner, canRemove);
        }

        private Owner DetermineOwner(int x, int y)
        {
            if (gameStateManager.Current.Mode == GameMode.Start1Player)
            {
                return Owner.PlayerOne;
            }

            foreach (GamePiece piece in this[x, y])
            {
                if (piece is Wall || piece is King)
                {
                    return piece.Owner;
                }
            }
            return Owner.None;
        }

        private void ProcessTouchState(System.Collections.ObjectModel.Collection<ITouchInfo> touchState, SelectionQueue selectionQueue, List<QueuedPosition> wallsPending, Owner owner, bool canRemove)
        {
            foreach (ITouchInfo touch in touchState)
            {
                if (touch.OnScreen)
                {
                    selectionQueue.AddTouch(new QueuedPosition { X = touch.X, Y = touch.Y });
                }
            }

            PlacePieceAtCursor(selectionQueue, wallsPending, owner, canRemove);
        }

        private void PlacePlayer1PieceAtCursor()
        {
            PlacePieceAtCursor(selectionQueue1, wallsPending1, Owner.PlayerOne, canRemove1);
        }

        private void PlacePlayer2PieceAtCursor()
        {
            PlacePieceAtCursor(selectionQueue2, wallsPending2, Owner.PlayerTwo, canRemove2);
        }

        private void PlacePieceAtCursor(List<QueuedPosition> selectionQueue, List<QueuedPosition> wallsPending, Owner owner, bool canRemove)
        {
            // Player one can't place walls while the challenge board is still being built.
            if (IsChallengeMode && challengeSetup < 2 && owner == Owner.PlayerOne)
            {
                return;
            }

            PieceQueue<Wall> pieceQueue = null;
            Wall testWall = null;
            if (owner == Owner.PlayerOne)
            {
                pieceQueue = player1Walls;
                testWall = wall1;
            }
            else if (owner == Owner.PlayerTwo)
            {
                pieceQueue = player2Walls;
                testWall = wall2;
            }

            if (canRemove)
            {
                // Drop queued positions that the player already holds.
                for (int i = selectionQueue.Count - 1; i >= 0; i--)
                {
                    QueuedPosition pos = selectionQueue[i];
                    foreach (GamePiece piece in this[pos.X, pos.Y])
                    {
                        if ((piece is Wall || piece is King) && piece.Owner == owner)
                        {
                            selectionQueue.RemoveAt(i);
                            break;
                        }
                    }
                }
            }

            for (int i = 0; i < selectionQueue.Count && pieceQueue.Count > 0; i++)
            {
                QueuedPosition pos = selectionQueue[i];
                if (IsValidMove(pos.X, pos.Y, testWall))
                {
                    Wall wall = pieceQueue.Dequeue();
                    wall.Interpolation = 0.0;
                    wall.PlaceTime = currentTime;
                    gameBoard.AddPiece(wall, pos.X, pos.Y);
                    wallsPending.Add(selectionQueue[i]);
                    if (OnPlacePiece != null)
                    {
                        OnPlacePiece(this, null);
                    }
                    return;
                }
            }

            if (pieceQueue.Count > 0 && selectionQueue.Count > 0 && wallsPending.Count == 0 && canRemove)
            {
                if (Level == 0 && gameStateManager.Current.Name == "Level1Play")
                {
                    UpdateTutorial("WhereToPlaceWalls");
                }
                selectionQueue.Clear();
            }
        }

        private bool IsValidMove(int x, int y, Wall testWall)
        {
            if (!gameBoard.IsValidMove(testWall, x, y))
            {
                return false;
            }

            IList<Vector2> requiredPlacement = gameStateManager.Current.RequiredPlacement;
            if (requiredPlacement.Count == 0)
            {
                return true;
            }

            foreach (Vector2 pos in requiredPlacement)
            {
                if (pos.X == x && pos.Y == y)
                {
                    return true;
                }
            }
            return false;
        }

        private Owner GetOwnerOfSquare(int x, int y)
        {
            IList<GamePiece> pieces = this[x, y];
            if (pieces != null)
            {
                foreach (GamePiece piece in pieces)
                {
                    if (piece is Wall || piece is King)
                    {
                        return piece.Owner;
                    }
                }
            }
            return Owner.None;
        }

        private GamePiece GetMostRecentPiece(int x, int y)
        {
            double latestTime = double.NegativeInfinity;
            GamePiece latestPiece = null;
            for (int i = x - 1; i <= x + 1; i++)
            {
                for (int j = y - 1; j <= y + 1; j++)
                {
                    if (i >= 0 && j >= 0 && i < Width && j < Height)
                    {
                        foreach (GamePiece piece in gameBoard.GetPieces<Wall>(i, j))
                        {
                            if (piece.PlaceTime > latestTime)
                            {
                                latestPiece = piece;
                                latestTime = piece.PlaceTime;
                            }
                        }
                    }
                }
            }
            return latestPiece;
        }

        private bool IsPlayer1Side(int y)
        {
            return y < Height / 2;
        }

        /// <summary>
        /// Sets the display mode back to the title screen.
        /// </summary>
        public void Reset()
        {
            gameStateManager.ChangeState("Start"); // empty state
            OnInstructionChange(null, 0, 0);

            Level = random.Next(100);
            IsChallengeMode = false;
            IsTitleMode = true;
            drawTitleEnd = currentTime + 10.0;
            Restart();
        }

        public IList<GamePiece> RemovedItems
        {
            get { return removedItems; }
        }

        public bool IsTitleMode
        {
            get;
            private set;
        }

        public bool IsChallengeMode
        {
            get;
            set;
        }

        public bool IsWinnerMode
        {
            get;
            private set;
        }

        public Owner Winner
        {
            get { return winner; }
        }

        public GameMode Mode
        {
            get { return gameStateManager.Current.Mode; }
        }

        public bool IsStartScreen
        {
            get { return gameStateManager.Current.Mode == GameMode.StartScreen; }
        }

        public bool DisplayLevel
        {
            get
            {
                return gameStateManager.Current.Mode == GameMode.Start1Player
                    && currentTime < levelDisplayTime;
            }
        }

        public double StartRatio
        {
            get { return (levelDisplayTime - currentTime) / LevelDisplaySeconds; }
        }

        public double WinnerRatio
        {
            get { return (drawWinnerEnd - currentTime) / WinnerDisplaySeconds; }
        }

        public int Level
        {
            get { return level; }
            set
            {
                level = value;
                if (level < 32)
                {
                    BoardWidth = 7;
                }
                else if (level < 64)
                {
                    this.BoardWidth = 8;
                }
                else if (level < 100)
                {
                    this.BoardWidth = 9;
                }
                else
                {
                    this.BoardWidth = 11;
                }
            }
        }

        private double BaseClockFrequency
        {
            get
            {
                return 1 + Level*0.07;
            }
        }
        private double BaseClockRate
        {
            get
            {
                return 1.0 / BaseClockFrequency;
            }
        }

        /// <summary>
        /// Resets the game to it's initial state, and
        /// resets all the board pieces/generators.
        /// </summary>
        private void Restart()
        {
            if (OnStart != null)
            {
                OnStart(this, null);
            }

            knightsCreated = 0;
            knightsCollided = false;
            knightWallCollision = false;

            gameOver = false;
            IsWinnerMode = false;

            multipleClock = new MultipleClock(BaseClockRate);

            levelDisplayTime = currentTime + LevelDisplaySeconds;

            selectionQueue1 = new SelectionQueue();
            selectionQueue2 = new SelectionQueue();

            wallsPending1 = new List<QueuedPosition>();
            wallsPending2 = new List<QueuedPosition>();

            player1Walls = new PieceQueue<Wall>();
            player2Walls = new PieceQueue<Wall>();

            gameBoard = new GameBoard(multipleClock, KnightMoveMultiple, KnightGenerateMultiple, WallDeployMultiple, BoardWidth, BoardHeight, !IsChallengeMode);

            gameBoard.OnPieceChange += new OnPieceChangeDelegate(gameBoard_OnPieceChange);
            gameBoard.OnGameOver += new OnGameOverDelegate(gameBoard_OnGameOver);
            gameBoard.OnWallBreak += new OnWallBreakDelegate(gameBoard_OnWallBreak);
            gameBoard.OnKnightMove += new EventHandler(gameBoard_OnKnightMove);
            gameBoard.OnSetPiece += new OnSetPieceDelegate(gameBoard_OnSetPiece);
            gameBoard.OnCaptureTreasure += new OnCaptureTreasureDelegate(gameBoard_OnCaptureTreasure);
            gameBoard.OnBombActivate += new EventHandler(gameBoard_OnBombActivate);
            gameBoard.OnEnclosure += new EventHandler(gameBoard_OnEnclosure);
            gameBoard.OnPieceDestroyed += new OnSetPieceDelegate(gameBoard_OnPieceDestroyed);
            gameBoard.OnKnightCollision += new EventHandler(gameBoard_OnKnightCollision);
            gameBoard.OnKnightGenerated += new OnSetPieceDelegate(gameBoard_OnKnightGenerated);

            Random pickRandom;
            if (!IsChallengeMode && gameStateManager.Current.Mode == GameMode.Start1Player)
            {
                pickRandom = new Random(this.Level);
            }
            else
            {
                pickRandom = random;
            }
            int minWidthHeight = Math.Min(Width, Height);
            int player1Y = pickRandom.Next(1, minWidthHeight / 2);
            int player1X = pickRandom.Next(1, minWidthHeight - 1);
            gameBoard.AddPlayer(Owner.PlayerOne, player1X, player1Y);
            gameBoard.AddPlayer(Owner.PlayerTwo, Width - player1X - 1, Height - player1Y - 1);

            if (!IsChallengeMode && gameStateManager.Current.TreasureGenerators)
            {
                int randomX, randomY;
                while (true)
                {
                    randomX = pickRandom.Next(1, minWidthHeight);
                    randomY = pickRandom.Next(1, minWidthHeight);
                    if (randomX == gameBoard.Player1.X &&
                        randomY == gameBoard.Player1.Y)
                    {
                        continue;
                    }
                    if (randomX == gameBoard.Player2.X &&
                        randomY == gameBoard.Player2.Y)
                    {
                        continue;
                    }
                    break;
                }
                gameBoard.AddSpecialPiece(new Treasure
                {
                    X = randomX,
                    Y = randomY
                });
                gameBoard.AddSpecialPiece(new Treasure
                {
                    X = Width - randomX - 1,
                    Y = Height - randomY - 1
                });
            }

            treasureGenerator = new PieceGenerator<Treasure>(multipleClock, TreasureGenerationMultiple, Owner.None, false);
            treasureGenerator.OnGenerate += new PieceGenerator<Treasure>.OnGenerateDelegate<Treasure>(treasureGenerator_OnGenerate);
            bombGenerator = new PieceGenerator<Skull>(multipleClock, BombGenerationMultiple, Owner.None, false);
            bombGenerator.OnGenerate += new PieceGenerator<Skull>.OnGenerateDelegate<Skull>(bombGenerator_OnGenerate);
            steakGenerator = new PieceGenerator<Steak>(multipleClock, SteakGenerationMultiple, Owner.None, false);
            steakGenerator.OnGenerate += new PieceGenerator<Steak>.OnGenerateDelegate<Steak>(steakGenerator_OnGenerate);

            if (ai1 != null)
            {
                ai1.Dispose();
                ai2.Dispose();
            }

            ai1 = new PlayerAI(gameBoard, Owner.PlayerOne, new GridMoveSets(gameBoard, Owner.PlayerOne), true);
            if (Level < 4)
            {
                ai2 = new DumbAI(this.gameBoard, Owner.PlayerTwo, 2);
            }
            else
            {
                System.Collections.ObjectModel.Collection<MoveSet> moveSets;
                if (Level > 8 && Level % 5 == 0 && !IsChallengeMode)
                {
                    moveSets = new LineMoveSets(gameBoard, Owner.PlayerTwo);
                }
                else
                {
                    moveSets = new GridMoveSets(gameBoard, Owner.PlayerTwo);
                }
                ai2 = new PlayerAI(gameBoard, Owner.PlayerTwo, moveSets, !IsChallengeMode);
            }

            wallGenerator1 = new PieceGenerator<Wall>(multipleClock, WallGenerationMultiple, Owner.PlayerOne, false);
            wallGenerator1.OnPieceAvailable += new EventHandler(wallGenerator1_OnPieceAvailable);
            wallGenerator1.OnGenerate += new PieceGenerator<Wall>.OnGenerateDelegate<Wall>(wallGenerator1_OnGenerate);

            player1Walls.OnPieceAvailable += new EventHandler(player1Walls_OnPieceAvailable);

            wallGenerator2 = new PieceGenerator<Wall>(multipleClock, WallGenerationMultiple, Owner.PlayerTwo, false);
            wallGenerator2.OnGenerate += new PieceGenerator<Wall>.OnGenerateDelegate<Wall>(wallGenerator2_OnGenerate);
            wallGenerator2.OnPieceAvailable += new EventHandler(wallGenerator2_OnPieceAvailable);
            player2Walls.OnPieceAvailable += new EventHandler(player2Walls_OnPieceAvailable);
        }

        void gameBoard_OnKnightGenerated(GamePiece piece)
        {
            if (gameStateManager.Current.Name == "WaitingForKnights")
            {
                UpdateTutorial("KnightsReady");
            }
        }

        void gameBoard_OnKnightCollision(object sender, EventArgs e)
        {
            if (OnKnightCollision != null)
            {
                OnKnightCollision(sender, e);
            }
            if (Level == 1 && knightsCollided == false)
            {
                knightsCollided = true;
                UpdateTutorial("KnightsCollided");
            }
        }

        private bool steakGenerator_OnGenerate(Steak item)
        {
            AddSpecialPiece(item);
            return true;
        }

        private bool bombGenerator_OnGenerate(Skull item)
        {
            AddSpecialPiece(item);
            return true;
        }

        private bool wallGenerator2_OnGenerate(Wall item)
        {
            if (OnWallGenerate != null)
            {
                OnWallGenerate(this, null);
            }
            return true;
        }

        private bool wallGenerator1_OnGenerate(Wall item)
        {
            if (OnWallGenerate != null)
            {
                OnWallGenerate(this, null);
            }
            return true;
        }

        private bool treasureGenerator_OnGenerate(Treasure item)
        {
            AddSpecialPiece(item);
            return true;
        }

        private void gameBoard_OnPieceDestroyed(GamePiece piece)
        {
            piece.DestructionTime = currentTime;
            piece.DestructionOffset = Vector2.Normalize(
                new Vector2((float)(random.NextDouble() - 0.5),
                    (float)(random.NextDouble() - 0.5)));
            piece.DestructionRatio = 0.0;
            removedItems.Add(piece);
        }

        private void gameBoard_OnEnclosure(object sender, EventArgs e)
        {
            if (OnEnclosure != null)
            {
                OnEnclosure(this, null);
            }

            if (Level == 0 && gameStateManager.Current.Mode == GameMode.Start1Player && !IsChallengeMode)
            {
                knightsCreated++;
                if (knightsCreated == 1)
                {
                    UpdateTutorial("KnightsCreated");
                }
                else if (knightsCreated == 2)
                {
                    UpdateTutorial("KnightsCreated2");
                }
                else if (knightsCreated == 3)
                {
                    UpdateTutorial("KnightsCreated3");
                }
            }
        }

        private void gameBoard_OnBombActivate(object sender, EventArgs e)
        {
            if (OnBombActivate != null)
            {
                OnBombActivate(this, null);
            }
        }

        private void AddSpecialPiece(GamePiece piece)
        {
            int x = random.Next(0, Width);
            int y = random.Next(0, Height);
            if (gameBoard[x, y].Count > 0)
            {
                return;
            }
            if (IsGenerator1(x, y) || IsGenerator2(x, y))
            {
                return;
            }
            piece.X = x;
            piece.Y = y;
            gameBoard.AddSpecialPiece(piece);
        }

        private void gameBoard_OnCaptureTreasure(Owner owner)
        {
            PieceQueue<Wall> pieceQueue;
            if (owner == Owner.PlayerOne)
            {
                pieceQueue = player1Walls;
            }
            else
            {
                pieceQueue = player2Walls;
            }
            for (int i = 0; i < SteakGenerationMultiple; i++)
            {
                pieceQueue.Enqueue(new Wall { Owner = owner });
            }

            if (OnCaptureTreasure != null)
            {
                OnCaptureTreasure(owner);
            }
        }

        public bool IsPlaying
        {
            get { return (gameStateManager.Current.Mode != GameMode.StartScreen); }
        }

        public bool IsTrial
        {
            get;
            set;
        }

        public void StartPlayerOneLevel(int level)
        {
            if (IsTrial)
            {
                if (level >= 16)
                {
                    showTrial();
                    Reset();
                    return;
                }
            }
            Level = level;
            string nextLevelName = "Level" + (level + 1);
            GameState nextState = gameStateManager[nextLevelName];
            if (nextState != null)
            {
                gameStateManager.Current = nextState;
            }
            else
            {
                gameStateManager.ChangeState("OnePlayer");
            }
            IsTitleMode = false;
            IsChallengeMode = false;
            if ((level + 1) % 8 == 0)
            {
                StartChallenge(false);
            }
            else
            {
                Restart();
            }
            UpdateTutorial();
        }

        public void PlayerTwoClick(int level, int width)
        {
            if (gameStateManager.Current.Mode == GameMode.StartScreen)
            {
                Level = level;
                if (level == 0)
                {
                    gameStateManager.ChangeState("TwoPlayerTutorial");
                }
                else
                {
                    gameStateManager.ChangeState("TwoPlayer");
                }
                gameStateManager.ResetNextTransition(currentTime);
                IsTitleMode = false;
                this.BoardWidth = width;
                IsChallengeMode = false;
                Restart();
                UpdateTutorial();
            }
        }

        public void ChallengeClick(int level, int width)
        {
            if (gameStateManager.Current.Mode == GameMode.StartScreen)
            {
                Level = level;
                gameStateManager.ChangeState("OnePlayer");
                IsTitleMode = false;
                this.BoardWidth = width;
                StartChallenge(true);
            }
        }

        private void StartChallenge(bool singleChallenge)
        {
            this.challengeSetupCompleteTime = Double.MaxValue;
            this.IsChallengeMode = true;
            challengeSetup = 0;
            this.singleChallenge = singleChallenge;
            Restart();
            for (int i = 0; i < Width * Height; i++)
            {
                this.player2Walls.Enqueue(new Wall
                {
                    Owner = Owner.PlayerTwo,
                    PreviousX = Width - 1,
                    PreviousY = Height + 1
                });
            }
        }

        public void TutorialClick()
        {
            if (gameStateManager.Current.Mode == GameMode.StartScreen)
            {
                Level = 0;
                gameStateManager.ChangeState("Tutorial");
                IsTitleMode = false;
                Restart();
                ChangeInstruction();
            }
        }

        /// <summary>
        /// Updates the game logic.
        /// </summary>
        /// <param name="gameTime">The amount of time since the previous game logic update step.</param>
        public void Update(double gameTime)
        {
            updateCounter++;
            this.currentTime = gameTime;

            bool fullUpdate = updateCounter % 2 == 0;
            this.multipleClock.Update(gameTime, fullUpdate);

            this.UpdateDestroyedItems();

            bool settingUpChallenge;
            // Potentially display level or title screen items, and ask user if they want to continue.
            if (UpdateState(gameTime, out settingUpChallenge))
            {
                multipleClock.ResetGenerationInterval(currentTime);
                return;
            }

            if (updateCounter % 8 == 0)
            {
                bool ai2Done = UpdateAI();
                if (UpdateChallengeSetup(settingUpChallenge, ai2Done))
                {
                    return;
                }

                AddSpecialItems(gameTime);
            }

            this.UpdateWallInterpolation(this.wallGenerator1, this.player1Walls);
            this.UpdateWallInterpolation(this.wallGenerator2, this.player2Walls);

            if (fullUpdate && !settingUpChallenge)
            {
                var maxWalls = Math.Max(5, Math.Min(50, Level + 1));

                this.wallGenerator1.Running = gameStateManager.Current.Player1Generator && player1Walls.Count < maxWalls;
                this.wallGenerator2.Running = gameStateManager.Current.Player2Generator && player2Walls.Count < maxWalls;
                this.wallGenerator1.Update(gameTime);
                this.wallGenerator2.Update(gameTime);
            }

            if (!gameOver)
            {
                gameBoard.Update(gameTime, true, !IsChallengeMode || challengeSetup >= 2, fullUpdate);
            }
        }

        private bool UpdateChallengeSetup(bool settingUpChallenge, bool ai2Done)
        {
            // Wait until the challenge level is set up before showing instructions
            if (settingUpChallenge && this.selectionQueue2.Count == 0 && this.wallsPending2.Count == 0)
            {
                double percent = Lerp(0.1, 0.3, Level * 0.01);
                bool enclosedEnough = (this.gameBoard.GetPercentEnclosure(Owner.PlayerTwo) >= percent);
                bool noMoreWalls = (player2Walls.Count == 0 && wallGenerator2.Count == 0);
                bool done = challengeSetup > 0 ||
                    ai2Done ||
                    noMoreWalls ||
                    enclosedEnough;
                if (done)
                {
                    challengeSetup = 1;
                    if (challengeSetupCompleteTime == Double.MaxValue)
                    {
                        challengeSetupCompleteTime = this.currentTime + 1.0;
                    }
                    else if (challengeSetup == 1 && this.currentTime > challengeSetupCompleteTime)
                    {
                        challengeSetup = 2;
                        return true;
                    }
                }
            }
            return false;
        }

        private void AddSpecialItems(double gameTime)
        {
            if (!IsChallengeMode && gameStateManager.Current.TreasureGenerators)
                treasureGenerator.Update(gameTime);
            if (!IsChallengeMode && gameStateManager.Current.SkullGenerators)
                bombGenerator.Update(gameTime);
            if (!IsChallengeMode && gameStateManager.Current.SteakGenerators)
                steakGenerator.Update(gameTime);
        }

        private bool UpdateAI()
        {
            if (gameStateManager.Current.Player1AI && selectionQueue1.Count == 0 && wallsPending1.Count == 0)
            {
                this.AddAIMoves(ai1, this.selectionQueue1, this.wallsPending1, Owner.PlayerOne);
            }
            bool ai2Done = false;
            if (gameStateManager.Current.Player2AI && selectionQueue2.Count == 0 && wallsPending2.Count == 0)
            {
                if (0 >= challengeSetup || !IsChallengeMode)
                {
                    ai2Done = this.AddAIMoves(ai2, this.selectionQueue2, this.wallsPending2, Owner.PlayerTwo);
                }
            }
            return ai2Done;
        }

        private bool UpdateState(double gameTime, out bool settingUpChallenge)
        {
            settingUpChallenge = IsChallengeMode && challengeSetup < 2;
            if (settingUpChallenge && DisplayLevel)
            {
                levelDisplayTime = currentTime + LevelDisplaySeconds;
            }
            if (DisplayLevel)
            {
                gameStateManager.ResetNextTransition(gameTime);
            }
            if (DisplayLevel && !settingUpChallenge)
            {
                return true;
            }
            if (IsTitleMode)
            {
                if (gameTime > drawTitleEnd)
                {
                    IsTitleMode = false;
                }
                else
                {
                    return true;
                }
            }
            // If game is over, wait for a while, and then return to title or progress screen.
            if (IsWinnerMode && !gameStateManager.Current.Continue)
            {
                if (gameTime > drawWinnerEnd)
                {
                    // Remove all game objects
                    ClearBoard();

                    // Return to title / level select screen.
                    IsWinnerMode = false;
                    if (!IsChallengeMode || !singleChallenge)
                    {
                        if (gameStateManager.Current.Mode == GameMode.Start1Player && winner == Owner.PlayerOne)
                        {
                            int newLevels = Level + 1;
                            if (newLevels > LevelsCleared)
                            {
                                LevelsCleared = newLevels;
                            }
                            string stateName = "Level" + (level + 1) + "AfterComplete";
                            GameState newState = gameStateManager[stateName];
                            if (newState != null &&
                                !doneAfterCompleteState)
                            {
                                doneAfterCompleteState = true;
                                gameStateManager.Current = newState;
                                UpdateTutorial();
                                IsWinnerMode = true;
                            }
                            else
                            {
                                doneAfterCompleteState = false;
                                StartPlayerOneLevel(newLevels);
                            }
                        }
                        else
                        {
                            IsChallengeMode = false;
                            Reset();
                        }
                    }
                    else
                    {
                        IsChallengeMode = false;
                        Reset();
                    }
                }
                return true;
            }

            // UpdateTutorial - returns true if the tutorial changed states
            if (gameStateManager.Update(gameTime, ContinueButton))
            {
                UpdateTutorial();
            }

            ContinueButton = false;

            settingUpChallenge = (IsChallengeMode && challengeSetup < 2);
            if (!settingUpChallenge && gameStateManager.Current.Freeze)
            {
                multipleClock.ResetGenerationInterval(currentTime);
                return true;
            }
            return false;
        }

        void UpdateTutorial(string state)
        {
            gameStateManager.ChangeState(state);
            UpdateTutorial();
        }

        void UpdateTutorial()
        {
            ChangeInstruction();
            if (gameStateManager.Current.Reset)
            {
                Level = 0;
                Restart();
            }
            foreach (GamePiece p in gameStateManager.Current.Pieces)
            {
                if (p is Wall)
                {
                    p.Interpolation = 1.0;
                    gameBoard.AddSpecialPiece(p);
                }
                else
                {
                    gameBoard.AddSpecialPiece(p);
                }
            }
        }

        /// <summary>
        /// Gets and processes the next move for the AI.
        /// If the AI has no move ready yet, it is asked to compute one.
        /// </summary>
        /// <param name="ai">The ai instance to use for picking the move.</param>
        /// <param name="selectionQueue">The move queue for that player.</param>
        /// <param name="owner">The owner of the walls that the AI is placing.</param>
        /// <returns>True if the AI returned an empty move, meaning it has nothing more to place.</returns>
        private bool AddAIMoves(Minimax.ICastleWarAI ai, SelectionQueue selectionQueue, List<QueuedPosition> wallsPending, Owner owner)
        {
            IList<Position> aiMove = ai.GetMove();
            if (aiMove != null && aiMove.Count > 0)
            {
                selectionQueue.Clear();
                foreach (Position pos in aiMove)
                {
                    selectionQueue.Add(new QueuedPosition { X = pos.X, Y = pos.Y });
                }

                PlacePieceAtCursor(selectionQueue, wallsPending, owner, true);
            }
            else
            {
                int depth;
                if (IsChallengeMode)
                {
                    depth = 2;
                }
                else
                {
                    const int startLevel = 8;
                    const int endLevel = 50;
                    int useLevel = Math.Max(startLevel, Level);
                    double ratio = (double)(useLevel - startLevel) / (endLevel - startLevel);
                    depth = (int)Lerp(2, 4, ratio);
                }
                ai.ComputeMove(depth);
            }
            return aiMove != null && aiMove.Count == 0;
        }

        private void UpdateDestroyedItems()
        {
            for (int i = removedItems.Count - 1; i >= 0; --i)
            {
                GamePiece item = removedItems[i];

                item.DestructionRatio = (currentTime - item.DestructionTime) / DestructionTimeSeconds;
                if (item.DestructionRatio > 1.0)
                {
                    removedItems.RemoveAt(i);
                }
            }
        }

        private void ChangeInstruction()
        {
            if (OnInstructionChange != null)
            {
                OnInstructionChange(gameStateManager.Current.Text,
                    gameStateManager.Current.TextX, gameStateManager.Current.TextY);
            }
        }

        private void UpdateWallInterpolation(PieceQueue<Wall> semiReadyWalls, PieceQueue<Wall> readyWalls)
        {
            if (semiReadyWalls.Items.Count == 0)
            {
                return;
            }
            double interpolation = this.multipleClock.GetInterpolation(WallGenerationMultiple);
            if (interpolation == 0.0)
            {
                Wall wall = semiReadyWalls.Dequeue();
                wall.Interpolation = 1.0;
                readyWalls.Enqueue(wall);
            }
            else
            {
                foreach (Wall wall in semiReadyWalls.Items)
                {
                    wall.Interpolation = interpolation;
                }
            }
        }

        private double Lerp(double a, double b, double s)
        {
            if (s > 1.0)
            {
                s = 1.0;
            }
            else if (s < 0)
            {
                s = 0;
            }
            return (1.0 - s) * a + b * s;
        }
        public void Dispose()
        {
            if (ai1 != null)
            {
                ai1.Dispose();
                ai2.Dispose();
            }
        }


        public bool IsTrail
        {
            get;
            set;
        }


        #endregion // Public Methods

        public bool ShowContinueButton
        {
            get
            {
                return gameStateManager.Current.Continue;
            }
        }
        public bool ContinueButton { get; set; }

        public bool IsEnclosed(int x, int y, Owner owner)
        {
            return gameBoard.IsEnclosed(x, y, owner);
        }

        public bool IsAnyEnclosed
        {
            get
            {
                return gameBoard.IsAnyEnclosed;
            }
        }

        public double GetGenerationInterval1(int x, int y)
        {
            return gameBoard.GetGenerationInterval1(x, y, currentTime);
        }

        public double GetGenerationInterval2(int x, int y)
        {
            return gameBoard.GetGenerationInterval2(x, y, currentTime);
        }
    }

}
