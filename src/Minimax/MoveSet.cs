/*
 * Treats a group of moves as one turn in the search. IsValidMove accepts a group only if it
 * extends legal squares, touches the previous group and has not been played; ApplyMoves pushes its
 * moves onto the BoardState and records the group in a history list kept in the state's
 * ExternalState; UndoMoves reverses both. IsValidMove reads that shared list for the previous
 * group and for repeats, so each ApplyMoves must be matched by one UndoMoves in reverse order.
 */
using System;
using System.Collections.Generic;

namespace CastleWar.Minimax
{
    /// <summary>
    /// Represents one 'move' which can be a set of multiple moves.
    /// </summary>
    class MoveSet : System.Collections.ObjectModel.Collection<Move>
    {
        internal bool IsValidMove(BoardState state)
        {
            // make sure extending valid squares.
            bool anyValid = false;
            // A move that is not valid now but can still be owned does not disqualify the set;
            // only one that cannot be owned does.
            bool hasInvalid = false;
            foreach (var move in this)
            {
                if (GameStateEnumerator.IsValidMove(move.X, move.Y, state, move.Owner))
                {
                    anyValid = true;
                }
                else if (!GameStateEnumerator.CanOwn(move.X, move.Y, state, move.Owner))
                {
                    hasInvalid = true;
                }
            }

            if (anyValid && !hasInvalid)
            {
                // check to make sure that our set of moves connects to either another
                // previous move or a previous move per player.

                MoveSet previous = GetPreviousMove(state);
                // The first set, with no history yet, needs no connection.
                if (previous == null || this.IsConnectedTo(previous))
                {
                    if (!HasMadeMove(state, this))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private bool HasMadeMove(BoardState state, MoveSet moveSet)
        {
            var previousMoveSets = state.ExternalState as List<MoveSet>;
            if (previousMoveSets == null || previousMoveSets.Count == 0)
            {
                return false;
            }

            // Contains uses MoveSet's default equality, which this class does not override, so
            // only the same instance counts as already made.
            return previousMoveSets.Contains(moveSet);
        }

        private MoveSet GetPreviousMove(BoardState state)
        {
            var previousMoveSets = state.ExternalState as List<MoveSet>;
            if (previousMoveSets == null || previousMoveSets.Count == 0)
            {
                return null;
            }

            return previousMoveSets[previousMoveSets.Count - 1];
        }

        internal int ApplyMoves(BoardState state)
        {
            int numberMovesApplied = 0;
            // Passes repeat because a move can become valid once others in the set are pushed; the
            // loop ends after a pass that pushes nothing.
            while (true)
            {
                bool validNeighborFound = false;
                foreach (var move in this)
                {
                    if (GameStateEnumerator.IsValidMove(move.X, move.Y, state, move.Owner))
                    {
                        validNeighborFound = true;
                        numberMovesApplied++;
                        state.Push(move);
                    }
                }

                if (!validNeighborFound)
                {
                    break;
                }
            }

            state.UpdateEnclosure();

            var previousMoveSets = state.ExternalState as List<MoveSet>;
            if (previousMoveSets == null)
            {
                previousMoveSets = new List<MoveSet>();
                state.ExternalState = previousMoveSets;
            }

            previousMoveSets.Add(this);

            // UndoMoves must receive this count to pop exactly these moves.
            return numberMovesApplied;
        }

        internal void UndoMoves(BoardState state, int numMovesApplied)
        {
            var previousMoveSets = state.ExternalState as List<MoveSet>;
            // Throws if ApplyMoves has never run on this state, since the history list is then
            // absent.
            previousMoveSets.RemoveAt(previousMoveSets.Count - 1);

            for (int index = 0; index < numMovesApplied; index++)
            {
                state.Pop();
            }
        }

        internal bool IsConnectedTo(MoveSet otherMoveset)
        {
            for (int i = 0; i < this.Count; i++)
            {
                Move move = this[i];

                for (int j = 0; j < otherMoveset.Count; j++)
                {
                    var other = otherMoveset[j];

                    int dx = Math.Abs(move.X - other.X);

                    if (dx <= 1)
                    {
                        int dy = Math.Abs(move.Y - other.Y);

                        if (dy <= 1)
                        {
                            // Only the same square or an orthogonal neighbour counts: (3,4) and
                            // (4,4) connect, diagonal (3,4) and (4,5) do not, and an empty set
                            // never connects.
                            if (dx == 0 || dy == 0)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }
    }
}
