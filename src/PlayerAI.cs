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
    AutoResetEvent wallAvailable;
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
      this.wallAvailable = new AutoResetEvent(false);
      this.board = board;
      this.gameScoreEvaluator = new Minimax.GameScoreEvaluator(this.board, this.owner);
      this.gameStateEnumerator = new Minimax.GameStateEnumerator(this.board, maxDepth, this.owner, moveSets);
      worker = new System.ComponentModel.BackgroundWorker
      {
        WorkerSupportsCancellation = true,
        WorkerReportsProgress = false
      };
      worker.DoWork += new System.ComponentModel.DoWorkEventHandler(thread_DoWork);
      worker.RunWorkerAsync();
   }

    void thread_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
    {
      while (true)
      {
        wallAvailable.WaitOne();
        if (worker.CancellationPending)
        {
          e.Cancel = true;
          return;
        }
        if (moves == null)
        {
          lastComputation = System.DateTime.Now;
          NegamaxOnePlayer<BoardState, Minimax.Move> gs = new NegamaxOnePlayer<BoardState, Minimax.Move>(maxDepth,
            gameScoreEvaluator, gameStateEnumerator, onlyBetter);
          IEnumerable<Minimax.Move> bestMoves = gs.GetBestMoves(boardState, owner);
          IList<Position> newMoves = new List<Position>();
          foreach (Minimax.Move move in bestMoves)
            newMoves.Add(new Position(move.X, move.Y));
          Interlocked.Exchange(ref moves, newMoves);
        }
      }
    }

    public IList<Position> GetMove()
    {
      IList<Position> ret = null;
      ret = Interlocked.Exchange(ref moves, ret);
      return ret;
    }

    public void ComputeMove(int maxDepth)
    {
      this.maxDepth = maxDepth;
      this.boardState = new BoardState(board);
      wallAvailable.Set();
    }

    public void Dispose()
    {
      worker.CancelAsync();
      wallAvailable.Set();
    }
  }
}
