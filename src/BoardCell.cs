/*
 * Represents one grid cell with fixed X/Y coordinates and two piece lists; the constructor starts
 * both lists empty, and only this assembly can replace them.
 */
using Microsoft.Xna.Framework;
namespace CastleWar
{
    using System.Collections.Generic;

    public class BoardCell
    {

        public IList<GamePiece> GamePieces { get; internal set; }
        public IList<GamePiece> AllPieces { get; internal set; }

        public BoardCell(int x, int y)
        {
            this.X = x;
            this.Y = y;
            this.GamePieces = new List<GamePiece>();
            this.AllPieces = new List<GamePiece>();
        }

        public int X { get; private set; }
        public int Y { get; private set; }
    }
}
