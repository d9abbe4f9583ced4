/*
 * Holds the Castle War board as a grid of cells and applies its rules as pieces are added, moved
 * and advanced in time. A wall entered through AddPiece flies until Update lands it. Each landing,
 * wall break or special piece reruns UpdateEnclosure, which rebuilds the enclosure detector, hands
 * owned squares to the two KnightGeneratorManager instances and lets treasures and bombs on owned
 * ground act. Each player's manager steps that player's knights during Update, and MovePiece
 * resolves what a knight meets, which can end the game. Each cell keeps two lists: GamePieces
 * holds landed pieces, AllPieces also holds walls in flight, and Place, Remove and Destroy keep
 * both in step.
 */
using System;
using System.Collections.Generic;
using CastleWar.Minimax;

namespace CastleWar
{
    /// <summary>
    /// The board and the rules of Castle War: walls fly to their squares and land, ground that a player's
    /// walls cut off from the enemy king becomes that player's knight generators, knights march on the
    /// enemy king, and the game is over when a knight reaches it.
    /// OnWallBreak tells of walls broken by knights (not given back) and by bombs (given back to their owners);
    /// a wall that an enemy wall lands on is only destroyed;
    /// knights pass over their own walls (their generators lie behind them); a knight that eats a steak
    /// moves twice as often; a bomb destroys the walls, knights and items on the eight squares around it.
    /// </summary>
    public class GameBoard : IBoardState
    {
        /// <summary>
        /// Shared tick clock; its IsActive, GetPeriod and GetInterpolation calls gate knight moves
        /// and time wall flights.
        /// </summary>
        private MultipleClock multipleClock;
        /// <summary>
        /// Starting move multiple given to each knight placed by AddPiece; a steak lowers that
        /// knight's own copy.
        /// </summary>
        private int knightMoveMultiple;
        /// <summary>
        /// The clock period of this multiple is the full flight time of a wall.
        /// </summary>
        private int wallDeployMultiple;
        /// <summary>
        /// Indexed [x, y], Width by Height, one BoardCell per square, all created in the
        /// constructor.
        /// </summary>
        private BoardCell[,] cells;
        /// <summary>
        /// Walls added but not yet landed; they sit only in their cell's AllPieces, not in
        /// GamePieces.
        /// </summary>
        private List<Wall> flyingWalls;
        /// <summary>
        /// Live knights in the order they were added, which is the order Update moves them in.
        /// </summary>
        private List<Knight> knights;
        /// <summary>
        /// Rebuilt from the detector in UpdateEnclosure and stepped in Update, one manager per
        /// player.
        /// </summary>
        private KnightGeneratorManager knightGenerators1;
        private KnightGeneratorManager knightGenerators2;
        /// <summary>
        /// Null until both kings are placed; each UpdateEnclosure replaces it with a new detector
        /// rather than changing it.
        /// </summary>
        private EnclosedGroupDetector detector;
        /// <summary>
        /// Set by AddPlayer; UpdateEnclosure does nothing while either king position is still null.
        /// </summary>
        private Position king1;
        private Position king2;
        /// <summary>
        /// Set when a knight reaches a king; from then on Update returns at once, so nothing moves,
        /// lands or generates.
        /// </summary>
        private bool gameOver;

        public event OnSetPieceDelegate OnSetPiece;
        public event OnPieceChangeDelegate OnPieceChange;
        public event OnWallBreakDelegate OnWallBreak;
        public event EventHandler OnKnightMove;
        public event EventHandler OnKnightCollision;
        public event OnSetPieceDelegate OnKnightGenerated;
        public event EventHandler OnEnclosure;
        public event OnCaptureTreasureDelegate OnCaptureTreasure;
        public event EventHandler OnBombActivate;
        public event OnSetPieceDelegate OnPieceDestroyed;
        public event OnGameOverDelegate OnGameOver;

        /// <summary>
        /// Builds an empty grid and both generator managers. Kings must be added with AddPlayer
        /// before any enclosure is computed, and knightGenerateMultiple and startOnNextMultiple go
        /// only to the managers.
        /// </summary>
        public GameBoard(MultipleClock multipleClock, int knightMoveMultiple, int knightGenerateMultiple, int wallDeployMultiple, int width, int height, bool startOnNextMultiple)
        {
            this.multipleClock = multipleClock;
            this.knightMoveMultiple = knightMoveMultiple;
            this.wallDeployMultiple = wallDeployMultiple;
            this.Width = width;
            this.Height = height;
            this.cells = new BoardCell[width, height];
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    this.cells[x, y] = new BoardCell(x, y);
                }
            }

            this.flyingWalls = new List<Wall>();
            this.knights = new List<Knight>();
            this.knightGenerators1 = new KnightGeneratorManager(this, multipleClock, knightGenerateMultiple, Owner.PlayerOne, startOnNextMultiple);
            this.knightGenerators2 = new KnightGeneratorManager(this, multipleClock, knightGenerateMultiple, Owner.PlayerTwo, startOnNextMultiple);
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public Position King1
        {
            get { return this.king1; }
        }

        public Position King2
        {
            get { return this.king2; }
        }

        /// <summary>
        /// Player1 and Player2 return the same positions as King1 and King2.
        /// </summary>
        public Position Player1
        {
            get { return this.King1; }
        }

        public Position Player2
        {
            get { return this.King2; }
        }

        /// <summary>
        /// Landed pieces only; a wall in flight shows up in the cell's AllPieces, which
        /// GetBoardCell exposes.
        /// </summary>
        public IList<GamePiece> this[int x, int y]
        {
            get { return this.cells[x, y].GamePieces; }
        }

        /// <summary>
        /// The search's view of a square: the owner of the first landed wall or king in GamePieces,
        /// or None. Flying walls, knights and items don't count.
        /// </summary>
        Owner IBoardState.this[int x, int y]
        {
            get
            {
                foreach (GamePiece piece in this.cells[x, y].GamePieces)
                {
                    if (piece is Wall || piece is King)
                    {
                        return piece.Owner;
                    }
                }
                return Owner.None;
            }
        }

        public BoardCell GetBoardCell(int x, int y)
        {
            return this.cells[x, y];
        }

        /// <summary>
        /// Walks every cell and reads AllPieces, so flying walls are included in the results.
        /// </summary>
        public IEnumerable<T> GetPieces<T>() where T : GamePiece
        {
            foreach (BoardCell cell in this.cells)
            {
                foreach (T piece in GetPieces<T>(cell.X, cell.Y))
                {
                    yield return piece;
                }
            }
        }

        /// <summary>
        /// Copies the matches into a new list, so a caller can destroy the returned pieces while
        /// looping over them.
        /// </summary>
        public IEnumerable<T> GetPieces<T>(int x, int y) where T : GamePiece
        {
            List<T> pieces = new List<T>();
            foreach (GamePiece piece in this.cells[x, y].AllPieces)
            {
                if (piece is T)
                {
                    pieces.Add((T)piece);
                }
            }
            return pieces;
        }

        /// <summary>
        /// Places the king at once and records its square; any owner other than PlayerOne is stored
        /// as king 2. The enclosure update does nothing until both kings are recorded.
        /// </summary>
        public void AddPlayer(Owner owner, int x, int y)
        {
            King king = new King { Owner = owner, X = x, Y = y };
            this.Place(king);
            if (owner == Owner.PlayerOne)
            {
                this.king1 = new Position(x, y);
            }
            else
            {
                this.king2 = new Position(x, y);
            }
            this.UpdateEnclosure();
        }

        /// <summary>
        /// The board-level placement rule, shared with the computer players' search and read
        /// through the IBoardState indexer.
        /// </summary>
        public bool IsValidMove(int x, int y, Owner owner)
        {
            return GameStateEnumerator.IsValidMove(x, y, this, owner);
        }

        public bool IsValidMove(GamePiece piece, int x, int y)
        {
            // An off-board square fails for every kind of piece.
            if (x < 0 || y < 0 || x >= this.Width || y >= this.Height)
            {
                return false;
            }

            if (piece is Knight)
            {
                // A knight skips walls and the placement rule: it may go anywhere except its own
                // king's square.
                Position ownKing = piece.Owner == Owner.PlayerOne ? this.king1 : this.king2;
                return x != ownKing.X || y != ownKing.Y;
            }

            // a square with one of the player's walls on its way is taken already
            foreach (Wall wall in this.GetPieces<Wall>(x, y))
            {
                if (wall.Owner == piece.Owner)
                {
                    return false;
                }
            }
            // For example, a PlayerTwo wall asked about (3,2) while only a PlayerOne wall flies
            // there gets the same answer as IsValidMove(3, 2, PlayerTwo).
            return this.IsValidMove(x, y, piece.Owner);
        }

        /// <summary>
        /// A wall starts flying to its square; a knight appears on its generator's square.
        /// </summary>
        public void AddPiece(GamePiece piece, int x, int y)
        {
            // The coordinates are set before either branch, because Place and the knight's target
            // both read them.
            piece.X = x;
            piece.Y = y;
            if (piece is Wall)
            {
                // The wall joins AllPieces but not GamePieces, so until Update lands it, it
                // neither stops knights in MovePiece nor counts as an owner for the search.
                this.flyingWalls.Add((Wall)piece);
                this.cells[x, y].AllPieces.Add(piece);
            }
            else
            {
                Knight knight = piece as Knight;
                if (knight != null)
                {
                    // The target is fixed here from the enemy king's square: PlayerOne knights
                    // head for king 2, and any other owner's knights head for king 1.
                    Position target = knight.Owner == Owner.PlayerOne ? this.king2 : this.king1;
                    knight.TargetX = target.X;
                    knight.TargetY = target.Y;
                    knight.MoveMultiple = this.knightMoveMultiple;
                    this.knights.Add(knight);
                }
                // Non-wall pieces land at once without an enclosure update; AddSpecialPiece is the
                // path that reruns it.
                this.Place(piece);
                if (knight != null && this.OnKnightGenerated != null)
                {
                    this.OnKnightGenerated(knight);
                }
            }
        }

        /// <summary>
        /// Puts a piece at its own X, Y at once.
        /// </summary>
        public void AddSpecialPiece(GamePiece piece)
        {
            // Unlike AddPiece, this skips wall flight and reruns the enclosure, so a treasure or
            // bomb that ends up on owned ground acts at once.
            this.Place(piece);
            this.UpdateEnclosure();
        }

        /// <summary>
        /// Relocates any piece. For a knight, it then resolves what lies on the new square in
        /// GamePieces order and stops at the first fight.
        /// </summary>
        public void MovePiece(GamePiece piece, int x, int y)
        {
            this.Remove(piece);
            piece.X = x;
            piece.Y = y;
            this.Place(piece);

            Knight knight = piece as Knight;
            if (knight == null)
            {
                return;
            }

            // A copy is needed because Destroy edits this list. The knight itself is in it but
            // matches no branch, since its owner equals its own.
            foreach (GamePiece other in new List<GamePiece>(this.cells[x, y].GamePieces))
            {
                // Reaching the enemy king removes both pieces, sets gameOver and reports the
                // knight's owner as the winner.
                if (other is King && other.Owner != knight.Owner)
                {
                    this.Destroy(knight);
                    this.Destroy(other);
                    this.gameOver = true;
                    if (this.OnGameOver != null)
                    {
                        this.OnGameOver(knight.Owner);
                    }
                    return;
                }
                else if (other is Wall && other.Owner != knight.Owner)
                {
                    // Hitting a landed enemy wall costs the knight and breaks the wall with
                    // giveBack false. The enclosure is rebuilt because the gap changes which
                    // ground is cut off. Own walls match no branch, so the knight simply shares
                    // their square.
                    this.Destroy(knight);
                    this.BreakWall((Wall)other, false);
                    this.UpdateEnclosure();
                    return;
                }
                else if (other is Knight && other.Owner != knight.Owner)
                {
                    this.Destroy(knight);
                    this.Destroy(other);
                    if (this.OnKnightCollision != null)
                    {
                        this.OnKnightCollision(this, EventArgs.Empty);
                    }
                    return;
                }
                else if (other is Steak)
                {
                    // The steak's owner is not checked. Eating it halves the move multiple with a
                    // floor of 1 (4 becomes 2, 1 stays 1), and the loop goes on over the remaining
                    // pieces.
                    this.Destroy(other);
                    knight.MoveMultiple = Math.Max(1, knight.MoveMultiple / 2);
                }
            }
        }

        /// <summary>
        /// updateWalls lands walls whose flight is over. updateKnights together with fullUpdate
        /// moves knights and runs the generators, while updateKnights alone only refreshes the
        /// knights' animation fractions.
        /// </summary>
        public void Update(double gameTime, bool updateWalls, bool updateKnights, bool fullUpdate)
        {
            if (this.gameOver)
            {
                return;
            }

            if (updateWalls)
            {
                double period = this.multipleClock.GetPeriod(this.wallDeployMultiple);
                // Iterates a copy because LandWall removes walls from flyingWalls.
                foreach (Wall wall in new List<Wall>(this.flyingWalls))
                {
                    // The fraction of the flight that has passed. With a one-second period, a wall
                    // placed at 0 reads 0.5 at 0.5 s and lands on the first update at or after 1.0
                    // s.
                    wall.Interpolation = (gameTime - wall.PlaceTime) / period;
                    if (wall.Interpolation >= 1.0)
                    {
                        this.LandWall(wall);
                    }
                }
            }

            if (updateKnights)
            {
                if (fullUpdate)
                {
                    bool moved = false;
                    foreach (Knight knight in new List<Knight>(this.knights))
                    {
                        // Contains skips knights destroyed earlier in this pass by a collision;
                        // IsActive lets a knight move only on ticks of its own multiple.
                        if (this.knights.Contains(knight) && this.multipleClock.IsActive(knight.MoveMultiple))
                        {
                            KnightGeneratorManager manager = knight.Owner == Owner.PlayerOne ? this.knightGenerators1 : this.knightGenerators2;
                            if (manager.MoveKnight(knight))
                            {
                                moved = true;
                            }
                            else
                            {
                                // A knight that could not move gets its previous square set to its
                                // current one, so its interpolation shows it standing still.
                                knight.PreviousX = knight.X;
                                knight.PreviousY = knight.Y;
                            }
                        }
                        // A winning move ends the pass at once: later knights don't move,
                        // OnKnightMove is not raised and the generators are not stepped.
                        if (this.gameOver)
                        {
                            return;
                        }
                    }

                    if (moved && this.OnKnightMove != null)
                    {
                        this.OnKnightMove(this, EventArgs.Empty);
                    }

                    // The generators run after movement, so a knight they produce is not moved
                    // until a later pass.
                    this.knightGenerators1.Update(gameTime);
                    this.knightGenerators2.Update(gameTime);
                }

                foreach (Knight knight in this.knights)
                {
                    // Runs on every call with updateKnights, full or not, so the fraction tracks
                    // the clock between move ticks.
                    knight.Interpolation = this.multipleClock.GetInterpolation(knight.MoveMultiple);
                }
            }
        }

        public bool IsEnclosed(int x, int y, Owner owner)
        {
            // Stays false until the first detector exists, that is, until both kings are placed.
            return this.detector != null && this.detector.IsOwned(x, y, owner);
        }

        public bool IsAnyEnclosed
        {
            get { return this.detector != null && this.detector.Count > 0; }
        }

        public double GetPercentEnclosure(Owner owner)
        {
            int owned = 0;
            foreach (BoardCell cell in this.cells)
            {
                if (this.IsEnclosed(cell.X, cell.Y, owner))
                {
                    owned++;
                }
            }
            // The share of the whole grid that is owned. On a 7x9 board where PlayerOne owns 13
            // squares, this is 13/63.
            return (double)owned / (this.Width * this.Height);
        }

        public bool IsKnightGenerator1(int x, int y)
        {
            // The 1 and 2 suffixes on these forwarders mean PlayerOne's and PlayerTwo's managers.
            return this.knightGenerators1.IsGenerator(x, y);
        }

        public bool IsKnightGenerator2(int x, int y)
        {
            return this.knightGenerators2.IsGenerator(x, y);
        }

        public double GetGenerationInterval1(int x, int y, double time)
        {
            return this.knightGenerators1.GetGenerationInterval(x, y, time);
        }

        public double GetGenerationInterval2(int x, int y, double time)
        {
            return this.knightGenerators2.GetGenerationInterval(x, y, time);
        }

        /// <summary>
        /// Destroys every piece in AllPieces, flying walls and kings included, reporting each
        /// through OnPieceDestroyed, then rebuilds the enclosure.
        /// </summary>
        public void DestroyAllPieces()
        {
            foreach (BoardCell cell in this.cells)
            {
                foreach (GamePiece piece in new List<GamePiece>(cell.AllPieces))
                {
                    this.Destroy(piece);
                }
            }
            this.UpdateEnclosure();
        }

        private void LandWall(Wall wall)
        {
            // Called from Update when a flight ends. The wall leaves AllPieces first so the lookup
            // below cannot find the landing wall itself.
            this.flyingWalls.Remove(wall);
            this.cells[wall.X, wall.Y].AllPieces.Remove(wall);
            wall.Interpolation = 1.0;

            Wall oldWall = null;
            // If several walls are listed here, the last one is taken. Its owner isn't checked,
            // and it is passed to OnPieceChange as the old piece.
            foreach (Wall other in this.GetPieces<Wall>(wall.X, wall.Y))
            {
                oldWall = other;
            }
            if (oldWall != null)
            {
                this.Destroy(oldWall);
            }

            this.Place(wall);
            if (this.OnPieceChange != null)
            {
                this.OnPieceChange(wall.X, wall.Y, oldWall, wall);
            }
            if (this.OnSetPiece != null)
            {
                this.OnSetPiece(wall);
            }
            // Landing reruns the enclosure, which may raise OnEnclosure, capture treasures or set
            // off bombs.
            this.UpdateEnclosure();
        }

        /// <summary>
        /// Shared by knight hits (giveBack false) and blasts (giveBack true); OnPieceChange reports
        /// the square as emptied, with the wall as the old piece.
        /// </summary>
        private void BreakWall(Wall wall, bool giveBack)
        {
            this.Destroy(wall);
            if (this.OnPieceChange != null)
            {
                this.OnPieceChange(wall.X, wall.Y, wall, null);
            }
            if (this.OnWallBreak != null)
            {
                this.OnWallBreak(wall, giveBack);
            }
        }

        /// <summary>
        /// Finds the enclosed ground again, hands it to the knight generators,
        /// and lets the treasures and bombs on newly owned squares act.
        /// </summary>
        private void UpdateEnclosure()
        {
            // Both positions stay null until AddPlayer records the second king, so nothing is
            // computed while only one king is placed.
            if (this.king1 == null || this.king2 == null)
            {
                return;
            }

            // The previous detector is kept only for comparison, so OnEnclosure fires when new
            // groups appear but never on the first computation.
            EnclosedGroupDetector previous = this.detector;
            this.detector = new EnclosedGroupDetector(this);
            EnclosedGroupDetector current = this.detector;
            // The delegates capture the local variable current, so they keep answering from this
            // detector even if a nested call replaces the field.
            this.knightGenerators1.Update(delegate(int x, int y) { return current.IsOwned(x, y, Owner.PlayerOne); });
            this.knightGenerators2.Update(delegate(int x, int y) { return current.IsOwned(x, y, Owner.PlayerTwo); });

            if (previous != null && current.HasNewGroups(previous) && this.OnEnclosure != null)
            {
                this.OnEnclosure(this, EventArgs.Empty);
            }

            // A copy is needed because Destroy and Explode change the board during the loop.
            foreach (BoardModifyingPiece piece in new List<BoardModifyingPiece>(this.GetPieces<BoardModifyingPiece>()))
            {
                // PlayerOne is tested first, and a piece on ground owned by neither player is left
                // in place.
                Owner owner = current.IsOwned(piece.X, piece.Y, Owner.PlayerOne) ? Owner.PlayerOne :
                    current.IsOwned(piece.X, piece.Y, Owner.PlayerTwo) ? Owner.PlayerTwo : Owner.None;
                // An Explode earlier in this loop runs its own UpdateEnclosure and replaces the
                // detector. From then on, this loop skips every piece, because the nested run has
                // already handled the remaining pieces against the new enclosure.
                if (owner == Owner.None || this.detector != current)
                {
                    continue;
                }

                this.Destroy(piece);
                // Any BoardModifyingPiece other than a Treasure acts as a bomb. It is destroyed
                // first, so it is gone from its square before the blast.
                if (piece is Treasure)
                {
                    if (this.OnCaptureTreasure != null)
                    {
                        this.OnCaptureTreasure(owner);
                    }
                }
                else
                {
                    this.Explode(piece);
                }
            }
        }

        /// <summary>
        /// Blasts the 3x3 block around the bomb, clamped to the board; a bomb at (2,0) covers x 1
        /// to 3 and y 0 to 1. Only GamePieces are read, so walls still in flight are untouched.
        /// Walls break with giveBack true, kings are spared and everything else is destroyed.
        /// </summary>
        private void Explode(GamePiece bomb)
        {
            if (this.OnBombActivate != null)
            {
                this.OnBombActivate(this, EventArgs.Empty);
            }

            for (int x = Math.Max(0, bomb.X - 1); x <= Math.Min(this.Width - 1, bomb.X + 1); x++)
            {
                for (int y = Math.Max(0, bomb.Y - 1); y <= Math.Min(this.Height - 1, bomb.Y + 1); y++)
                {
                    foreach (GamePiece piece in new List<GamePiece>(this.cells[x, y].GamePieces))
                    {
                        if (piece is Wall)
                        {
                            this.BreakWall((Wall)piece, true);
                        }
                        else if (!(piece is King))
                        {
                            this.Destroy(piece);
                        }
                    }
                }
            }
            // Broken walls change the enclosure, so it is rebuilt, and this nested call can
            // capture or blast further pieces in turn.
            this.UpdateEnclosure();
        }

        /// <summary>
        /// A landed piece goes into both lists; the caller must already have set X and Y.
        /// </summary>
        private void Place(GamePiece piece)
        {
            this.cells[piece.X, piece.Y].GamePieces.Add(piece);
            this.cells[piece.X, piece.Y].AllPieces.Add(piece);
        }

        private void Remove(GamePiece piece)
        {
            this.cells[piece.X, piece.Y].GamePieces.Remove(piece);
            this.cells[piece.X, piece.Y].AllPieces.Remove(piece);
        }

        /// <summary>
        /// Removes the piece from its cell and from the flying-wall and knight lists. A null from
        /// an as-cast, or a piece that isn't in a list, leaves that list unchanged.
        /// </summary>
        private void Destroy(GamePiece piece)
        {
            this.Remove(piece);
            this.flyingWalls.Remove(piece as Wall);
            this.knights.Remove(piece as Knight);
            if (this.OnPieceDestroyed != null)
            {
                this.OnPieceDestroyed(piece);
            }
        }
    }
}
