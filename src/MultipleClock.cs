/*
 * Counts ticks of a base period. An Update finding at least baseRate elapsed since the last tick
 * increments the counter. The tick's active state lasts one update, or the next update if the tick
 * arrived on a partial update. Callers ask whether the current tick lands on a given multiple, and
 * how far through that multiple's period the clock is.
 */
namespace CastleWar
{
  public class MultipleClock
  {
    double baseRate;
    double lastUpdate = 0;
    int counter = 0;
    bool isActive;
    bool isActivePending;
    double currentTime;

    public MultipleClock(double baseRate)
    {
      this.baseRate = baseRate;
    }

    public void Update(double gameTime, bool fullUpdate)
    {
      if ((gameTime - lastUpdate) >= baseRate)
      {
        counter++;
        if (fullUpdate)
          isActive = true;
        else
          isActivePending = true;
        lastUpdate = gameTime;
      }
      else
      {
        // A tick seen during a partial update becomes active on this following update, then
        // clears.
        if (isActivePending)
        {
          isActive = true;
          isActivePending = false;
        }
        else
          isActive = false;
      }
      currentTime = gameTime;
    }

    public bool IsActive(int multiple)
    {
      if (!isActive)
        return false;
      return (counter % multiple) == 0;
    }

    public double GetInterpolation(int multiple)
    {
      // For example, baseRate 1, multiple 4, counter 6 and 0.5 elapsed give 0.5/4 + 2/4 = 0.625.
      double subInterp = (currentTime - lastUpdate) / baseRate;
      if (multiple == 1)
        return subInterp;
      int subCounter = counter % multiple;
      double completedFraction = (double)subCounter / multiple;
      return (subInterp / multiple) + completedFraction;
    }
    
    public double GetPeriod(int multiple)
    {
      return baseRate * multiple;
    }
    
    public double LastReset { get; private set; }
    
    /// <summary>
    /// Restarts multiple counting from now. LastReset lets observers tell that a reset happened
    /// after they started timing.
    /// </summary>
    internal void ResetGenerationInterval(double currentTime)
    {
      counter = 0;
      this.lastUpdate = currentTime;
      LastReset = currentTime;
    }
  }
}
