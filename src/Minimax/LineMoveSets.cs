/*
 * Builds candidate move sets of Wall moves with Interpolation 1.0 for the given owner. First comes
 * one set per inner row that fills the full board width, then one single-wall set per row down the
 * owner's king column.
 */
using System.Collections.ObjectModel;

namespace CastleWar.Minimax
{
    class LineMoveSets : Collection<MoveSet>
    {
        public LineMoveSets(IBoardState board, Owner owner)
            : base()
        {
            // Covers rows 1 through Height-2; the first and last rows get no full-width set.
            for (int y = 1; y < board.Height - 1; y++)
            {
                MoveSet moveSet = new MoveSet();
                for (int x = 0; x < board.Width; x++)
                {
                    moveSet.Add(new Move { X = x, Y = y, Owner = owner, GamePiece = new Wall { X = x, Y = y, Owner = owner, Interpolation = 1.0 } });
                }
                this.Add(moveSet);
            }

            // Uses King1's X for PlayerOne and King2's X for any other owner, including None.
            int midX;
            if (owner == Owner.PlayerOne)
            {
                midX = board.King1.X;
            }
            else
            {
                midX = board.King2.X;
            }

            // Covers rows 2 through Height-3; on a height-8 board that is rows 2 to 5, giving four
            // single-move sets.
            for (int y = 2; y < board.Height - 2; y++)
            {
                MoveSet moveSet = new MoveSet();

                moveSet.Add(new Move { X = midX, Y = y, Owner = owner, GamePiece = new Wall { X = midX, Y = y, Owner = owner, Interpolation = 1.0 } });

                this.Add(moveSet);
            }


        }
    }
}
