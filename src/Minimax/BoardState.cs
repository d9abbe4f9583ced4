/*
 * Keeps a grid of moves for the minimax search: each Push places a piece on a square, and Pop
 * undoes the latest one, restoring whatever move it had covered. Alongside square ownership it
 * tracks two things. Cost is a running count of squares that were newly filled. For each square it
 * records the search depth at which that square was filled or became enclosed. Enclosure is
 * computed lazily by an EnclosedGroupDetector built over this state, and it is rebuilt only after
 * a Push or Pop has marked it stale.
 */
using System;
using System.Collections.Generic;

namespace CastleWar.Minimax {
    internal class BoardState : IGameState<Move>, IBoardState {


        //gamestate
        private Move[,] state;
        /// <summary>
        /// Depth at which each square was filled or, for an empty square, first found enclosed; 0
        /// means neither since the last reset.
        /// </summary>
        private int[,] depthAdded;
        public Position King1
        {
            get { return king1; }
        }

        public Position King2
        {
            get { return king2; }
        }
        private Position king1;
        private Position king2;
        private int width, height;
        /// <summary>
        /// Every pushed move in order, including moves covered by a later move on the same square;
        /// Pop, GetMoves and GetPieces all read this list.
        /// </summary>
        private List<Move> moves;



        //state validation
        private bool enclosureInvalid;
        private int depth;
        /// <summary>
        /// One entry per Push: 1 if that push filled an empty square, else 0, so Pop takes back
        /// exactly what Push added to Cost.
        /// </summary>
        private Stack<short> moveCosts;
        private EnclosedGroupDetector detector;



        public object ExternalState { get; set; }

        //search
        public bool HasTurned { get; set; }

        //heuristics
        public int Cost { get; set; }



        /// <summary>
        /// Copies another board by replaying its moves in order. PostInitialize then sets depth,
        /// Cost and depthAdded back to zero, so the copy's search starts from its own root.
        /// </summary>
        public BoardState(IBoardState board)
        {
            Initialize(board.Width,board.Height,board.King1,board.King2);
            var boardState = board as BoardState;

            foreach (var move in boardState.moves)
            {
                Push(move);
            }
            PostInitialize();
        }

        /// <summary>
        /// Builds the state from the game board, pushing walls, then kings, then treasures; if two
        /// pieces share a square, the later kind is the one the grid shows.
        /// </summary>
        public BoardState(GameBoard board)
        {
            Initialize(board.Width,board.Height,board.King1,board.King2);

            foreach (Wall piece in board.GetPieces<Wall>())
            {
                Push(new Move { X = piece.X, Y = piece.Y , Owner = piece.Owner, GamePiece = piece});
            }

            foreach (King piece in board.GetPieces<King>())
            {
                Push(new Move { X = piece.X, Y = piece.Y, Owner = piece.Owner, GamePiece = piece });
            }
            
            foreach (Treasure piece in board.GetPieces<Treasure>())
            {
                Push(new Move { X = piece.X, Y = piece.Y, Owner = piece.Owner, GamePiece = piece });
            }
            
            PostInitialize();
        }
        private void Initialize(int width, int height, Position king1, Position king2)
        {
            this.king1 = king1;
            this.king2 = king2;
            enclosureInvalid = true;
            this.width = width;
            this.height = height;
            moves = new List<Move>();
            state = new Move[width, height];
            depthAdded = new int[width, height];
            moveCosts = new Stack<short>();
        }
        /// <summary>
        /// Runs after the constructors' pushes so the setup moves count as depth 0 and cost
        /// nothing; afterwards depth can be smaller than the number of moves, which Pop allows for.
        /// </summary>
        private void PostInitialize()
        {
            Array.Clear(depthAdded, 0, width * height);
            depth = 0;
            this.Cost = 0;
            moveCosts.Clear();

        }


        public Owner this[int x, int y]
        {
            get
            {
                var move = state[x, y];
                if (move != null) return move.Owner;
                return Owner.None;
            }
        }

        public int GetDepthAdded(int x, int y)
        {
            return depthAdded[x, y];
        }

        public void Push(Move move)
        {
            depth++;

            // Ownership is read before the move is stored, so covering an occupied square adds
            // nothing to Cost.
            var owner = this[move.X, move.Y];
            if (owner == Owner.None)
            {
                Cost++;
                moveCosts.Push(1);
            }
            else
            {
                moveCosts.Push(0);
            }
            state[move.X, move.Y] = move;
            depthAdded[move.X, move.Y] = depth;

            moves.Add(move);
            enclosureInvalid = true;
        }

        public Move Pop()
        {

            depth--;
            var moveCost = moveCosts.Pop();
            Cost -= moveCost;


            var move = moves[moves.Count-1];
            moves.RemoveAt(moves.Count - 1);
            // the move it covered, if any, is the last one left on its square
            int covered = moves.FindLastIndex(m => m.X == move.X && m.Y == move.Y);
            state[move.X, move.Y] = covered < 0 ? null : moves[covered];
            // Rebuilds the covered move's depth by counting back from the current depth, clamped
            // at 0 for setup moves. Example: with 5 moves left, depth 5 and the covered move at
            // index 2, this gives 5 - (5-1-2) = 3; with 3 setup moves, depth 0 and index 1, it
            // gives -1, so 0.
            depthAdded[move.X, move.Y] = covered < 0 ? 0 : Math.Max(0, depth - (moves.Count - 1 - covered));

            enclosureInvalid = true;
            // Clears enclosure depths recorded deeper than the level just returned to.
            ResetOwnership();
            return move;
        }

        public int Depth
        {
            get { return depth; }
        }

        public IEnumerable<Move> GetMoves(IGameState<Move> reference)
        {
            // Yields only the moves pushed after the reference state's move count, or all moves
            // when reference is null; reference is cast to BoardState.
            for (int i = reference==null?0:(reference as BoardState).moves.Count; i < moves.Count; i++)
            {
                yield return moves[i];
            }
        }

        public bool IsOwned(int x, int y, Owner owner)
        {
            if (enclosureInvalid) UpdateEnclosure();


            return detector.IsOwned(x, y, owner);
        }

        public bool IsTreasure(int x, int y)
        {
            var move = state[x,y];
            if (move == null) return false;
            return move.GamePiece is Treasure;
        }

        /// <summary>
        /// Returns 1 when the square is owned by the given player, otherwise 0.
        /// </summary>
        public double GetEnclosure(int x, int y, Owner owner)
        {
            UpdateEnclosure();
            if(detector.IsOwned(x,y,owner)) return 1;
            
            
            return 0;


        }

        public EnclosedGroupDetector Detector
        {
            get
            {
                UpdateEnclosure();
                return detector;
            }
        }

        /// <summary>
        /// Stamps the current depth on empty squares that have just become owned by either player;
        /// squares that are already stamped keep their earlier depth.
        /// </summary>
        private void SetOwnership()
        {
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    if (state[x, y] == null && depthAdded[x,y]==0)
                    {
                        if (detector.IsOwned(x,y,Owner.PlayerTwo) || detector.IsOwned(x,y,Owner.PlayerOne))
                        {
                            depthAdded[x, y] = depth;
                        }
                    }
                    
                }
            }
        }

        private void ResetOwnership()
        {
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    if (depthAdded[x,y] > depth)
                    {
                        depthAdded[x, y] = 0;
                    }
                }
            }
        }

        public void UpdateEnclosure() 
        {
            if (enclosureInvalid)
            {
                // The detector is built from this board, and SetOwnership must come after it
                // because it queries the new detector.
                detector = new EnclosedGroupDetector(this);
                SetOwnership();
                enclosureInvalid = false;
            }
        }


        public int Width
        {
            get { return width; }
        }

        public int Height
        {
            get { return height; }
        }



        public bool IsValidMove(int x, int y, Owner owner)
        {
            return GameStateEnumerator.IsValidMove(x, y, this, owner);
        }





        /// <summary>
        /// Yields pieces in push order, including pieces covered by later moves.
        /// </summary>
        public IEnumerable<T> GetPieces<T>() where T : GamePiece
        {
            foreach (var move in moves)
            {
                if (move.GamePiece is T) yield return (T)move.GamePiece;
            }
        }
    }
}
