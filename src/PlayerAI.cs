/*
 * Runs negamax move search on a background worker. ComputeMove snapshots the board, sets the depth
 * and signals the worker. The worker wakes and, if no earlier result is still waiting, searches
 * and publishes the best moves as positions. GetMove atomically takes and clears that result,
 * returning null until one is ready. Dispose requests cancellation and then signals, so a worker
 * blocked on the wait can wake and exit.
 */
using CastleWar.Minimax;
using System.Collections.Generic;
using System.Threading;
namespace CastleWar
{
  class PlayerAI : ICastleWarAI, System.IDisposable
  {
    GameBoard board;
    System.ComponentModel.BackgroundWorker worker;
    IList<Position> moves = null;
    AutoResetEvent workRequested;
    Owner owner;
    IGameScoreEvaluator<BoardState> gameScoreEvaluator;
    IGameStateEnumerator<BoardState> gameStateEnumerator;
    BoardState boardState;
    int maxDepth = 4;
    System.DateTime lastComputation = System.DateTime.MinValue;
    bool onlyBetter;

    public PlayerAI(GameBoard board, Owner owner, System.Collections.ObjectModel.Collection<Minimax.MoveSet> moveSets, bool onlyBetter)
    {
      this.owner = owner;
      this.onlyBetter = onlyBetter;
      this.workRequested = new AutoResetEvent(false);
      this.board = board;
      this.gameScoreEvaluator = new Minimax.GameScoreEvaluator(this.board, this.owner);
      this.gameStateEnumerator = new Minimax.GameStateEnumerator(this.board, maxDepth, this.owner, moveSets);
      worker = new System.ComponentModel.BackgroundWorker
      {
        WorkerSupportsCancellation = true,
        WorkerReportsProgress = false
      };
      worker.DoWork += new System.ComponentModel.DoWorkEventHandler(worker_DoWork);
      worker.RunWorkerAsync();
   }

    void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
    {
      while (true)
      {
        // The event resets on release, so several signals sent before the wait collapse into one
        // search.
        workRequested.WaitOne();
        if (worker.CancellationPending)
        {
          e.Cancel = true;
          return;
        }
        // While an earlier result is still unclaimed, the signal is consumed without searching the
        // new snapshot.
        if (moves == null)
        {
          lastComputation = System.DateTime.Now;
          NegamaxOnePlayer<BoardState, Minimax.Move> negamax = new NegamaxOnePlayer<BoardState, Minimax.Move>(maxDepth,
            gameScoreEvaluator, gameStateEnumerator, onlyBetter);
          IEnumerable<Minimax.Move> bestMoves = negamax.GetBestMoves(boardState, owner);
          IList<Position> newMoves = new List<Position>();
          foreach (Minimax.Move move in bestMoves)
            newMoves.Add(new Position(move.X, move.Y));
          // The list is fully built before it is swapped in, so GetMove never sees a partial
          // result.
          Interlocked.Exchange(ref moves, newMoves);
        }
      }
    }

    public IList<Position> GetMove()
    {
      return Interlocked.Exchange(ref moves, null);
    }

    public void ComputeMove(int maxDepth)
    {
      this.maxDepth = maxDepth;
      this.boardState = new BoardState(board);
      workRequested.Set();
    }

    public void Dispose()
    {
      worker.CancelAsync();
      // Without this signal, the worker would stay blocked in WaitOne and never see the
      // cancellation flag.
      workRequested.Set();
    }
  }
}
