/*
 * Builds candidate wall-placement sets as a grid of vertical and horizontal segments spaced a
 * third of the board width apart. Each set holds one Wall move, with Interpolation 1.0, for each
 * on-board cell of its segment. All vertical segments are added first, then all horizontal ones.
 */
using System.Collections.ObjectModel;

namespace CastleWar.Minimax
{
    class GridMoveSets : Collection<MoveSet>
    {
        public GridMoveSets(IBoardState board, Owner owner)
            : base()
        {
            int startY = 1;
            int startX = 1;
            // Integer division; a width of 9 gives a spacing of 3 and columns 1, 4 and 7.
            int separator = board.Width / 3;

            for (int xVal = startX; xVal < board.Width - 1; xVal += separator)
            {
                // Vertical segments start one spacing above row 1, so the first segment runs off
                // the top of the board. With spacing 3, the starts are -2, 1, 4 and so on, while
                // they stay below Height-1.
                for (int yVal = startY - separator; yVal < board.Height - 1; yVal += separator)
                {
                    MoveSet set = new MoveSet();
                    int length = separator;
                    // A segment that ends before the last inner row is shortened by one cell. For
                    // yVal 1 and height 12, the length drops to 2 and covers rows 2 and 3,
                    // stopping short of row 4, which is the next horizontal row.
                    if (yVal + length < board.Height - 1)
                    {
                        length--;
                    }

                    for (int yOff = 1; yOff <= length; yOff++)
                    {
                        int yPos = yVal + yOff;
                        // Drops cells outside the board, such as the negative rows produced by the
                        // offset start.
                        if (yPos >= 0 && yPos < board.Height)
                        {
                            set.Add(new Move { X = xVal, Y = yPos, Owner = owner, GamePiece = new Wall { X = xVal, Y = yPos, Owner = owner, Interpolation = 1.0, } });
                        }
                    }

                    this.Add(set);
                }
            }
            for (int yVal = startY; yVal < board.Height - 1; yVal += separator)
            {
                for (int xVal = startX - separator; xVal < board.Width - 1; xVal += separator)
                {
                    MoveSet set = new MoveSet();
                    // Horizontal segments include both endpoints (separator+1 cells), so
                    // neighbouring segments share the cell on each grid column; cells off the
                    // board are filtered out.
                    for (int xOff = 0; xOff <= separator; xOff++)
                    {
                        int xPos = xVal + xOff;
                        if (xPos >= 0 && xPos < board.Width)
                        {
                            set.Add(new Move { X = xPos, Y = yVal, Owner = owner, GamePiece = new Wall { X = xPos, Y = yVal, Owner = owner, Interpolation = 1.0 } });
                        }
                    }

                    this.Add(set);
                }
            }
        }
    }
}
