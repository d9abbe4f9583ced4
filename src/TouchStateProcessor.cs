/*
 * Routes touch input to at most two touch groups, one slot per player. A press opens a new group
 * and stores it in the slot for that group's owner, replacing any group already there. Later
 * touches go to whichever group matches them best, and a release removes that group.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using System;
using System.Collections.Generic;

namespace CastleWar
{
    /// <summary>
    /// Event arguments carrying a single item of any type.
    /// </summary>
    class ItemEventArgs<T> : EventArgs
    {
        public T Item { get; set; }

        public ItemEventArgs() : base() { }
    }

    public class TouchStateProcessor
    {
        private GameController controller;
        public TouchStateProcessor(GameController controller)
        {
            this.controller = controller;

           
        }


        public void Add(ITouchInfo touch)
        {

            if (touch.State == TouchState.Pressed)
            {
                TouchStateGroup group = new TouchStateGroup(touch,controller);
                // A group whose owner is anything other than PlayerTwo goes into the player-one
                // slot.
                if (group.Owner == Owner.PlayerTwo)
                {
                    this.Player2TouchState = group;
                }
                else
                {
                    this.Player1TouchState = group;
                }
            }
            else if (touch.State == TouchState.Released)
            {

                // A release ends the matched group; GetBestGroup returns null only when both slots
                // are empty, and then both are cleared.
                var group = GetBestGroup(touch);
                if (group == Player1TouchState) Player1TouchState = null;
                else if (group == Player2TouchState) Player2TouchState = null;
                else
                {
                    Player1TouchState = null;
                    Player2TouchState = null;
                }
            }
            else
            {
                // Any other touch state is passed on to the matching group, if one exists.
                var group = GetBestGroup(touch);
                if (group != null) group.Add(touch);
            }

        }

        
        /// <summary>
        /// If only one group is open, it gets the touch regardless of position. If both are open, a
        /// group that expects the touch wins, checking player one first. Otherwise the nearer group
        /// by GetDistance wins, and ties go to player one; for example, distances 4 and 4 pick
        /// player one.
        /// </summary>
        private TouchStateGroup GetBestGroup(ITouchInfo touch)
        {
            
            if (Player1TouchState == null)
            {
                if (Player2TouchState != null) return Player2TouchState;
                else return null;
            }
            else if (Player2TouchState == null)
            {
                return Player1TouchState;
            }

            if (Player1TouchState.IsExpected(touch)) return Player1TouchState;
            else if (Player2TouchState.IsExpected(touch)) return Player2TouchState;
            else
            {
                int d1 = Player1TouchState.GetDistance(touch);
                int d2 = Player2TouchState.GetDistance(touch);

                if (d1 <= d2) return Player1TouchState;
                else return Player2TouchState;
            }

        }

        public TouchStateGroup Player1TouchState { get; private set; }

        public TouchStateGroup Player2TouchState { get; private set; }

        /// <summary>
        /// Yields the open groups, player one first.
        /// </summary>
        public IEnumerable<TouchStateGroup> TouchStateGroups
        {
            get
            {
                if (Player1TouchState != null) yield return Player1TouchState;
                if (Player2TouchState != null) yield return Player2TouchState;
            }
        }
    }
}
