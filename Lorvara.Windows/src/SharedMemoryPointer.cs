/*
 * Maps a named shared memory block, created new or opened by name, and exposes a raw pointer to
 * the start of its view in Data. Both factories hand the mapping to OpenOrCreate, which pins the
 * view handle; Dispose unwinds this in reverse.
 */
using System;
using System.IO.MemoryMappedFiles;

namespace Lorvara.Windows
{
    public class SharedMemoryPointer : IDisposable
    {
        #region Fields (4)

        MemoryMappedFile mMappedFile;
        MemoryMappedViewAccessor mAccessor;

        /// <summary>
        /// Set once AcquirePointer has succeeded, so Dispose calls ReleasePointer once to balance
        /// it.
        /// </summary>
        bool mPointerCreated;
        public unsafe void* Data;

        #endregion Fields

        #region Constructors (1)

        SharedMemoryPointer() { }

        public static SharedMemoryPointer Create(string pMapName, int pBufferLength)
        {
            // CreateNew throws if a mapping with this name already exists; pBufferLength is the
            // size in bytes.
            return OpenOrCreate(MemoryMappedFile.CreateNew(pMapName, pBufferLength, MemoryMappedFileAccess.ReadWrite));
        }

        public static SharedMemoryPointer Open(string pMapName)
        {
            // OpenExisting throws if no mapping with this name exists.
            return OpenOrCreate(MemoryMappedFile.OpenExisting(pMapName));
        }

        static unsafe SharedMemoryPointer OpenOrCreate(MemoryMappedFile pMapFile)
        {
            var n = new SharedMemoryPointer();

            n.mMappedFile = pMapFile;
            n.mAccessor = n.mMappedFile.CreateViewAccessor();

            byte* p = null;
            // AcquirePointer adds a reference to the view handle and yields the view's base
            // address; Data stays usable only until Dispose.
            n.mAccessor.SafeMemoryMappedViewHandle.AcquirePointer(ref p);
            n.mPointerCreated = true;
            n.Data = p;
            return n;
        }

        #endregion Constructors

        #region IDisposable implementation

        ~SharedMemoryPointer()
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
            if (mPointerCreated)
            {
                // Released before the accessor is disposed, since the pointer belongs to the
                // accessor's handle.
                mAccessor.SafeMemoryMappedViewHandle.ReleasePointer();
                mPointerCreated = false;
            }

            if (mAccessor != null)
            {
                mAccessor.Dispose();
                mAccessor = null;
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
