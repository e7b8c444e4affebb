/*
 * Hands out leases on a pool of T instances, picking whichever instance currently has the fewest
 * open leases. Add stores each instance with a zero count and grows the array in steps of 50. Get
 * raises the chosen count, and disposing the lease lowers it again. Disposing the balancer passes
 * every stored instance to the DisposeInstance callback, if one was set, then drops the array.
 */
using System;
using System.Threading;

namespace Lorvara {

  public class LoadBalance<T>: IDisposable
  {
    Data[] mItems = new Data[50];
    int mNumItems = 0;
    Action<T> mDisposeInstance;

    ~LoadBalance() => Dispose(false);

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing) {
      lock (this) {
        if (mDisposeInstance != null) {

          for (int i = 0; i < mNumItems; i++) {
            mDisposeInstance(mItems[i].Obj);
          }
        }
        mNumItems = 0;
        mItems = null;
      }
    }

    public void Add(T item) {
      lock (this) {
        if (mNumItems == mItems.Length) {
          // Buffer is full. increase length
          var copy = new Data[mNumItems + 50];
          Array.Copy(mItems, copy, mNumItems);
          mItems = copy;
        }
        mItems[mNumItems] = new Data { Obj = item };
        mNumItems++;
      }
    }

    public Lease Get() {
      lock (this) {
        if (mNumItems == 0) {
          throw new InvalidOperationException("No items in LoadBalance<T>");
        }

        // Find the instance with the least number of users
        var item = mItems[0];
        // Ties keep the earliest slot, so counts 2, 0, 0 choose index 1.
        for (int i = 1; i < mNumItems; i++) {
          if (mItems[i].Num < item.Num) {
            item = mItems[i];
          }
        }
        // Atomic because Lease.Dispose decrements the count without taking this lock.
        Interlocked.Increment(ref item.Num);
        // Dispose the lease to free up the slot again
        return new Lease(item);
      }
    }

    public Action<T> DisposeInstance {
      set {
        lock (this) {
          mDisposeInstance = value;
        }
      }
    }

    public class Lease: IDisposable {
      private Data mData;

      internal Lease(Data data) {
        mData = data;
      }

      public T Value {
        get {
          return mData.Obj;
        }
      }

      ~Lease() => Dispose(false);

      public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
      }

      protected virtual void Dispose(bool disposing) {
        if (mData != null) {
          Interlocked.Decrement(ref mData.Num);
          // Clearing the reference stops a second Dispose or the finalizer from decrementing
          // twice.
          mData = null;
        }
      }
    }

    internal class Data {
      public int Num;
      public T Obj;
    }
  }
}
