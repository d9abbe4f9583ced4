/*
 * Finds the enclosed areas of both players on a board and answers ownership questions about
 * squares. The constructor tries to grow an EnclosedGroup from every square for each player,
 * skipping squares already marked in that player's tested grid, and keeps only groups that report
 * themselves enclosed. It then fills two per-player boolean grids so IsOwned is an array lookup.
 * HasNewGroups compares against an earlier detector by group hash codes.
 */
using System;
using System.Linq;

namespace CastleWar
{
    /// <summary>
    /// Builds a collection of EnclosedGroups from a given IBoardState (Castle Wall).
    /// </summary>
    class EnclosedGroupDetector
    {
        /// <summary>
        /// Passed to every EnclosedGroup built for player one; BuildGroup skips squares already
        /// marked true here.
        /// </summary>
        private bool[,] tested1;
        private bool[,] tested2;
        private System.Collections.ObjectModel.Collection<EnclosedGroup> groups;
        private bool[,] player1OwnedSquares;
        private bool[,] player2OwnedSquares;
        private int boardWidth;
        private int boardHeight;

        public EnclosedGroupDetector(IBoardState board)
        {
            boardWidth = board.Width;
            boardHeight = board.Height;
            tested1 = new bool[board.Width, board.Height];
            tested2 = new bool[board.Width, board.Height];
            groups = new System.Collections.ObjectModel.Collection<EnclosedGroup>();
            for (int i = 0; i < board.Width; i++)
            {
                for (int j = 0; j < board.Height; j++)
                {
                    // Scan runs column by column over the whole board.
                    BuildGroup(board, i, j, groups);
                }
            }

            // cache the owned squares so we can check quickly later
            player1OwnedSquares = new bool[board.Width, board.Height];
            player2OwnedSquares = new bool[board.Width, board.Height];
            for (int i = 0; i < board.Width; i++)
            {
                for (int j = 0; j < board.Height; j++)
                {
                    // The key uses the board height, the same value given to every group built
                    // from this board.
                    int key = EnclosedGroup.BuildKey(i, j, board.Height);
                    foreach (EnclosedGroup group in groups)
                    {
                        // Ownership is searched separately per player, because a square can be
                        // counted for both.
                        if (group.Owner == Owner.PlayerOne && group.Contains(key))
                        {
                            player1OwnedSquares[i, j] = true;
                            break;
                        }
                    }
                    foreach (EnclosedGroup group in groups)
                    {
                        if (group.Owner == Owner.PlayerTwo && group.Contains(key))
                        {
                            player2OwnedSquares[i, j] = true;
                            break;
                        }
                    }
                }
            }
        }

        public int Count { get { return groups.Count; } }

        /// <summary>
        /// True if any group here has no group with an equal hash code in previous. Groups that
        /// vanished since then do not count, and equal hashes are treated as the same group.
        /// </summary>
        public bool HasNewGroups(EnclosedGroupDetector previous)
        {
            foreach (EnclosedGroup group in this.groups)
            {
                if (!previous.HasGroup(group))
                {
                    return true;
                }
            }

            return false;
        }

        private bool HasGroup(EnclosedGroup group)
        {
            int hash = group.GetHashCode();
            foreach (EnclosedGroup e in groups)
            {
                if (e.GetHashCode() == hash)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsOwned(int x, int y, Owner owner)
        {
            // Indices are not checked here, so out-of-range coordinates throw from the array
            // access. Owners other than the two players always give false.
            if (owner == Owner.PlayerOne) return player1OwnedSquares[x,y];
            if (owner == Owner.PlayerTwo) return player2OwnedSquares[x,y];
            return false;
        }

        /// <summary>
        /// Returns the first group in detection order that contains the square, for either player,
        /// or null.
        /// </summary>
        public EnclosedGroup GetGroup(int x, int y)
        {
            foreach (EnclosedGroup group in groups)
            {
                if (group.Contains(x, y))
                {
                    return group;
                }
            }
            return null;
        }

        /// <summary>
        /// One square can start two groups, one for each player, each guarded by that player's own
        /// tested grid.
        /// </summary>
        private void BuildGroup(IBoardState board, int i, int j, System.Collections.ObjectModel.Collection<EnclosedGroup> groups)
        {
            if (!tested1[i, j])
            {
                EnclosedGroup group = new EnclosedGroup(board, i, j, tested1, Owner.PlayerOne);
                if (group.IsEnclosed)
                {
                    groups.Add(group);
                }
            }
            if (!tested2[i, j])
            {
                EnclosedGroup group = new EnclosedGroup(board, i, j, tested2, Owner.PlayerTwo);
                if (group.IsEnclosed)
                {
                    groups.Add(group);
                }
            }
        }
    }
}
