/*
 * Temporarily switches the current thread's culture and UI culture, and restores the previous pair
 * when the returned object is disposed. Ensure builds an instance that records the thread's
 * existing cultures before applying the new ones, so it belongs in a using block. Set changes the
 * cultures with no restore. Integer overloads resolve culture identifiers through
 * CultureInfo.GetCultureInfo, and single-culture overloads apply one culture to both settings.
 */
using System;
using System.Globalization;
using System.Threading;

namespace Lorvara.Threading {
    public class ThreadCulture : IDisposable {
        #region " fields "
        /// <summary>
        /// Dispose writes these back to whichever thread calls it, so it must be disposed on the
        /// thread that created it.
        /// </summary>
        private CultureInfo mThreadCulture;
        private CultureInfo mThreadUICulture;
        #endregion
        
        #region " constructor "
        private ThreadCulture(CultureInfo threadCulture, CultureInfo uiCulture) {
            // The old cultures must be captured before Set runs, or Dispose would restore the new
            // ones.
            this.mThreadCulture = Thread.CurrentThread.CurrentCulture;
            this.mThreadUICulture = Thread.CurrentThread.CurrentUICulture;
            
            Set(threadCulture, uiCulture);
        }
        #endregion
        
        #region " public functions "
        public void Dispose() {
            Set(this.mThreadCulture, this.mThreadUICulture);
        }
        
        public static IDisposable Ensure(int culture) {
            return Ensure(CultureInfo.GetCultureInfo(culture));
        }

        public static IDisposable Ensure(CultureInfo culture) {
            return Ensure(culture, culture);
        }

        public static IDisposable Ensure(int threadCulture, int uiCulture) {
            return Ensure(CultureInfo.GetCultureInfo(threadCulture), CultureInfo.GetCultureInfo(uiCulture));
        }
        
        public static IDisposable Ensure(
            CultureInfo threadCulture, CultureInfo uiCulture
        ) {
            return new ThreadCulture(threadCulture, uiCulture);
        }

        public static void Set(int culture) {
            Set(CultureInfo.GetCultureInfo(culture));
        }

        public static void Set(CultureInfo culture) {
            Set(culture, culture);
        }

        public static void Set(int threadCulture, int uiCulture) {
            Set(CultureInfo.GetCultureInfo(threadCulture), CultureInfo.GetCultureInfo(uiCulture));
        }
        
        public static void Set(
            CultureInfo threadCulture, CultureInfo uiCulture
        ) {
            Thread.CurrentThread.CurrentCulture = threadCulture;
            Thread.CurrentThread.CurrentUICulture = uiCulture;
        }
        #endregion
    }
}
