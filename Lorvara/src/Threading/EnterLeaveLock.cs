using System;
using System.Threading;

namespace Lorvara.Threading {
    /// <summary>
    /// Runs one action at a time on the caller's thread. At most the given number of callers are
    /// inside, running or waiting; further callers return at once without running theirs.
    /// </summary>
    public class EnterLeaveLock {
        private readonly int mMaxInside;
        private readonly object mLock = new object();
        private int mInside;

        public EnterLeaveLock(int maxInside) {
            mMaxInside = maxInside;
        }

        public void Run(Action action) {
            try {
                if (Interlocked.Increment(ref mInside) > mMaxInside)
                    return;
                lock (mLock)
                    action();
            } finally {
                Interlocked.Decrement(ref mInside);
            }
        }
    }
}
