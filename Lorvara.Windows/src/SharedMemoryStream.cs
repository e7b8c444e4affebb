/*
 * Wraps a named shared memory block, created new or opened by name, as a Stream over a view of the
 * mapping. Both factories pass the mapping to OpenOrCreate, and Dispose closes the stream before
 * the mapping.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace Lorvara.Windows
{
    public class SharedMemoryStream : IDisposable
    {
        #region Properties (1)

        public Stream Stream { get; private set; }

        #endregion Properties

        #region Fields (1)

        MemoryMappedFile mMappedFile;

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Private, so instances come only from Create or Open.
        /// </summary>
        SharedMemoryStream() { }

        public static SharedMemoryStream Create(string pMapName, int pBufferLength)
        {
            // CreateNew throws if a mapping with this name already exists.
            return OpenOrCreate(MemoryMappedFile.CreateNew(pMapName, pBufferLength, MemoryMappedFileAccess.ReadWrite));
        }

        public static SharedMemoryStream Open(string pMapName)
        {
            // OpenExisting throws if no mapping with this name exists.
            return OpenOrCreate(MemoryMappedFile.OpenExisting(pMapName));
        }

        static SharedMemoryStream OpenOrCreate(MemoryMappedFile pMapFile)
        {
            var n = new SharedMemoryStream();
            n.mMappedFile = pMapFile;
            // With no arguments the view stream covers the whole mapping from offset zero.
            n.Stream = n.mMappedFile.CreateViewStream();
            return n;
        }

        #endregion Constructors

        #region IDisposable implementation

        ~SharedMemoryStream()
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
            if (Stream != null)
            {
                // The view stream is disposed before the mapping it was created from.
                Stream.Dispose();
                Stream = null;
            }

            if (mMappedFile != null)
            {
                mMappedFile.Dispose();
                mMappedFile = null;
            }
        }
        #endregion
    }
}
