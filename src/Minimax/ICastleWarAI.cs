/*
 * Disposable AI contract: ComputeMove takes a depth limit, and GetMove returns positions.
 */
using System;
using System.Collections.Generic;

namespace CastleWar.Minimax
{
    interface ICastleWarAI : IDisposable
    {
        IList<Position> GetMove();

        void ComputeMove(int maxDepth);
    }
}
