/*
 * Enforces a minimum elapsed time: FromNow records the start, and Wait sleeps for whatever part of
 * minMilliseconds remains. For example, with 300 ms elapsed, Wait(500) sleeps 200 ms; if enough
 * time has already passed, it returns at once.
 */
using System;
using System.Threading;

namespace Lorvara.Threading {
    public class ThreadWait {
        private DateTime mFrom;

        private ThreadWait(DateTime from) {
            this.mFrom = from;
        }

        public void Wait(int minMilliseconds) {
            double wait = DateTime.Now.Subtract(this.mFrom).TotalMilliseconds;
            if (wait < minMilliseconds) {
                wait = minMilliseconds - wait;
                // A remainder under one millisecond skips the sleep.
                if (wait >= 1) {
                    Thread.Sleep(
                        TimeSpan.FromMilliseconds(wait)
                    );
                }
            }
        }

        public static ThreadWait FromNow() {
            return new ThreadWait(
                DateTime.Now
            );
        }
    }
}
