/*
 * Piece generator that also carries a board cell, fixed at construction, while keeping the base
 * timing unchanged.
 */
namespace CastleWar
{
  class PositionedPieceGenerator<T> : PieceGenerator<T> where T : GamePiece, new()
  {
    public PositionedPieceGenerator(int x, int y, MultipleClock multipleClock,
      int multiple, Owner owner, bool startOnNextMultiple) : base(multipleClock, multiple,
      owner, startOnNextMultiple)
    {
      this.X = x;
      this.Y = y;
    }

    public int X { get; private set; }

    public int Y { get; private set; }
  }
}
