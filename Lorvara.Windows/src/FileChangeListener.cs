using System;
using System.IO;
using Lorvara.Threading;

namespace Lorvara.Windows
{
    /// <summary>
    /// Simple class to listen for file changes and fire an event when a write occurs
    /// </summary>
    public class FileChangeListener : IDisposable
    {
        FileSystemWatcher mListener;
        string mFilename;

        /// <summary>
        /// Triggered when a file is changed
        /// </summary>
        public event Action<string> Changed;

        /// <summary>
        /// true if events are to be fired
        /// </summary>
        public bool RaiseEvents
        {
            // Not usable after Dispose, which clears mListener.
            get
            {
                return mListener.EnableRaisingEvents;
            }
            set
            {
                mListener.EnableRaisingEvents = value;
            }
        }


        /// <summary>
        /// pFilename must include an existing directory. Only that directory is watched, with the
        /// file name as the filter. Watching starts before any Changed handler can be attached.
        /// </summary>
        public FileChangeListener(string pFilename, NotifyFilters pFilter)
        {
            mFilename = Path.GetFileName(pFilename);
            mListener = new FileSystemWatcher(Path.GetDirectoryName(pFilename), mFilename);
            mListener.IncludeSubdirectories = false;
            mListener.NotifyFilter = pFilter;
            mListener.Changed += mListener_Changed;
            mListener.EnableRaisingEvents = true;
        }

        EnterLeaveLock mEnterLeaveLock = new EnterLeaveLock(1);

        private void mListener_Changed(object sender, FileSystemEventArgs e)
        {
            mEnterLeaveLock.Run(() =>
            {
                Process(e);
            }
            );
        }


        void Process(FileSystemEventArgs e)
        {
            // Exceptions from Changed handlers are dropped here so they never leave the watcher
            // callback.
            try
            {
                // The watcher filter is a pattern, so the exact name is checked again before
                // Changed is raised, ignoring case as Windows file names do.
                if (String.Equals(e.Name, mFilename, StringComparison.OrdinalIgnoreCase))
                {
                    if (Changed != null) Changed.Invoke(e.FullPath);
                }
            }
            catch (Exception)
            {
            }
        }

        #region IDisposable Members

        ~FileChangeListener()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (mListener != null)
            {
                mListener.Dispose();
                mListener = null;
            }
        }

        #endregion
    }
}
