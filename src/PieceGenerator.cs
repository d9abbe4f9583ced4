/*
 * Creates a piece of type T for one owner each time the shared clock is active on this generator's
 * multiple. An OnGenerate handler can veto enqueueing the new piece. With startOnNextMultiple, the
 * first active multiple only starts the count. GetGenerationInterval reports progress from 0 to 1
 * toward the next piece, stretching the first interval in that mode.
 */
namespace CastleWar
{
  class PieceGenerator<T> : PieceQueue<T> where T : GamePiece, new()
  {
    public delegate bool OnGenerateDelegate<OnGenerateType>(OnGenerateType item);
    public event OnGenerateDelegate<T> OnGenerate;
    Owner owner;
    MultipleClock multipleClock;
    int generateMultiple;
    bool startOnNextMultiple;
    int numGenerations = 0;
    double startTime;
    double totalTime;

    public PieceGenerator(MultipleClock multipleClock, int generateMultiple, Owner owner,
      bool startOnNextMultiple)
    {     
      this.startOnNextMultiple = startOnNextMultiple;
      this.multipleClock = multipleClock;
      this.generateMultiple = generateMultiple;
      this.Running = true;
      this.owner = owner;
    }

    public void GeneratePiece()
    {      
      T item = new T();
      item.Owner = this.owner;
      bool enqueue = true;
      // With several handlers attached, only the last handler's return value decides.
      if (this.OnGenerate != null)
        enqueue = this.OnGenerate(item);
      if (enqueue)
        this.Enqueue(item);
    }

    public bool Running { get; set; }

    public void Update(double time)
    {
      if (this.Running && multipleClock.IsActive(generateMultiple))
      {
        // With startOnNextMultiple, the first active tick only raises numGenerations from 0 to 1,
        // and the next active tick produces the first piece.
        if ((numGenerations > 0) || !startOnNextMultiple)
          GeneratePiece();
        numGenerations++;
      }      
    }

    public double GetGenerationInterval(double time)
    {
      if (!this.Running)
        return 0;
      double interpolation = multipleClock.GetInterpolation(generateMultiple);
      // if we start on the next generation boundary, we should not display until
      // the next multiple. Check if bar should not be shown until next multiple
      if (startOnNextMultiple && (numGenerations <= 1))
      {
        // A startTime of zero means timing has not begun. A clock reset after startTime restarts
        // it.
        if ((startTime == 0) || (multipleClock.LastReset > startTime))
        {
          // restart count since first multipleClock reset after this item has been
          // added
          double period = multipleClock.GetPeriod(generateMultiple);
          startTime = time;
          // The remainder of the current period plus one full period. For example, period 4 and
          // interpolation 0.25 give 0.75*4+4 = 7.
          totalTime = (1 - interpolation) * period + period;
        }
        double currentTime = time - startTime;
        return System.Math.Min(1, currentTime / totalTime);
      }
      return interpolation;
    }
  }
}
