/*
 * Holds game states as a singly linked list built by AddState, a pointer to the current state, and
 * the time at which it expires. Update advances to the next state when any of four conditions
 * holds: the time is reached, required walls are placed, an enclosure exists while the state asks
 * for one, or continue is pressed. Moving past the end jumps to the state named "Start".
 * ChangeState and the Current setter jump directly, using the time saved by the last Update.
 * Controller is read only by the wall and enclosure checks.
 */
using System;
using Microsoft.Xna.Framework;

namespace CastleWar
{
    public class GameStateManager
    {
        public GameController Controller { get; set; }

        private GameState head;
        private GameState current;
        private double nextTransition;
        private double gameTime;

        public event EventHandler OnChangeState;

        /// <summary>
        /// Links the new state after whatever is current, replacing that state's Next, and makes it
        /// current. Reset is needed afterwards to return to the head.
        /// </summary>
        public void AddState(GameState state)
        {
            if (this.head == null)
            {
                this.head = state;
                this.current = this.head;
            }
            else
            {
                current.Next = state;
                current = state;
            }
        }

        /// <summary>
        /// Reads current.Duration, so at least one state must have been added first.
        /// </summary>
        public void Reset(double gameTime)
        {
            this.current = this.head;
            this.nextTransition = gameTime + current.Duration;
        }

        public void ResetNextTransition(double gameTime)
        {
            this.nextTransition = gameTime + current.Duration;
        }

        /// <summary>
        /// Linear search from the head; returns null when no state has the name.
        /// </summary>
        public GameState this[string name]
        {
            get
            {
                for (GameState state = this.head; state != null; state = state.Next)
                {
                    if (state.Name == name) return state;
                }
                return null;
            }
        }

        /// <summary>
        /// Walks from the head; an unknown name ends on the last state. The deadline uses the
        /// gameTime saved by the last Update, not the current time.
        /// </summary>
        public void ChangeState(string name)
        {
            current = this.head;
            while (current.Next != null && current.Name != name)
            {
                current = current.Next;
            }
            nextTransition = gameTime + current.Duration;
            if (this.OnChangeState != null) this.OnChangeState(this, null);
        }
        
        /// <summary>
        /// Updates game state to next appropriate state.
        /// </summary>
        /// <param name="gameTime">current game time</param>
        /// <param name="continuePressed">whether the user asked to continue</param>
        /// <returns>whether game state changed</returns>
        public bool Update(double gameTime, bool continuePressed)
        {
            this.gameTime = gameTime;
            // Checks run in order and stop at the first true one, so Controller is not consulted
            // once time has expired.
            bool advance =
                gameTime >= nextTransition ||
                AreRequiredPiecesPlaced() ||
                AdvanceWhenWallBuilt() ||
                (Current.Continue && continuePressed);
            if (advance)
            {
                current = current.Next;
                if (current == null)
                {
                    // Wrapping goes through ChangeState, which raises OnChangeState itself; a
                    // missing "Start" state leaves the last state current.
                    this.ChangeState("Start");
                }
                else
                {
                    if (this.OnChangeState != null) this.OnChangeState(this, null);
                }
                // Resets the deadline again after the wrap, so the new state always gets its full
                // Duration from this frame.
                nextTransition = gameTime + current.Duration;
                return true;
            }
            return false;
        }

        private bool AdvanceWhenWallBuilt()
        {
            if (!Current.AdvanceWhenWallBuilt) return false; // user shouldn't be building walls in this state
            // True whenever any enclosure exists on the board, not only a new one.
            return Controller.IsAnyEnclosed;
        }


        /// <summary>
        /// Returns whether the current state has required pieces placed in their locations.
        /// </summary>
        private bool AreRequiredPiecesPlaced()
        {
            // States with no required placements never advance through this check.
            if (Current.RequiredPlacement.Count == 0) return false;
            foreach (Vector2 reqPiece in Current.RequiredPlacement)
            {
                // search contents at coordinates for an owned wall; if present, reqPiece is satisfied
                bool foundWall = false;
                // Coordinates are truncated to int before indexing the controller's contents at
                // that square.
                foreach (GamePiece piece in Controller[(int)reqPiece.X, (int)reqPiece.Y])
                {
                    // Only walls owned by player one satisfy a requirement.
                    if (piece is Wall && piece.Owner == Owner.PlayerOne)
                    {
                        foundWall = true;
                        break;
                    }
                }
                if (!foundWall) return false;
            }
            return true;
        }
        
        /// <summary>
        /// Gets or sets current game state.
        /// </summary>
        public GameState Current
        {
            set
            {
                this.current = value;
                // Handlers run before nextTransition is updated, so they still see the previous
                // state's deadline.
                if (this.OnChangeState != null) this.OnChangeState(this, null);
                nextTransition = gameTime + current.Duration;
            }
            get
            {
                return current;
            }
        }
    }
}
