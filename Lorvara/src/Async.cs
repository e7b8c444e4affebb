/*
 * Runs an async delegate to completion and blocks the calling thread until it ends, so synchronous
 * code can call task-returning methods; the overloads differ only in how many arguments they
 * forward and whether they hand back the task's result.
 */
using System;
using System.Threading.Tasks;

namespace Lorvara {
    public static class Async {
        public static void Await(Func<Task> action) {
            // Task.Run starts the delegate on a thread-pool thread with no synchronization
            // context, so awaits inside it resume on pool threads instead of needing the blocked
            // caller; its Func<Task> overload unwraps the inner task, so Wait lasts until the
            // whole async work finishes, and a failure surfaces as an AggregateException.
            Task.Run(() => action()).Wait();
        }
        public static void Await<T1>(Func<T1, Task> action, T1 obj1) {
            Task.Run(() => action(obj1)).Wait();
        }
        public static void Await<T1, T2>(Func<T1, T2, Task> action, T1 obj1, T2 obj2) {
            Task.Run(() => action(obj1, obj2)).Wait();
        }
        public static void Await<T1, T2, T3>(Func<T1, T2, T3, Task> action, T1 obj1, T2 obj2, T3 obj3) {
            Task.Run(() => action(obj1, obj2, obj3)).Wait();
        }
        public static void Await<T1, T2, T3, T4>(Func<T1, T2, T3, T4, Task> action, T1 obj1, T2 obj2, T3 obj3, T4 obj4) {
            Task.Run(() => action(obj1, obj2, obj3, obj4)).Wait();
        }
        public static void Await<T1, T2, T3, T4, T5>(Func<T1, T2, T3, T4, T5, Task> action, T1 obj1, T2 obj2, T3 obj3, T4 obj4, T5 obj5) {
            Task.Run(() => action(obj1, obj2, obj3, obj4, obj5)).Wait();
        }


        public static TResult Await<TResult>(Func<Task<TResult>> action) {
            // Result blocks just like Wait and rethrows a failure wrapped in an
            // AggregateException.
            return Task.Run(() => action()).Result;
        }
        public static TResult Await<T1, TResult>(Func<T1, Task<TResult>> action, T1 obj1) {
            return Task.Run(() => action(obj1)).Result;
        }
        public static TResult Await<T1, T2, TResult>(Func<T1, T2, Task<TResult>> action, T1 obj1, T2 obj2) {
            return Task.Run(() => action(obj1, obj2)).Result;
        }
        public static TResult Await<T1, T2, T3, TResult>(Func<T1, T2, T3, Task<TResult>> action, T1 obj1, T2 obj2, T3 obj3) {
            return Task.Run(() => action(obj1, obj2, obj3)).Result;
        }
        public static TResult Await<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, Task<TResult>> action, T1 obj1, T2 obj2, T3 obj3, T4 obj4) {
            return Task.Run(() => action(obj1, obj2, obj3, obj4)).Result;
        }
        public static TResult Await<T1, T2, T3, T4, T5, TResult>(Func<T1, T2, T3, T4, T5, Task<TResult>> action, T1 obj1, T2 obj2, T3 obj3, T4 obj4, T5 obj5) {
            return Task.Run(() => action(obj1, obj2, obj3, obj4, obj5)).Result;
        }

    }
}
