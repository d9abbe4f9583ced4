/*
 * List-backed store of pieces that raises OnPieceAvailable, with the piece in an ItemEventArgs, on
 * each enqueue. Dequeue takes from the end of the list, so the newest piece comes out first, and
 * it returns null when empty. Items exposes the live list itself.
 */
using System.Collections.Generic;
using System;

namespace CastleWar
{
  /// <summary>
  /// A generic class that may be queried for pieces.
  /// </summary>
  public class PieceQueue<T> where T : GamePiece, new()
  {
    public event EventHandler OnPieceAvailable;
    List<T> pieceQueue = new List<T>();

    public void Enqueue(T piece)
    {
      this.pieceQueue.Add(piece);
      if (this.OnPieceAvailable != null)
        this.OnPieceAvailable(this, new ItemEventArgs<T>() { Item = piece });
    }

    public IList<T> Items
    {
      get
      {
        return this.pieceQueue;
      }
    }

    public T Dequeue()
    {
      if (this.pieceQueue.Count > 0)
      {
        T item = this.pieceQueue[this.pieceQueue.Count - 1];
        this.pieceQueue.RemoveAt(this.pieceQueue.Count - 1);    
        return item;
      }
      return default(T);
    }

    public void Clear()
    {
      this.pieceQueue.Clear();
    }

    public int Count
    {
      get
      {
        return pieceQueue.Count;
      }
    }
  }
}
