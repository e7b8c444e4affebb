/*
 * List that guards every member with a lock on its inner List, so several threads can read and
 * change it without corrupting it. Enumeration walks a snapshot array copied under the lock. A
 * loop therefore holds no lock and does not throw when another thread changes the list, but it
 * does not see those changes. Each call is atomic on its own, but a sequence such as Contains
 * followed by Add is not.
 */
using System.Collections;
using System.Collections.Generic;

namespace DorteNex.Driver.UserPopup
{
    public class SyncList<T> : IList<T> {

        /// <summary>
        /// Private and never handed out, so locking on it excludes every other member of this
        /// class.
        /// </summary>
        private List<T> mList;

        public SyncList() {
            mList = new List<T>();
        }
        public SyncList(IEnumerable<T> items) {
            mList = new List<T>(items);
        }
        public T this[int index] { get { lock (mList) { return mList[index]; } } set { lock (mList) { mList[index] = value; } } }
        public int Count { get { lock (mList) { return mList.Count; } } }
        /// <summary>
        /// The cast reaches List's explicit IsReadOnly implementation, which reports false.
        /// </summary>
        public bool IsReadOnly { get { lock (mList) { return ((IList)mList).IsReadOnly; } } }
        public void Add(T item) {
            lock (mList) {
                mList.Add(item);
            }
        }
        public void AddRange(IEnumerable<T> items) {
            lock (mList) {
                mList.AddRange(items);
            }
        }
        public void Clear() {
            lock (mList) {
                mList.Clear();
            }
        }
        public bool Contains(T item) {
            lock (mList) {
                return mList.Contains(item);
            }
        }
        public void CopyTo(T[] array, int arrayIndex) {
            lock (mList) {
                mList.CopyTo(array, arrayIndex);
            }
        }
        public IEnumerator<T> GetEnumerator() {
            lock (mList) {
                // Example: with three items, if another thread adds a fourth after this returns,
                // the enumerator still yields only the original three.
                return ((IList<T>)mList.ToArray()).GetEnumerator();
            }
        }
        public int IndexOf(T item) {
            lock (mList) {
                return mList.IndexOf(item);
            }
        }
        public void Insert(int index, T item) {
            lock (mList) {
                mList.Insert(index, item);
            }
        }
        public bool Remove(T item) {
            lock (mList) {
                return mList.Remove(item);
            }
        }
        public void RemoveAt(int index) {
            lock (mList) {
                mList.RemoveAt(index);
            }
        }
        IEnumerator IEnumerable.GetEnumerator() {
            lock (mList) {
                return mList.ToArray().GetEnumerator();
            }
        }
    }
}
